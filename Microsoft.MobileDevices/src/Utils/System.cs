using System;
using System.Diagnostics;
using System.IO;
using System.Runtime.InteropServices;
using System.Text;
using Microsoft.WindowsCE.Logging;
using System.Xml.Serialization;

namespace Microsoft.MobileDevices.Utils
{

	#region SyncBase
	/// <summary>
	/// Base for wrappers around named kernel objects; subclasses set handle, and the finalizer
	/// closes it.
	/// </summary>
	public class SyncBase
	{
		protected const string dllName = "coredll.dll";
		protected const int WAIT_OBJECT_0 = 0;
		protected const int WAIT_TIMEOUT = 258;
		protected const int WAIT_ABANDONED = 0x80;
		protected const int INFINITE = -1;

		/// <summary>
		/// Zero means no handle, and CloseHandle is skipped for it.
		/// </summary>
		protected int handle = 0; // remember for calling CloseHandle

		[DllImport(dllName)]
		protected static extern bool CloseHandle(int hMutex);

		[DllImport(dllName)]
		protected static extern int WaitForSingleObject(int hHandle, int dwMilliseconds);

		/// <summary>
		/// There is no Dispose method, so the handle stays open until the object is garbage
		/// collected.
		/// </summary>
		~SyncBase()
		{
			if (handle != 0) {
				CloseHandle(handle);
			}
		}

		public bool WaitOne(int milliseconds)
		{

			int result = WaitForSingleObject(handle, milliseconds);
			bool ret = false;

			// An abandoned mutex is owned by this thread all the same; any other result, such as
			// WAIT_FAILED, reaches the throw below.
			if (result == WAIT_OBJECT_0 || result == WAIT_ABANDONED) {
				ret = true;
			} else if (result == WAIT_TIMEOUT) {
				ret = false;
			} else {
				throw new System.InvalidOperationException("WaitForSingleObject returned unknown value: " + result.ToString());
			}

			return ret;
		}

		public bool WaitOne()
		{
			// INFINITE (-1) waits until the object is signaled, so this call never returns false.
			return (WaitOne(INFINITE));
		}


	}
	#endregion

	#region Event
	public class Event : SyncBase
	{
		private const string eventDllName = "qa.dll";

		[DllImport(dllName)]
		private static extern int CreateEvent(int lpSecurityAttributes, 
			bool bManualReset, bool bInitialState, string lpName);
		[DllImport(eventDllName, EntryPoint = "SetEventEx")]
		private static extern bool SetEvent(int handle);
		[DllImport(eventDllName, EntryPoint = "ResetEventEx")]
		private static extern bool ResetEvent(int handle);


		public Event(string name)
		{
			// A manual-reset event created unsignaled; opening an existing named event shares that
			// event.
			this.CreateEvent(true, false, name); // default to should be a manual reset event
		}

		public bool SetEvent()
		{
			return SetEvent(handle);
		}

		public bool ResetEvent()
		{
			return ResetEvent(handle);
		}

		private void CreateEvent(bool manualReset, bool initialState, string name) 
		{
			handle = CreateEvent(0, manualReset, initialState, name);

			// CreateEvent returns 0 on failure; success includes opening an event that already
			// exists.
			if (handle == 0) {
				throw new System.ArgumentException("Failed to create Event: " + name);
			}
		}
	}
	#endregion

	#region Files
	public class Files
	{
		public Files() 
		{
		}
		
		/// <summary>
		/// Reads all the text contents of a file and returns a string containing that data.  
		/// </summary>
		/// <param name="filePath">The full or relative name of the text file to be read.</param>
		/// <returns>The entire contents of the file are returned as one string.</returns>
		public static string ReadTextFile(string filePath)
		{
			string filename = null;
			StreamReader sr = null;
			string contents = null;

			try
			{
				// filePath is taken relative to LogUtils.VirtualRelease; if filePath is rooted,
				// Path.Combine returns filePath unchanged.
				filename = Path.Combine(LogUtils.VirtualRelease,filePath);
				sr = new StreamReader(filename);
                contents = sr.ReadToEnd();
			}
			catch (IOException ex)
			{
				// Only IOException is caught; the method then returns null, and other exceptions
				// propagate.
				GlobalLogger.AddComment("Exception opening file '{0}' for reading: {1}", filename, ex);
			}
			finally 
			{
				if (null != sr)
				{
					sr.Close();
				}
			}
			return contents;
		}

		[DllImport(@"DMCoreQA.dll", SetLastError=true)]
		private static extern bool CreateReleaseDirectory(string lpPathName);

		/// <summary>
		/// Write the text given in "fileContents" to the file with path and name specified in
		/// "filePath".  Write the text using ASCII encoding.  
		/// </summary>
		/// <param name="filePath">Path and name for the file - this is relative to the virtual release.</param>
		/// <param name="fileContents">The text to write into the file - a long string that can contain CR and LF.</param>
		/// <returns>Returns true if successful.  Currently, the application must check the log file to verify the method's success.</returns>
		public static bool WriteTextFile(string filePath, string fileContents) {
			// ASCII writes every non-ASCII character as '?'.
			return WriteTextFile(filePath,System.Text.Encoding.ASCII,fileContents);
		}

