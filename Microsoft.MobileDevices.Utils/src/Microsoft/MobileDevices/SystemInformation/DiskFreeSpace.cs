using System;
using System.Runtime.InteropServices;

namespace Microsoft.MobileDevices.SystemInformation
{
    /// <summary>
    /// Managed mapping to the native coredll method GetDiskFreeSpaceEx
    /// </summary>
    public class DiskFreeSpace
    {
        private const string systemDll = "Coredll.dll";

        private UInt64 freeBytesAvailable;      // bytes available to user
        private UInt64 totalNumberOfBytes;		// total bytes on logical disk
        private UInt64 totalNumberOfFreeBytes;	// unused bytes available to OS

        /// <summary>
        /// Fills the three counters by reference, straight into the fields.
        /// </summary>
        [DllImport(systemDll)]
        static extern bool GetDiskFreeSpaceEx(
            String directoryName,
            ref UInt64 freeBytesAvailable, 
            ref UInt64 TotalNumberOfBytes, 
            ref UInt64 TotalNumberOfFreeBytes
            );

        /// <summary>
        /// The constructor calls the native function GetDiskFreeSpaceEx()
        /// </summary>
        /// <param name="directoryName"></param>
        public DiskFreeSpace(string directoryName)
        {

            // Could throw MissingMethodException if function doesn't exist on the device
            Boolean success = GetDiskFreeSpaceEx(
                directoryName,
                ref this.freeBytesAvailable,
                ref this.totalNumberOfBytes,
                ref this.totalNumberOfFreeBytes
                );

            if (!success)
            {
                // Any native failure is reported as a bad directory name, though the call can fail
                // for other reasons.
                throw new ArgumentException(String.Format("Invalid Directory Name {0}", directoryName), "directoryName");
            }
        }
        
        /// <summary>
        /// Number of bytes available to the user
        /// </summary>
        public UInt64 FreeBytesAvailable
        {
            get {return freeBytesAvailable;}
        }
        
        /// <summary>
        /// Total number of bytes on the logical disk
        /// </summary>
        public UInt64 TotalNumberOfBytes
        {
            get { return totalNumberOfBytes; }
        }

        /// <summary>
        /// Total number of (logically) unused bytes available on the device
        /// </summary>
        public UInt64 TotalNumberOfFreeBytes
        {
            get { return totalNumberOfFreeBytes; }
        }
    }
}
