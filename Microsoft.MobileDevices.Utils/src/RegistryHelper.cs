using System;
using System.Text;
using System.Runtime.InteropServices;

namespace Microsoft.MobileDevices.Utils
{
    /// <summary>
    /// Holds at most one open key at a time; opening or creating another key replaces m_hKey
    /// without closing the old one, so callers must call CloseKey first or the previous handle
    /// leaks.
    /// </summary>
    public sealed class RegistryHelper : IDisposable
    {
        public const int ERROR_SUCCESS = 0;
        public const uint ERROR_FILE_NOT_FOUND = 2;
        public const int ERROR_INVALID_HANDLE = 6;

        public const uint HKEY_CLASSES_ROOT = 0x80000000;    
        public const uint HKEY_CURRENT_USER = 0x80000001;
        public const uint HKEY_LOCAL_MACHINE = 0x80000002;    
        public const uint HKEY_USERS = 0x80000003;                                                        

        const uint REG_NONE		= 0;
        const uint REG_SZ		= 1;
        const uint REG_BINARY	= 3;  
        const uint REG_DWORD	= 4;
        const uint REG_MULTI_SZ	= 7;

        public const int REG_CREATED_NEW_KEY = 1;
        /// <summary>
        /// 0 means no open key; every value method checks this and returns ERROR_INVALID_HANDLE
        /// instead of calling the native API.
        /// </summary>
        uint m_hKey;

        public RegistryHelper() 
        { 
            m_hKey = 0;
        }

        public void Dispose()
        {
            CloseKey();
        }  

        public void CloseKey()
        {
            if (m_hKey != 0)
            {
                RegCloseKey(m_hKey);
                m_hKey = 0;
            }
        }

        /// <summary>
        /// Creates a new registry key under a predefined root, either HKEY_CLASSES_ROOT, HKEY_CURRENT_USER, 
        /// HKEY_LOCAL_MACHINE or HKEY_USERS.
        /// </summary>
        /// <param name="strKeyName">A string containing the name of the key to be created.</param>
        /// <returns>An integer that could either be ERROR_SUCCESS, which signifies successful operation; 
        /// or ERROR_INVALID_HANDLE, which means that the marker associated with the current key 
        /// has been destroyed. If the operation fails, a -1 is returned.</returns>
        public int CreateKey(uint regRoot, string strKeyName, out uint nDisposition)
        {
            int i;
            uint hKey;
            // The zeros pass no class, options, access or security attributes; nDisposition
            // reports whether the key was new (REG_CREATED_NEW_KEY) or already existed.
            i = RegCreateKeyEx(regRoot, strKeyName, 0, null, 0, 0, 0, out hKey, out nDisposition);

            if (i == ERROR_SUCCESS)
            {
                CloseKey();
                m_hKey = hKey;
            }

            // Returns the raw native error code; on failure m_hKey is left as it was.
            return i;
        }

        /// <summary>
        /// Open a registry key that was previously created under a certain predefined root key.
        /// </summary>
        /// <param name="regRoot">An integer containing either HKEY_CURRENT_USER, HKEY_LOCAL_MACHINE, 
        /// HKEY_CLASSES_ROOT or HKEY_USERS.</param>
        /// <param name="subKeyName">A string containing the name of the key to be opened.</param>
        /// <returns>An integer that could either be ERROR_SUCCESS, which signifies successful operation; 
        /// or ERROR_INVALID_HANDLE, which means that the marker associated with the current key 
        /// has been destroyed. If the operation fails, a -1 is returned.</returns>
        public int OpenKey(uint regRoot, string subKeyName)
        {
            int i;
            uint hKey;

            i = RegOpenKeyEx(regRoot, subKeyName, 0, 0, out hKey);

            if (i == ERROR_SUCCESS)
            {
                CloseKey();
                m_hKey = hKey;
            }

            return i;
        }

        /// <summary>
        /// Deletes a subkey associated with an open key.
        /// </summary>
        /// <param name="parentKey">An integer containing the parent of the key to be deleted.</param>
        /// <param name="strKeyName">A string containing the name of the key to be deleted.</param>
        /// <returns>An integer that could either be ERROR_SUCCESS, which signifies successful operation; 
        /// or ERROR_INVALID_HANDLE, which means that the marker associated with the current key 
        /// has been destroyed. If the operation fails, a -1 is returned.</returns>
        /// <remarks> Will close any currently open keys first. </remarks>
        public int DeleteKey(uint parentKey, string strKeyName)
        {
            // Closing first matters when the key being deleted is the open one.
            CloseKey();
            return RegDeleteKey(parentKey, strKeyName);
        }