		/// <summary>
		/// Write the text given in "fileContents" to the file with path and name specified in
		/// "filePath".  Write the text using the encoding specified in System.Text.Encoding.
		/// </summary>
		/// <param name="filePath">Path and name for the file - this is relative to the virtual release.</param>
		/// <param name="encoding">Encode chars that are output.</param>
		/// <param name="fileContents">The text to write into the file - a long string that can contain CR and LF.</param>
		/// <returns>Returns true if successful.  Currently, the application must check the log file to verify the method's success.</returns>
		public static bool WriteTextFile(string filePath, System.Text.Encoding encoding, string fileContents)
		{
			string filename = null;
			string dir = null;
			Stream stream = null;
			StreamWriter sw = null;
			bool status = true;

            try
            {
				filename = Path.Combine(LogUtils.VirtualRelease,filePath);
				dir = Path.GetDirectoryName(filename);
				// A failure to create the directory is only logged; the FileStream below then
				// throws and that error is logged too.
				if (! Directory.Exists(dir))
				{
					if (!CreateReleaseDirectory(dir))
					{
						GlobalLogger.AddComment("Exception creating directory '{0}'", dir);
					}
				}
				// FileMode.Create truncates an existing file.
				stream = new FileStream(filename,FileMode.Create);
				sw = new StreamWriter(stream,encoding);
				sw.Write(fileContents);
			}
			catch (IOException ex)
			{
				GlobalLogger.AddComment("Exception writing to file '{0}': {1}",filename, ex);
				status = false;
			}
			finally
			{
				if (null != sw)
				{
					// Closing the writer flushes it; the stream is closed only when the writer was
					// created.
					sw.Close();
					stream.Close();
				}
			}

            // False after a logged write failure.
            return status;
		}

		/// <summary>
		/// Read text file and return a line indexed by Line (counting starting from 0)
		/// </summary>
		/// <param name="filename">name of textfile</param>
		/// <param name="Line">line number to be read</param>
		/// <returns>Exact text of line or null if Line is > number of lines in text file</returns>
		public static string GetLineFromFile(string filename, int Line)
		{
			// Unlike ReadTextFile, the path is not combined with the virtual release, and a
			// missing file throws.
			FileStream fs = new FileStream(	filename, FileMode.Open, FileAccess.Read) ;
			StreamReader sr = new StreamReader(fs) ;
			String strContents = null ;

			// Read to end of file
			while (sr.Peek() > -1)
			{
				// Line counts down once per line read, so reading stops after line number Line has
				// been read. For Line=2, lines 0, 1 and 2 are read and the last one is kept.
				if ( Line-- < 0 ) break ;
				strContents = sr.ReadLine() ;
			}
			// Line is still 0 or above only when the file ended first, and then null is returned.
			if ( Line >= 0 )
				strContents = null ;

			// Cleanup
			sr.Close();
			return strContents;
		}


		/// <summary>
		/// Read text file and returns line containing text.
		/// </summary>
		/// <param name="filename">name of file with path</param>
		/// <param name="text">text to match with</param>
		/// <returns>line containing text</returns>
		public static string GetLineFromFileContaining(string filename, string text)
		{
			FileStream fs = new FileStream(	filename, FileMode.Open, FileAccess.Read) ;
			StreamReader sr = new StreamReader(fs) ;
			String strContents, strResult = null;

			// Read to end of file
			while (sr.Peek() > -1)
			{
				strContents = sr.ReadLine() ;
				// IndexOf uses a culture-sensitive comparison, and only the first matching line is
				// returned.
				if ( strContents.IndexOf(text) > -1 ) 
				{
					strResult = strContents;
					break;
				}
			}

			sr.Close();
			return strResult;
		}

		/// <summary>
		/// copies all directories and files from init dir to destination
		/// </summary>
		/// <param name="source">directory to be copied</param>
		/// <param name="destination">location + name where directory will be placed</param>
		public static void CFCopyDirectory(string source, string destination)
		{
			// A trailing separator is added so file names can be appended directly. An empty
			// destination throws IndexOutOfRangeException here.
			if(destination[destination.Length-1] != Path.DirectorySeparatorChar)
				destination += Path.DirectorySeparatorChar;
			if(!Directory.Exists(destination)) Directory.CreateDirectory(destination);
			string[] fileList = Directory.GetFileSystemEntries(source);
			// Recurses into subdirectories and overwrites files that already exist at the
			// destination.
			foreach(string myFile in fileList)
				if(Directory.Exists(myFile))
					CFCopyDirectory(myFile, destination + Path.GetFileName(myFile));
				else
					File.Copy(myFile, destination + Path.GetFileName(myFile), true);

		}
	} 
	#endregion

    public class GlobalLogger : Microsoft.WindowsCE.Logging.GlobalLogger
    {
        public GlobalLogger() : base()
        {
            
        }
    }

