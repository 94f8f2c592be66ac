/*
 * Wraps coredll GlobalMemoryStatus, which fills the nested struct with memory figures.
 */
using System;
using System.Runtime.InteropServices;

namespace Microsoft.MobileDevices.Utils  {
    public class Memory
    {
        /// <summary>
        /// Fills the struct passed by ref.
        /// </summary>
        [DllImport("coredll.dll")]
        public static extern void GlobalMemoryStatus(ref MEMORYSTATUS lpBuffer);

        // Struct used in Method
        public struct MEMORYSTATUS
        {
            /// <summary>
            /// Keep the field order, because the struct is marshalled by position to the native
            /// layout.
            /// </summary>
            public UInt32 dwLength;
            public UInt32 dwMemoryLoad;
            public UInt32 dwTotalPhys;
            public UInt32 dwAvailPhys;
            public UInt32 dwTotalPageFile;
            public UInt32 dwAvailPageFile;
            public UInt32 dwTotalVirtual;
            public UInt32 dwAvailVirtual;
        }    
    }
}