        /// <summary>
        /// Flushes changes into a certain open key into the registry. RegFlushKey triggers a physical write to 
        /// the registry. Even if the LazyFlush key in the registry is non-zero, RegFlushKey always triggers a 
        /// physical write to the registry.
        /// </summary>
        /// <param name="hKey">A handle to an open key that needs to be flushed.</param>
        /// <returns>One of the following error codes:
        /// If the operation completes successfully, ERROR_SUCCESS is returned.
        /// If hKey is an invalid key, ERROR_INVALID_HANDLE is returned.</returns>
        public int FlushKey(uint hKey)
        {
            // Takes any key handle, not only the one held by this instance.
            return RegFlushKey(hKey);
        }

        /// <summary>
        /// Removes a named value from the specified registry key. Note that value names are not case sensitive.
        /// </summary>
        /// <param name="strValueName">A string containing the name of the value to delete.</param>
        /// <returns>An integer that could either be ERROR_SUCCESS, which signifies successful operation; 
        /// or ERROR_INVALID_HANDLE, which means that the marker associated with the current key 
        /// has been destroyed. If the operation fails, a -1 is returned.</returns>
        public int DeleteValue(string strValueName)
        {
            int i;
            if (m_hKey == 0)
            {
                i = ERROR_INVALID_HANDLE;
            }
            else
            {
                i = RegDeleteValue(m_hKey, strValueName);
            }
                
            return i;
        }

        /// <summary>
        /// Sets the data of a specified value under a certain key. The key whose value we're setting 
        /// is already open. If the open key value doesn’t exist it is created.
        /// </summary>
        /// <param name="strName">An string containing the name of the value to set.</param>
        /// <param name="strValue">A string containing the desired value to set.</param>
        /// <returns>An integer that could either be ERROR_SUCCESS, which signifies successful operation; 
        /// or ERROR_INVALID_HANDLE, which means that the marker associated with the current key 
        /// has been destroyed. If the operation fails, a -1 is returned.</returns>
        public int SetStringValue(string strName, string strValue)
        {
            int i;

            if (m_hKey == 0)
            {
                i = ERROR_INVALID_HANDLE;
            }
            else
            {
                // REG_SZ needs a UTF-16 string with a two-byte terminator; e.g. "ab" gives 4 bytes
                // plus 2 zero bytes, 6 bytes written.
                byte[] buffer = System.Text.Encoding.Unicode.GetBytes(strValue) ;
                byte[] data = new byte[buffer.Length + 2];

                int inx;
                for (inx = 0; inx < buffer.Length; inx++)
                {
                    data[inx] = buffer[inx];
                }

                // These two bytes are already zero from array creation; the writes state the
                // terminator on purpose.
                data[data.Length-1] = 0;
                data[data.Length-2] = 0;

                uint nLength = (uint)data.Length;
                i = RegSetValueEx(m_hKey, strName, 0, REG_SZ, data, nLength);
            }
        
            return i;
        }

        private int QueryStringValue(string strName, out string strValue, uint regType)
        {
            int i;
            uint dwType;
            // With a null buffer the first call only reports the needed byte size, whatever this
            // starting value is.
            uint dwBufferSize = 1;

            strValue = null;

            if (m_hKey == 0)
            {
                i = ERROR_INVALID_HANDLE;
            }
            else
            {
                // Get size needed in bytes
                i = RegQueryValueEx( m_hKey, strName,0, out dwType, null, ref dwBufferSize);

                // A type mismatch, a missing value or any other first-call failure is returned as
                // -1, not as the native code.
                if (i == ERROR_SUCCESS && dwType == regType)
                {
                    // Get string with proper size in
                    byte[] cBuffer = new byte[dwBufferSize];
                    i = RegQueryValueEx( m_hKey, strName, 0, out dwType, cBuffer, ref dwBufferSize);

                    // Convert cBuffer to managed code.
                    if (i == ERROR_SUCCESS)
                    {
                        //Trim off byte Zero; a DWORD gives its number in decimal
                        strValue = regType == REG_DWORD ? BitConverter.ToUInt32(cBuffer, 0).ToString() : System.Text.Encoding.Unicode.GetString(cBuffer, 0, (int)(dwBufferSize)).TrimEnd(new Char[] {(char)0x00} );
                    }
                }
                else
                {
                    i = -1;
                }
            }

            return i;
        }