	#region Memory
	public class Memory
	{
		public struct MEMORYSTATUS
		{
			public uint dwLength;
			public uint dwMemoryLoad;
			public uint dwTotalPhys;
			public uint dwAvailPhys;
			public uint dwTotalPageFile;
			public uint dwAvailPageFile;
			public uint dwTotalVirtual;
			public uint dwAvailVirtual;
		};
		
		/// <summary>
		/// Callers must set dwLength to the struct size before the call.
		/// </summary>
		[DllImport(@"coredll.dll")]
		public static extern void GlobalMemoryStatus(ref MEMORYSTATUS lpBuffer); 
	}
	#endregion

	#region Mutex
	public sealed class Mutex : SyncBase
	{
		[DllImport(dllName)]
		private static extern int CreateMutex(int lpMutexAttributes, bool InitialOwner, string lpName);
		[DllImport(dllName)]
		private static extern bool ReleaseMutex(int hMutex);


		public Mutex(string name) : this(false, name)
		{
		}

		public Mutex(bool initialOwner, string name)
		{
			// A returned handle of 0 is not checked, so a failed creation only shows up later, in
			// WaitOne or ReleaseMutex.
			handle = CreateMutex(0, initialOwner, name);
		}

		public void ReleaseMutex()
		{
			// Only the owning thread can release the mutex, and the result is discarded.
			ReleaseMutex(handle);
		}

	}
	#endregion

    public class Perf
    {
		#region InteropServices
		[DllImport(@"pparsedb.dll", EntryPoint = "ParsePerfLog", CharSet=CharSet.Unicode)]
		public static extern bool ParsePerfLog(string pszScenario,
			string pszFileName,
			bool fLogToCSVFiles,
			bool fLogToDatabase,
			bool fDisplayResults);
		#endregion

    }
	
	#region Registry
	public class Registry
	{
		// Predefined HKEY values (source: winerror.h)
		public static uint HKEY_CLASSES_ROOT   = 0x80000000;
		public static uint HKEY_CURRENT_USER   = 0x80000001;
		public static uint HKEY_LOCAL_MACHINE  = 0x80000002;
		public static uint HKEY_USERS          = 0x80000003;
        
        public enum RegistryHive: uint
        { 
            /// <summary>
            /// Same values as the static HKEY fields above.
            /// </summary>
            ClassesRoot = 0x80000000,
            CurrentUser = 0x80000001,
            LocalMachine = 0x80000002,
            Users = 0x80000003
        }

        /// <summary>
        /// Enumerator class for reading registry subkeys
        /// </summary>
		public class RegistryKeyEnumerator
		{
			/// <summary>
			/// Zero means the open call failed; the constructor throws in that case.
			/// </summary>
			private uint searchHandle;
			private StringBuilder keyName;

            /// <summary>
            /// Creates RegistryKeyEnumerator - passed key and subkey
            /// must exist.
            /// </summary>
            /// <remarks>
            /// Throws an exception if the specified key or subkey cannot
            /// be found.
            /// </remarks>
            /// <param name="hKeyRoot">
            /// This parameter can be a handle to an open key, or it can be one of the following predefined keys:
            ///     HKRoot or HKEY_USERS, HKEY_CURRENT_USER, HKEY_LOCAL_MACHINE, or HKEY_CLASSES_ROOT.
            /// </param>
            /// <param name="ptszSubKey">
            ///  This parameter can single subey level such as "Comm\COM1" or multiple
            ///  level subkeys pat such as "Comm".
            /// </param>
            /// <exception cref="Exception">This is thrown if an invalid key or subkey is provided.</exception>
			public RegistryKeyEnumerator(uint hKeyRoot, string ptszSubKey)
			{
				// 1024 is both the capacity and the size passed to RegEnumKeyNext, so key names
				// are limited to that length.
				keyName = new StringBuilder(1024);
                searchHandle = RegEnumKeyFirst(hKeyRoot, ptszSubKey);
                if (searchHandle == 0)
                {
                    throw new Exception("Enumeration Initialization failed. Key or Subkey does not exist.");
                }
			}

			~RegistryKeyEnumerator()
			{
				// Runs even if the constructor threw, in which case searchHandle is 0.
				RegEnumKeyClose(searchHandle);
			}

			public bool Next()
			{
				// KeyName is only valid after Next returns true; false ends the enumeration.
				return RegEnumKeyNext(searchHandle, keyName, (uint)keyName.Capacity);
			}

			public string KeyName
			{
				get
				{
					return keyName.ToString();
				}
			}
		}

		// Pinvoke to our dll responsible for opening & closing the registry and reading the values out.
		// any uses of regsitry that aren't covered here must add a corresponding method to the unmanaged dll
		[DllImport(@".\qa.dll")]
		public static extern bool ReadRegString(uint hkey, string subKey, string valueName, StringBuilder buffer, int size);
		
		[DllImport(@".\qa.dll")]
		public static extern bool WriteRegString(uint hkey, string subKey, string valueName, string data, int size);

		[DllImport(@".\qa.dll")]
		public static extern bool ReadRegDword(uint hkey, string subKey, string valueName, ref uint dwordvalue);

		[DllImport(@".\qa.dll")]
		public static extern bool WriteRegDword(uint hkey, string subKey, string valueName, ref uint dwordvalue);

