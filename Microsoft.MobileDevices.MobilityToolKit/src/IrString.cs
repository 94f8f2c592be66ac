using System;
using System.Runtime.InteropServices;
using System.Text;
using Microsoft.WindowsCE.Utils;

namespace Microsoft.MobileDevices.MobilityToolKit
{
    /// <summary>
    /// Loads a string resource by its id from a resource module, or from the module's MUI file for
    /// the device language.
    /// </summary>
    public class IrString
    {
        private const uint LOAD_LIBRARY_AS_DATAFILE = 0x00000002;
        private const int maximumTextLength = 1024;

        private string moduleName;
        private bool convertToMui;

        [DllImport("coredll.dll", CharSet = CharSet.Unicode)]
        private static extern IntPtr LoadLibraryEx(string fileName, IntPtr file, uint flags);

        [DllImport("coredll.dll", CharSet = CharSet.Unicode)]
        private static extern int LoadString(IntPtr module, uint id, StringBuilder buffer, int bufferMax);

        [DllImport("coredll.dll")]
        private static extern bool FreeLibrary(IntPtr module);

        public IrString(string moduleName, bool convertToMui)
        {
            this.moduleName = moduleName;
            this.convertToMui = convertToMui;
        }

        /// <summary>
        /// Returns the string with the id key, or null when the module, its MUI file or the id
        /// cannot be loaded.
        /// </summary>
        public string Load(string key)
        {
            uint id;
            if (moduleName == null || key == null || !UInt32.TryParse(key, out id))
            {
                return null;
            }

            // A MUI file sits beside its module and carries the language in hex, e.g. shell.dll.0411.mui.
            string file = convertToMui ? moduleName + "." + DeviceInformation.Device.LanguageHex + ".mui" : moduleName;
            IntPtr module = LoadLibraryEx(file, IntPtr.Zero, LOAD_LIBRARY_AS_DATAFILE);
            if (module == IntPtr.Zero)
            {
                return null;
            }

            try
            {
                StringBuilder buffer = new StringBuilder(maximumTextLength);
                return LoadString(module, id, buffer, buffer.Capacity) > 0 ? buffer.ToString() : null;
            }
            finally
            {
                FreeLibrary(module);
            }
        }
    }
}