        /// <summary>
        /// Retrieves the data for a specified value name in a certain open key. 
        /// </summary>
        /// <param name="strName">A string containing the name of the value to query. (Note that the value name is NOT 
        /// case sensitive.)</param>
        /// <param name="strValue">A variable where the string data of the specified value will be stored.</param>
        /// <returns>An integer that could either be ERROR_SUCCESS, which signifies successful operation; 
        /// or ERROR_INVALID_HANDLE, which means that the marker associated with the current key 
        /// has been destroyed. If the operation fails, a -1 is returned.</returns>
        public int QueryStringValue(string strName, out string strValue)
        {
            return QueryStringValue(strName, out strValue, REG_SZ);
        }


        /// <summary>
        /// Retrieves the data for a specified value name in a certain open key. 
        /// </summary>
        /// <param name="strName">A string containing the name of the value to query. (Note that the value name is NOT 
        /// case sensitive.)</param>
        /// <param name="strValue">A variable where the string data of the specified value will be stored.</param>
        /// <returns>An integer that could either be ERROR_SUCCESS, which signifies successful operation; 
        /// or ERROR_INVALID_HANDLE, which means that the marker associated with the current key 
        /// has been destroyed. If the operation fails, a -1 is returned.</returns>
        public int QueryStringValueFromDwordKey(string strName, out string strValue)
        {
            // Reads a value stored as REG_DWORD and gives its number in decimal.
            return QueryStringValue(strName, out strValue, REG_DWORD);
        }

        /// <summary>
        /// Writes an array of strings to a value in the current key. 
        /// </summary>
        /// <param name="strName">A string containing the name of the value to store the array in.  (Note that the value name is NOT 
        /// case sensitive.)</param>
        /// <param name="arrStringValues">An array of string to write to the named value</param>
        /// <returns>An integer that could either be ERROR_SUCCESS, which signifies successful operation; 
        /// or ERROR_INVALID_HANDLE, which means that the marker associated with the current key 
        /// has been destroyed. If the operation fails, a -1 is returned.</returns>
        public int SetMultiStringValue(string strName, string[] arrStringValues)
        {
            int i;
            StringBuilder sb = new StringBuilder();
            if (m_hKey == 0)
            {
                i = ERROR_INVALID_HANDLE;
            }
            else
            {
                // REG_MULTI_SZ layout: each string ends in NUL and one more NUL ends the list;
                // e.g. {"a","b"} gives "a\0b\0\0", 12 bytes in UTF-16. A null array throws.
                for ( int inx=0; inx < arrStringValues.Length; inx++)
                {
                    sb.Append( arrStringValues[inx] );
                    sb.Append('\0');
                }
                sb.Append('\0');

                byte[] data = System.Text.Encoding.Unicode.GetBytes(sb.ToString());
                uint nLength = (uint)data.Length;
                i = RegSetValueEx(m_hKey, strName, 0, REG_MULTI_SZ, data, nLength);
            }

            return i;
        }


        /// <summary>
        /// Retrieves the data for a specified value name in a certain open key. 
        /// </summary>
        /// <param name="strName">A string containing the name of the value to query. (Note that the value name is NOT 
        /// case sensitive.)</param>
        /// <param name="arrStringValues">A variable where the data associated with the specified value will be stored.</param>
        /// <returns>An integer that could either be ERROR_SUCCESS, which signifies successful operation; 
        /// or ERROR_INVALID_HANDLE, which means that the marker associated with the current key 
        /// has been destroyed. If the operation fails, a -1 is returned.</returns>
        public int QueryMultiStringValue(string strName, out string[] arrStringValues)
        {
            int i;
          
            uint dwType;
            uint dwBufferSize = 1;
            arrStringValues = null;
            string strBuffer = null;

            if (m_hKey == 0)
            {
                i = ERROR_INVALID_HANDLE;
            }
            else
            {
                // Get size needed in bytes
                i = RegQueryValueEx( m_hKey, strName,0, out dwType, null, ref dwBufferSize);

                if (i == ERROR_SUCCESS && dwType == REG_MULTI_SZ)
                {
                    // Get string with proper size in
                    byte[] cBuffer = new byte[dwBufferSize];
                    i = RegQueryValueEx( m_hKey, strName, 0, out dwType, cBuffer, ref dwBufferSize);

                    // Convert cBuffer to managed code.
                    if (i == ERROR_SUCCESS)
                    {
                        //Trim off null and byte Zero
                        strBuffer = System.Text.Encoding.Unicode.GetString(cBuffer, 0, Math.Max((int)dwBufferSize - 2, 0)).TrimEnd(new Char[] { '\0' } );
                        arrStringValues = strBuffer.Length == 0 ? new string[0] : strBuffer.Split(new Char[] {'\0'});
                    }
                }
                else
                {
                    i = -1;
                }
            }
            return i;
        }