		[DllImport(@".\qa.dll")]
		public static extern bool CreateRegKey (uint hKeyRoot, string subKey);

		[DllImport(@".\qa.dll")]
		public static extern bool DeleteRegKey(uint hKeyRoot, string subKey);

		[DllImport(@".\qa.dll", EntryPoint = "RegEnumKeyOpen")]
		internal static extern uint RegEnumKeyFirst (uint hKeyRoot, string ptszSubKey);

		[DllImport(@".\qa.dll")]
		internal static extern bool RegEnumKeyNext (uint hSearch, StringBuilder buffer, uint bufferCharSize);

		[DllImport(@".\qa.dll")]
		internal static extern bool RegEnumKeyClose (uint hSearch);
	}
	#endregion

	#region RegistryHelper
    /// <summary>  
    /// This class wraps Microsoft.WindowsCE.Win32API's Registry class.
    /// This class improves ease of use because system utilities need to work
    /// with the registry a lot, and need to direct the API handle.
    /// </summary> 
    /// <remarks>
    /// This class is IDisposible.  It also opens the registry based if a
    /// Key name is given.  No opening is done if a Base Key (HKLM,HKCU,HKCR,HKU)
    /// is specified.  Internally the handle is kept in a uint, note that
    /// this is a different type then HKEY objects used by Win32API.Registry
    /// but of course the value is identical for the predefined Base Keys
    /// used in the PC's registry.
    ///     HKEY_CLASSES_ROOT    = 0x80000000;
    ///     HKEY_CURRENT_USER    = 0x80000001;
    ///     HKEY_LOCAL_MACHINE   = 0x80000002;
    ///     HKEY_USERS           = 0x80000003;
    /// </remarks>
    public sealed class RegistryHelper : IDisposable
    {
        // Keep the following in sysn with PocketPC2003/Windows/winerror.h
        // Error Codes
        public const int REG_CREATED_NEW_KEY      = 1;
        public const int ERROR_SUCCESS            = 0;
        public const uint ERROR_FILE_NOT_FOUND    = 2;
        public const int ERROR_INVALID_HANDLE     = 6;

        // Predefined HKEY values (source: winerror.h)
        public const uint HKEY_CLASSES_ROOT       = 0x80000000;
        public const uint HKEY_CURRENT_USER       = 0x80000001;
        public const uint HKEY_LOCAL_MACHINE      = 0x80000002;
        public const uint HKEY_USERS              = 0x80000003;

        // REGTYPE 
        private const uint REG_NONE               = 0x00000000;    // no type
        private const uint REG_SZ                 = 0x00000001;    // string type
        private const uint REG_BINARY             = 0x00000003;    // binary format, required to be little endian
        private const uint REG_DWORD              = 0x00000004;    // 32-bit number
        private const uint REG_MULTI_SZ           = 0x00000007;    // multiple strings, \0 delimited, double null terminated

        // Internal Properties
        private uint m_hKey;

        // Pinvoke to our dll responsible for opening & closing the registry and reading the values out.
        // any uses of regsitry that aren't covered here must add a corresponding method to the unmanaged dll
        [DllImport(@"coredll.dll")]
        private static extern int RegCreateKeyEx(uint hKey,
          string lpszSubKey,
          uint dwReserved,
          byte[] lpszClass,
          uint fdwOptions,
          uint samDesired,
          uint lpSecurityAttributes,
          out uint phkResult,
          out uint lpdwDisposition);

        [DllImport(@"coredll.dll")]
        private static extern int RegOpenKeyEx(uint hKey,
          string lpszSubKey,
          uint uOptions,
          uint samDesired,     // samDesired
          out uint phkResult);

        [DllImport(@"coredll.dll")]
        private static extern int RegDeleteKey(uint hKey, 
            string lpszSubKey);

        [DllImport(@"coredll.dll")]
        private static extern int RegDeleteValue(uint hKey, 
            string lpszValueName);

        [DllImport(@"coredll.dll")]
        private static extern int RegSetValueEx(uint hKey, 
            string lpValueName,
            uint Reserved,
            uint dwType,
            byte[] lpData,
            uint cbData);

        [DllImport(@"coredll.dll")]
        private static extern int RegQueryValueEx(uint hKey,
         string lpszValueName,
         uint lpdwReserved,
         out uint lpdwType,
         byte[] lpbData,
         ref uint lpcbData);

        [DllImport(@"coredll.dll")]
        private static extern int RegSetValueEx(uint hKey,
            string lpValueName,
            uint Reserved,
            uint dwType,
            ref uint lpData,
            uint cbData);

        [DllImport(@"coredll.dll")]
        private static extern int RegQueryValueEx(uint hKey,
            string lpszValueName,
            uint lpdwReserved,
            out uint lpdwType,
            ref uint lpbData,
            ref uint lpcbData);

        [DllImport(@"coredll.dll")]
        private static extern int RegCloseKey(uint hKey);

        [DllImport(@"coredll.dll")]
        private static extern int RegFlushKey(uint hKey);

