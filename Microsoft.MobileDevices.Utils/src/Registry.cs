/*
 *	This class is a C# implementation of support registry calls which not supported by CF
 *	Please use SmartDevice for CF registry calls
 **/

using System;
using System.Runtime.InteropServices;
using System.Text;

namespace Microsoft.MobileDevices.Utils
{
	/// <summary>
	/// Summary description for Registry.
	/// </summary>
	public class Registry
    {
        /// <summary>
        /// Public static fields, not constants, so any code can change them; the enum below holds
        /// the same root values.
        /// </summary>
        static public uint HKEY_CLASSES_ROOT = 0x80000000;
        static public uint HKEY_CURRENT_USER = 0x80000001;
        static public uint HKEY_LOCAL_MACHINE = 0x80000002;
        static public uint HKEY_USERS = 0x80000003;

        public enum RegistryHive : uint
        {
            ClassesRoot = 0x80000000,
            CurrentUser = 0x80000001,
            LocalMachine = 0x80000002,
            Users = 0x80000003
        }

		[DllImport(@".\qa.dll",SetLastError=false)]
		public extern static bool ReadRegString(uint hkey, string subKey, string valueName, StringBuilder buffer, int size);

		[DllImport(@".\qa.dll",SetLastError=false)]
		public extern static bool WriteRegString(uint hkey, string subKey, string valueName, string data, int size);

		[DllImport(@".\qa.dll",SetLastError=false)]
		public extern static bool ReadRegDword(uint hkey, string subKey, string valueName, ref uint dwordvalue);

		[DllImport(@".\qa.dll",SetLastError=false)]
		public extern static bool WriteRegDword(uint hkey, string subKey, string valueName, ref uint dwordvalue);

		[DllImport(@".\qa.dll",SetLastError=false)]
		public extern static bool CreateRegKey(uint hKeyRoot, string subKey);

		[DllImport(@".\qa.dll",SetLastError=false)]
		public extern static bool DeleteRegKey(uint hKeyRoot, string subKey);

        #region Enumeration
        /// <summary>
        /// Wraps a native key enumeration: call Next until it returns false, then read KeyName
        /// after each true result.
        /// </summary>
        public class RegistryKeyEnumerator
        {
            private UInt32 searchHandle;
            private StringBuilder keyName;
            public RegistryKeyEnumerator(UInt32 hKeyRoot, string ptszSubKey)
            {
                // Using an initial value of 1024 characters to 
                // hold the key name.
                keyName = new StringBuilder(1024);
                // Search handle returned by the native enumeration open call
                searchHandle = Registry.RegEnumKeyFirst(hKeyRoot, ptszSubKey);
       
                // Test for null
                if (searchHandle == 0)
                {
                    throw new Exception
                    ("Enumeration Initialization failed. Key or Subkey does not exist.");
                }
       
            }

            /// <summary>
            /// Destructor to close the enumeration
            /// </summary>
            ~RegistryKeyEnumerator()
            {
                // The search handle is released only when the finalizer runs; there is no explicit
                // close.
                Registry.RegEnumKeyClose(searchHandle);
            }

            
            /// <summary>
            /// This method returns the next keyname in the given enumeration
            /// </summary>
            public bool Next()
            {       
                return Registry.RegEnumKeyNext(searchHandle, keyName, (UInt32)keyName.Capacity);
            }

            /// <summary>
            /// This method returns the current keyname in the enumeration
            /// </summary>
            public string KeyName
            {
                get { return keyName.ToString(); }
            }

        }
        #endregion

        #region Imports
        [DllImport(@".\qa.dll", EntryPoint="RegEnumKeyOpen")]
        internal extern static UInt32 RegEnumKeyFirst(UInt32 hKeyRoot, string ptszSubKey);

        [DllImport(@".\qa.dll")]
        internal extern static bool RegEnumKeyNext(UInt32 hSearch, StringBuilder buffer, UInt32 bufferCharSize);

        [DllImport(@".\qa.dll")]
        internal extern static bool RegEnumKeyClose(UInt32 hSearch);
        #endregion
    }
}