        /// <summary>
        /// Stores a 32-bit number in the specified value under the currently open key. 
        /// </summary>
        /// <param name="strName">A string containing the name of the value to set.</param>
        /// <param name="nValue">A 32-bit number containing the desired value to set.</param>
        /// <returns>An integer that could either be ERROR_SUCCESS, which signifies successful operation; 
        /// or ERROR_INVALID_HANDLE, which means that the marker associated with the current key 
        /// has been destroyed. If the operation fails, a -1 is returned.</returns>
        public int SetDwordValue(string strName, uint nValue)
        {
            int i;

            if (m_hKey == 0)
            {
                i = ERROR_INVALID_HANDLE;
            }
            else
            {
                // Always writes 4 bytes through the ref-uint overload.
                i = RegSetValueEx(m_hKey, strName, 0, REG_DWORD, ref nValue, (uint)Marshal.SizeOf(nValue));
            }

            return i;
        }

        /// <summary>
        /// Retrieves the dword data for a specified value name in a certain open key. 
        /// </summary>
        /// <param name="strName">A string containing the name of the value to query. (Note that the value name is NOT 
        /// case sensitive.)</param>
        /// <param name="nValue">A variable where the data of the specified value will be stored.</param>
        /// <returns>An integer that could either be ERROR_SUCCESS, which signifies successful operation; 
        /// or ERROR_INVALID_HANDLE, which means that the marker associated with the current key 
        /// has been destroyed. If the operation fails, a -1 is returned.</returns>
        public int QueryDwordValue(string strName, out uint nValue)
        {
            nValue = 0;
            int i;

            if (m_hKey == 0)
            {
                i = ERROR_INVALID_HANDLE;
            }
            else
            {
                uint nSize = (uint)Marshal.SizeOf(nValue);
                uint dwType;
                // No type check here: any value of at most 4 bytes is accepted, and a larger value
                // fails with the native error code.
                i = RegQueryValueEx( m_hKey, strName, 0, out dwType, ref nValue, ref nSize);
            }

            return i;
        }

        /// <summary>
        /// Sets the data of a specified value under a certain key. The key whose value we're setting 
        /// is already open. If the open key value doesn’t exist, it is created.
        /// </summary>
        /// <param name="strName">An string containing the name of the value to set.</param>
        /// <param name="byteArray">A byte array containing the new value to set.</param>
        /// <returns>An integer that could either be ERROR_SUCCESS, which signifies successful operation; 
        /// or ERROR_INVALID_HANDLE, which means that the marker associated with the current key 
        /// has been destroyed. If the operation fails, a -1 is returned.</returns>
        public int SetBinaryValue(string strName, byte[] byteArray)
        {
            int i;

            if (m_hKey == 0)
            {
                i = ERROR_INVALID_HANDLE;
            }
            else
            {
                i = RegSetValueEx(m_hKey, strName, 0, REG_BINARY, byteArray, (uint)byteArray.Length);
            }

            return i;
        }

        /// <summary>
        ///  Retrieves the binary data for a specified value name in a certain open key. 
        /// </summary>
        /// <param name="strName">A string containing the name of the value to query. (Note that the value name is NOT 
        /// case sensitive.)</param>
        /// <param name="byteArray">A variable where the data of the specified value will be stored.</param>
        /// <returns>An integer that could either be ERROR_SUCCESS, which signifies successful operation; 
        /// or ERROR_INVALID_HANDLE, which means that the marker associated with the current key 
        /// has been destroyed. If the operation fails, a -1 is returned.</returns>
        public int QueryBinaryValue(string strName, out byte[] byteArray)
        {
            int i;
            // The first call passes a null buffer with size 0 so the native side reports the real
            // size.
            uint nSize = 0;

            byteArray = null;

            if (m_hKey == 0)
            {
                i = ERROR_INVALID_HANDLE;
            }
            else
            {
                uint dwType;
                i = RegQueryValueEx(m_hKey, strName, 0, out dwType, null, ref nSize);
                if (i == ERROR_SUCCESS && dwType == REG_BINARY)
                {
                    byteArray = new byte[nSize];
                    i = RegQueryValueEx(m_hKey, strName, 0, out dwType, byteArray, ref nSize);
                }
                else
                {
                    // A missing value and a wrong type both give -1, so callers cannot tell them
                    // apart.
                    i = -1;
                }
            }
            return i;
        }