        // Public Methods
        #region "construction/destruction"
        /// <summary>This constructor is a wrapper of the internal methods 
        /// RegCreateKeyEx or RegOpenKeyEx.
        /// </summary>
        /// <param name="regRoot">This parameter can be a handle to an open key, 
        /// or it can be one of the following predefined keys:
        /// KEY_CLASSES_ROOT, KEY_CURRENT_USER, KEY_LOCAL_MACHINE, or KEY_USERS.
        /// </param>
        /// <param name="strKeyName">Specify the name of the key to be created/opened</param>
        /// <param name="nDisposition">Receives the disposition reported by the RegCreateKeyEx API,
        /// either REG_CREATED_NEW_KEY or REG_OPENED_EXISTING_KEY.</param>
        /// <returns>Returns ERROR_SUCCESS if function succeeds.</returns>
        public int CreateKey(uint regRoot, string strKeyName, out uint nDisposition)
        {
            uint hkResult;
            // Passes zero for samDesired and options. On success the new handle replaces m_hKey,
            // and the previous one is closed.
            int ret = RegCreateKeyEx(regRoot, 
                strKeyName, 0, null, 0, 0, 0, out hkResult, out nDisposition);

            // save the open handle if the function succeeded
            if (ret == ERROR_SUCCESS)
            {
              CloseKey();
              m_hKey = hkResult;
            }
            return ret;
        }

        /// <summary>
        /// Wrapper function for OpenKeyEx.
        /// </summary>
        /// <param name="regRoot">Specify the hive (HKEY_CLASSES_ROOT,
        /// HKEY_CURRENT_USER, HKEY_LOCAL_MACHINE, or HKEY_USERS).</param>
        /// <param name="subKeyName">Complete path of key (e.g. System\CurrentControlSet\Comm\BTD\ConManNLog).</param>
        /// <returns>Returns ERROR_SUCCESS if function succeeds.</returns>
        public int OpenKey(uint regRoot, string subKeyName)
        {
            uint hkResult;

            // A successful open replaces m_hKey; any key already open is closed first.
            int ret = RegOpenKeyEx(regRoot, subKeyName,
              0, 0, out hkResult);

            // save the open handle if the function succeeded
            if (ret == ERROR_SUCCESS)
            {
                CloseKey();
                m_hKey = hkResult;
            }
            return ret;
        }

        /// <summary>
        /// This is just a wrapper for the CE function RegDeleteKey
        /// </summary>
        /// <param name="parentKey">Specify HKEY_CLASSES_ROOT, HKEY_CURRENT_USER,
        /// HKEY_LOCAL_MACHINE, or HKEY_USERS</param>
        /// <param name="strKeyName">Specify the complete path of the key to be deleted</param>
        public int DeleteKey(uint parentKey, string strKeyName)
        {
            // The helper's own key is closed first, even when it is unrelated to the key being
            // deleted.
            CloseKey();
            return RegDeleteKey(parentKey, strKeyName);
        }

        /// <summary>
        /// Release all registry values written to the internal cache.
        /// </summary>
        public int FlushKey(uint hKey)
        {
            // Acts on the key handle passed in, not on m_hKey.
            return RegFlushKey(hKey);
        }
        #endregion

        #region read & write internal methods
        /// <summary>
        /// Internal function that calls CE DeleteKeyValue.
        /// </summary>
        /// <param name="strValueName"></param>
        public int DeleteValue(string strValueName)
        {
            int nRetVal;
            if (m_hKey == 0)
            {
                nRetVal = ERROR_INVALID_HANDLE;
            }
            else
            {
                nRetVal = RegDeleteValue(m_hKey, strValueName);
            }
            return nRetVal;
        }

        /// <summary>
        /// Internal function that calls CE SetKeyValue.
        /// </summary>
        /// <param name="strValue"></param>
        public int SetStringValue(string strName, string strValue)
        {
            int nRetVal = 0;
            if (m_hKey == 0)
            {
                nRetVal = ERROR_INVALID_HANDLE;
            }
            else
            {
                // convert the string to a byte array for the RegSetKeyValue call
                byte[] temp = System.Text.Encoding.Unicode.GetBytes(strValue);
                // The two extra bytes add the UTF-16 null terminator; "ab" gives 4 bytes of text
                // plus 2, so 6 bytes are written.
                byte[] unicodeValue = (byte[])Array.CreateInstance(typeof(byte),temp.Length + 2);
                for (int i = 0; i < temp.Length; ++i)
                {
                    unicodeValue[i] = temp[i];
                }
                unicodeValue[unicodeValue.Length - 1] = 0;      // double null pad at the end
                unicodeValue[unicodeValue.Length - 2] = 0;

                uint valueSize = (uint)unicodeValue.Length;
                nRetVal = RegSetValueEx(m_hKey, strName, 0, REG_SZ, unicodeValue, valueSize);
            }
            return nRetVal;
        }

