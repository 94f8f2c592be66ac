using System;
using System.Runtime.InteropServices;


namespace Microsoft.MobileDevices.SystemInformation
{
    /// <summary>
    /// Takes one snapshot of the volume's space when constructed; the values are never refreshed.
    /// </summary>
    public class DiskFreeSpace
    {
        #region Properties and Variables

        // system dll that exports GetDiskFreeSpaceEx
        private const string systemDll = "Coredll.dll";

        // holder for value to obtain free disk space - used as output from p/invoke
        private ulong freeBytesAvailable = 0;

        // holder for value to obtain total disk - used as output from p/invoke
        private ulong totalNumberOfBytes = 0;

        // holder for value to obtain total free disk space - used as output from p/invoke
        private ulong totalNumberOfFreeBytes = 0;
       
        #endregion

        #region Interop With System Dll's
        /// <summary>
        /// Retrieves the free and total byte counts of the volume holding the given directory.
        /// </summary>
        /// <param name="directoryName"></param>
        /// <param name="freeBytesAvailable"></param>
        /// <param name="TotalNumberOfBytes"></param>
        /// <param name="TotalNumberOfFreeBytes"></param>
        /// <returns></returns>
        [DllImport(systemDll)]
        private static extern bool GetDiskFreeSpaceEx(
                                    string directoryName,
                                    ref ulong freeBytesAvailable,
                                    ref ulong TotalNumberOfBytes,       //! total number of bytes on the disk
                                    ref ulong TotalNumberOfFreeBytes);  //! total free bytes on the disk
        #endregion

        #region Public methods
        /// <summary>
        /// Create a DiskFreeSpace object for the volume associated with the given directory.
        /// NOTE directories are specified from the root of the file system.  So, for example,
        /// the call below will fail wince CECE files are always accessed relative to the full virtual release
        /// DiskFreeSpace dfs = new DiskFreeSpace("meta.xml");
        /// /// vs.
        /// DiskFreeSpace dfs = new DiskFreeSpace(@"storageCard\DataRel3945(0COM\CELOG.log");
        /// </summary>
        /// <param name="directoryName">Directory of the volume to obtain information about</param>
        public DiskFreeSpace(string directoryName)
        {
            // The three fields are filled in place by the native call through their references.
            bool exactCount = GetDiskFreeSpaceEx(directoryName, 
                                               ref this.freeBytesAvailable, 
                                               ref this.totalNumberOfBytes, 
                                               ref this.totalNumberOfFreeBytes);

            // Any failure of the call, not only a bad path, is reported as an invalid directory
            // name.
            if (exactCount == false)
            {
                throw new System.ArgumentException(String.Format("Invalid Directory Name {0}", directoryName), "directoryName");
            }
        }
        #endregion

        #region Public properties
        /// <summary>
        /// The free bytes available to the caller, which can be less than TotalNumberOfFreeBytes.
        /// </summary>
        public ulong FreeBytesAvailable
        {
            get { return freeBytesAvailable; }
        }

        public ulong TotalNumberOfBytes
        {
            get { return totalNumberOfBytes; }
        }

        public ulong TotalNumberOfFreeBytes
        {
            get { return totalNumberOfFreeBytes; }
        }
        #endregion
    }   
}