        /// <summary>
        /// Sets the binary data for a specified value under a certain key. The key whose value we're setting 
        /// is already open. If the open key value doesn’t exist, it is created.
        /// </summary>
        /// <param name="strName">An string containing the name of the value to set.</param>
        /// <param name="byteArray">An byte array containing a REG_NONE value.</param>
        /// <returns>An integer that could either be ERROR_SUCCESS, which signifies successful operation; 
        /// or ERROR_INVALID_HANDLE, which means that the marker associated with the current key 
        /// has been destroyed. If the operation fails, a -1 is returned.</returns>
        public int SetNoneValue(string strName, byte[] byteArray)
        {
            int i;

            if (m_hKey == 0)
            {
                i = ERROR_INVALID_HANDLE;
            }
            else
            {
                // A null array throws before the native call.
                i = RegSetValueEx(m_hKey, strName, 0, REG_NONE, byteArray, (uint)byteArray.Length);
            }

            return i;
        }

        /// <summary>
        /// Retrieves the binary data for a specified value name in a certain open key. 
        /// </summary>
        /// <param name="strName">A string containing the name of the value to query. (Note that the value name is NOT 
        /// case sensitive.)</param>
        /// <param name="byteArray">A variable where the data of the specified value will be stored.</param>
        /// <returns>An integer that could either be ERROR_SUCCESS, which signifies successful operation; 
        /// or ERROR_INVALID_HANDLE, which means that the marker associated with the current key 
        /// has been destroyed. If the operation fails, a -1 is returned.</returns>
        public int QueryNoneValue(string strName, out byte[] byteArray)
        {
            int i;
            uint nSize = 0;

            byteArray = null;

            if (m_hKey == 0)
            {
                i = ERROR_INVALID_HANDLE;
            }
            else
            {
                uint dwType;
                i = RegQueryValueEx(m_hKey, strName, 0, out dwType, null, ref nSize);
                if (i == ERROR_SUCCESS && dwType == REG_NONE)
                {
                    byteArray = new byte[nSize];
                    i = RegQueryValueEx(m_hKey, strName, 0, out dwType, byteArray, ref nSize);
                }
                else
                {
                    i = -1;
                }
            }
            return i;
        }

        /************************************************** Imports **********************************************/
        
        [DllImport("coredll.dll")]
        private extern static int RegCreateKeyEx(
            uint hKey,
            string lpszSubKey,
            uint dwReserved,
            byte[] lpszClass,
            uint fdwOptions,
            uint samDesired,
            uint lpSecurityAttributes,
            out uint phkResult,
            out uint lpdwDisposition);

        [System.Runtime.InteropServices.DllImport("coredll.dll")]
		private extern static int RegOpenKeyEx(
			uint hKey,
			string lpszSubKey,
			uint uOptions,
			uint samDesired,
			out uint phkResult);

		[System.Runtime.InteropServices.DllImport("coredll.dll")]
		private extern static int RegDeleteKey(
			uint hKey,
			string lpszSubKey);
			
		[System.Runtime.InteropServices.DllImport("coredll.dll")]
		private extern static int RegDeleteValue(
			uint hKey,
			string lpszValueName);
			
		[System.Runtime.InteropServices.DllImport("coredll.dll")]
		private extern static int RegSetValueEx(
			uint hKey,
            string lpValueName,
			uint Reserved,
			uint dwType,
			byte[] lpData,
			uint cbData);
			
		[System.Runtime.InteropServices.DllImport("coredll.dll")]
		private extern static int RegQueryValueEx(
			uint hKey,
			string lpszValueName,
			uint lpdwReserved,
			out uint lpdwType,
			byte[] lpbData,
			ref uint lpcbData);
			
		/// <summary>
		/// The ref-uint overloads pass a DWORD directly, so no byte array is needed.
		/// </summary>
		[System.Runtime.InteropServices.DllImport("coredll.dll")]
		private extern static int RegSetValueEx(
			uint hKey,
            string lpValueName,
			uint Reserved,
			uint dwType,
			ref uint lpData,
			uint cbData);
			
		[System.Runtime.InteropServices.DllImport("coredll.dll")]
		private extern static int RegQueryValueEx(
			uint hKey,
			string lpszValueName,
			uint lpdwReserved,
			out uint lpdwType,
			ref uint lpbData,
			ref uint lpcbData);
			
		[System.Runtime.InteropServices.DllImport("coredll.dll")]
		private extern static int RegCloseKey(
			uint hKey);

		[System.Runtime.InteropServices.DllImport("coredll.dll")]
		private extern static int RegFlushKey(
			uint hKey);

    }
}