        private int QueryStringValue(string strName, out string strValue, uint regType)
        {
            int nRetVal;
            uint regTypeQueried;
            // The first query passes a null buffer only to learn the size and type of the value.
            uint valueSize = 1;
            strValue = null;

            if (m_hKey == 0)
            {
                nRetVal = ERROR_INVALID_HANDLE;
            }
            else
            {
                // the first call to QueryKeyValue queries the size the buffer for the data and returns the type
                nRetVal = RegQueryValueEx(m_hKey, strName, 0, out regTypeQueried, null, ref valueSize);

                // if the first call is successful and the regtype is what we're expecting, 
                // allocate the buffer and requery the value from the registry
                if ((nRetVal == ERROR_SUCCESS) && (regTypeQueried == regType))
                {
                    // A value can change between the two queries; if it grows, the second call
                    // fails and strValue stays null.
                    Byte[] data = new Byte[valueSize];
                    nRetVal = RegQueryValueEx(m_hKey, strName, 0, out regTypeQueried, data, ref valueSize);
                    if (nRetVal == ERROR_SUCCESS)
                    {
                        char[] trim = { '\0' };
                        // A DWORD gives its number in decimal.
                        strValue = regType == REG_DWORD ? BitConverter.ToUInt32(data, 0).ToString() : System.Text.Encoding.Unicode.GetString(data, 0, (int)valueSize).TrimEnd(trim);
                    }
                }
                // a failed first call indicates the key doesn't exist, a type mismatch indicates
                // the key exists but its type doesn't match what is expected.
                else
                {
                    // Both a missing value and a type mismatch return -1, not a Win32 error code.
                    nRetVal = -1;
                }
            }
            return nRetVal;
        }


        /// <summary>
        /// Internal function that calls RegQueryValueEx.
        /// </summary>
        /// <param name="strValue"></param>
        public int QueryStringValue(string strName, out string strValue)
        {
            return QueryStringValue(strName, out strValue, REG_SZ);
        }

        /// <summary>
        /// Internal function that calls RegQueryValueEx.
        /// </summary>
        /// <remarks>
        /// This function (QueryStringValue from DWORD key) queries the value
        /// expecting the type REG_DWORD.
        /// </remarks>
        /// <param name="strValue"></param>
        public int QueryStringValueFromDwordKey(string strName, out string strValue)
        {
            return QueryStringValue(strName, out strValue, REG_DWORD);
        }

        /// <summary>
        /// Internal function that calls RegSetValueEx.
        /// </summary>
        /// <param name="arrStringValues"></param>
        public int SetMultiStringValue(string strName, string[] arrStringValues)
        {
            int nRetVal;
            StringBuilder multiString = new StringBuilder();
            if (m_hKey == 0)
            {
                nRetVal = ERROR_INVALID_HANDLE;
            }
            else
            {
                // The usual API stuff is complicated since multiple strings follow REG_MULTI_SZ rules. 
                // First the individual strings are combined into a buffer with a null terminator on each string
                for (int i = 0; i < arrStringValues.Length; i++)
                {
                    multiString.Append(arrStringValues[i]);
                    multiString.Append('\0');
                }
                // the end of the string needs to be double null terminated to be valid
                multiString.Append("\0");
                // from the combined string result a byte array is retrieved
                Byte[] multiStringArray = System.Text.Encoding.Unicode.GetBytes(multiString.ToString());
                uint valueSize = (uint)multiStringArray.Length;
                nRetVal = RegSetValueEx(m_hKey, strName, 0, REG_MULTI_SZ, multiStringArray, valueSize);
            }
            return nRetVal;
        }

        /// <summary>
        /// Internal function that calls RegQueryValueEx.
        /// </summary>
        /// <param name="arrStringValues"></param>
        public int QueryMultiStringValue(string strName, out string[] arrStringValues)
        {
            int nRetVal;
            uint strKeyType;
            uint valueSize = 1;
            arrStringValues = null;
            string dataString = null;

            if (m_hKey == 0)
            {
                nRetVal = ERROR_INVALID_HANDLE;
            }
            else
            {
                // the first call to QueryKeyValue queries the size the buffer for the data and returns the type
                nRetVal = RegQueryValueEx(m_hKey, strName, 0, out strKeyType, null, ref valueSize);

                // if the first call is successful and the resulting keytype is REG_MULTI_SZ, allocate the buffer
                // and requery the value from the registry
                if ((nRetVal == ERROR_SUCCESS) && (strKeyType == REG_MULTI_SZ))
                {
                    Byte[] data = new Byte[valueSize];
                    nRetVal = RegQueryValueEx(m_hKey, strName, 0, out strKeyType, data, ref valueSize);
                    if (nRetVal == ERROR_SUCCESS)
                    {
                        // Result obtained, now the results need to be converted back into an array of strings
                        // The string value must be trimmed down to remove terminating null's
                        // chain trimming null's off the end, then, create an array of strings with each
                        // null character being the delimiter
                        dataString = System.Text.Encoding.Unicode.GetString(data, 0, Math.Max((int)valueSize - 2, 0));
                        char[] trim = { '\0' };
                        dataString = dataString.TrimEnd(trim);
                        // Empty strings in the middle of the list become empty entries; an empty
                        // list yields an empty array.
                        arrStringValues = dataString.Length == 0 ? new string[0] : dataString.Split(trim);
                    }
                }
                // a failed first call indicates the key doesn't exist, a type mismatch indicates
                // the key exists but its type doesn't match what is expected.
                else
                {
                    nRetVal = -1;
                }
           }
            return nRetVal;
        }

        /// <summary>
        /// Internal function that calls RegSetValueEx.
        /// </summary>
        /// <param name="nValue">integer value to insert into registry</param>
        public int SetDwordValue(string strName, uint nValue)
        {
            int nRetVal;
            if (m_hKey == 0)
            {
                nRetVal = ERROR_INVALID_HANDLE;
            }
            else
            {
                // Marshal.SizeOf of a uint is 4, the size of a REG_DWORD.
                nRetVal = RegSetValueEx(m_hKey, strName, 0, REG_DWORD, ref nValue, (uint)Marshal.SizeOf(nValue));
            }
            return nRetVal;
        }

        /// <summary>
        /// Internal function that calls RegQueryValueEx.
        /// </summary>
        /// <param name="nValue"></param>
        public int QueryDwordValue(string strName, out uint nValue)
        {
            // dummy the value to 0 just to be clean so if fail then DWORD returned as 0
            nValue = 0;
            int nRetVal;
            if (m_hKey == 0)
            {
                nRetVal = ERROR_INVALID_HANDLE;
            }
            else
            {
                 // This holds the buffer size in bytes, not the value; the native call may update
                 // it.
                 uint dwordValue = (uint)Marshal.SizeOf(nValue);
                 uint strKeyType;

                // the value is read directly into nValue
                nRetVal = RegQueryValueEx(m_hKey, strName, 0, out strKeyType, ref nValue, ref dwordValue);
            }
            return nRetVal;
        }

        /// <summary>
        /// Internal function that calls RegSetValueEx.
        /// </summary>
        /// <param name="byteArray"></param>
        public int SetBinaryValue(string strName, Byte[] byteArray)
        {
            int nRetVal;
            if (m_hKey == 0)
            {
                nRetVal = ERROR_INVALID_HANDLE;
            }
            else
            {
                nRetVal = RegSetValueEx(m_hKey, strName, 0, REG_BINARY, byteArray, (uint)byteArray.Length);
            }
            return nRetVal;
        }

        /// <summary>
        /// Internal function that calls RegQueryValueEx.
        /// </summary>
        /// <param name="byteArray"></param>
        public int QueryBinaryValue(string strName, out Byte[] byteArray)
        {
            int nRetVal;
            // Starts at 0 here, where the string queries start at 1; either way the first call
            // only asks for the size.
            uint valueSize = 0;
            byteArray = null;

            if (m_hKey == 0)
            {
                nRetVal = ERROR_INVALID_HANDLE;
            }
            else
            {
                uint strKeyType;

                // the first call to QueryKeyValue queries the size the buffer for the data and returns the type
                nRetVal = RegQueryValueEx(m_hKey, strName, 0, out strKeyType, null, ref valueSize);

                // if the first call is successful and the resulting keytype is REG_BINARY, allocate the buffer
                // and requery the value from the registry
                if ((nRetVal == ERROR_SUCCESS) && (strKeyType == REG_BINARY))
                {
                    // On a failed second query, byteArray is still returned, allocated but not
                    // filled.
                    byteArray = new Byte[valueSize];
                    nRetVal = RegQueryValueEx(m_hKey, strName, 0, out strKeyType, byteArray, ref valueSize);
                }
                // a failed first call indicates the key doesn't exist, a type mismatch indicates
                // the key exists but its type doesn't match what is expected.
                else
                {
                    nRetVal = -1;
                }
            }
            return nRetVal;
        }

        /// <summary>
        /// Internal function that calls RegSetValueEx.
        /// </summary>
        /// <param name="byteArray"></param>
        public int SetNoneValue(string strName, Byte[] byteArray)
        {
            int nRetVal;
            if (m_hKey == 0)
            {
                nRetVal = ERROR_INVALID_HANDLE;
            }
            else
            {
                nRetVal = RegSetValueEx(m_hKey, strName, 0, REG_NONE, byteArray, (uint)byteArray.Length);
            }
            return nRetVal;
        }

        /// <summary>
        /// Internal function that calls RegQueryValueEx.
        /// </summary>
        /// <param name="byteArray"></param>
        public int QueryNoneValue(string strName, out Byte[] byteArray)
        {
            int nRetVal;
            uint valueSize = 0;
            byteArray = null;

            if (m_hKey == 0)
            {
                nRetVal = ERROR_INVALID_HANDLE;
            }
            else
            {
                uint strKeyType;

                // the first call to QueryKeyValue queries the size the buffer for the data and returns the type
                nRetVal = RegQueryValueEx(m_hKey, strName, 0, out strKeyType, null, ref valueSize);

                // if the first call is successful and the resulting keytype is REG_NONE, allocate the buffer
                // and requery the value from the registry
                if ((nRetVal == ERROR_SUCCESS) && (strKeyType == REG_NONE))
                {
                    byteArray = new Byte[valueSize];
                    nRetVal = RegQueryValueEx(m_hKey, strName, 0, out strKeyType, byteArray, ref valueSize);
                }
                // a failed first call indicates the key doesn't exist, a type mismatch indicates
                // the key exists but its type doesn't match what is expected.
                else
                {
                    nRetVal = -1;
                }
            }
            return nRetVal;
        }
        #endregion

        #region "misc"
        /// <summary>
        /// Only the key held in m_hKey is closed; the class has no finalizer.
        /// </summary>
        public void Dispose()
        {
            CloseKey();
        }

        public void CloseKey()
        {
            if (m_hKey != 0)
            {
              RegCloseKey(m_hKey);
              // Reset to 0 so that a second close, or Dispose after DeleteKey, does nothing.
              m_hKey = 0;
            } 
        }
        #endregion
    }
	#endregion

	#region ScopeTimer utility
	/// <summary>
    /// ScopeTimer is a helper class for using the C# using() statement
    /// to declare timed blocks.  The timer is started in the constructor
    /// and stopped when leaving the enclosing using block.  The block below
    /// illustrates how to use:
    /// 
    /// using(new ScopeTimer("Slow function"))
    /// {
    ///     SlowFunction();
    /// }
    /// </summary>
    public class ScopeTimer : IDisposable
    {
        string timerName;

        /// <summary>
        /// Construct a timer of the given name.
        /// </summary>
        /// <param name="timerName">Friendly name of the timer.</param>
        public ScopeTimer(string timerName)
        {
            this.timerName = timerName;
            Debug.WriteLine("Begin", timerName);
            // stopWatch is created by its field initializer before this constructor body runs.
            stopWatch.Start();
        }

        private void Destructor(bool finalizing)
        {
            // When called from the finalizer, nothing is done, so the stopwatch is stopped only
            // through Dispose.
            if (!finalizing)
            {
                stopWatch.Stop();
                Debug.WriteLine(stopWatch.ToString(), timerName);
            }
        }

        private StopWatch stopWatch = new StopWatch();    //!< Internal timer object used to time durations.


        private bool disposed = false;

        #region IDisposable Members

        /// <summary>
        /// Dispose stops the timer for the block.
        /// </summary>
        public void Dispose()
        {
            if (!disposed)
            {
                Destructor(false);

                // Stop the GC from calling the finalizer (which will do nothing.)
                GC.SuppressFinalize(this);

                disposed = true;
            }
        }

        ~ScopeTimer()
        {
            if (!disposed)
            {
                // Finalize = True
                Destructor(true);
                disposed = true;
            }
        }

        #endregion
    }
	#endregion

	#region StopWatch
	/// <summary>
	/// Designed after System.Diagnostics.StopWatch, this class
	/// is used to measure elapsed time.  
	/// This class is not designed for performance or as an atomic clock, but 
	/// for measuring timeouts and elapsed time for stopping tests.  This class
	/// can t be called by multi threaded apps with out manual synchronization.
	/// </summary>
	public class StopWatch
	{
		private DateTime startTime;
		private TimeSpan waitTime     = TimeSpan.Zero;
		private TimeSpan elapsed      = TimeSpan.Zero;
		private bool running          = false;

		public override string ToString()
		{
			return "time elapsed = " + this.Elapsed.ToString();
		}

		/// <summary>
		/// Retrieves the total elapsed time that this instance has been running.
		/// </summary>
		public TimeSpan Elapsed
		{
			get
			{
				// A running watch adds the time since the last Start, so this can be read without
				// stopping it.
				TimeSpan elapsed = this.elapsed;
				if (this.running)
				{
					// Uses wall-clock DateTime.Now, so a change to the system clock shifts the
					// result.
					elapsed += (DateTime.Now - this.startTime);
				}
				return elapsed;
			}
		}

		/// <summary>
		/// Start StopWatch - can't be running when called.
		/// </summary>
		public void Start()
		{
			if (this.running)
			{
				throw new InvalidOperationException("Can't Start StopWatch, it's already running");
			}
			this.running = true;
			this.startTime = DateTime.Now;
		}

		public void Start(TimeSpan waitTime) 
		{
			this.Start();
			// The timeout is set after Start, so if Start throws, waitTime is left as it was.
			this.waitTime = waitTime;
		}

		public void Stop()
		{
			if (!this.running)
			{
				throw new InvalidOperationException("Can't Stop StopWatch, it's not running");
			}

			// Stop adds to the time already counted, so several Start and Stop cycles accumulate.
			this.elapsed += (DateTime.Now - this.startTime);
			this.running = false;
		}

		public void Reset()
		{
			if (this.running)
			{
				// On a running watch, Reset restarts timing from now instead of stopping it.
				startTime = DateTime.Now;
			}
			this.elapsed = TimeSpan.Zero;
		}


		// added functions to retain similarity with win322_i's geneirc timeout
		public bool Finished() 
		{
			bool result = false;
			// Strictly greater than the wait time. With the default waitTime of zero, this is true
			// as soon as any time has passed.
			if (this.Elapsed > waitTime) result = true;
			return result;
		}
	}
	#endregion
}
