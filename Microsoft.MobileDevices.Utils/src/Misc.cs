using System;
using System.Collections;
using System.ComponentModel;
using System.IO;
using System.Drawing;
using System.Windows.Forms;
using System.Reflection;
using System.Runtime.ConstrainedExecution;
using System.Runtime.InteropServices;

using Microsoft.WindowsCE.Logging;


namespace Microsoft.MobileDevices.Utils
{
	/// <summary>
	/// Summary description for Misc.
	/// </summary>
	/// 
	public class Misc
	{
		[DllImport(".\\qa.dll", EntryPoint="RegisterAppToLaunchAtBoot")]
		public static extern int RegisterAppToLaunchAtBoot(string path, int index);
        
		[DllImport("coredll.dll")]
		public static extern bool SHCreateShortcut(string shortcut, string target);

		[DllImport("Coredll.dll")]
		private static extern int KernelIoControl(int dwIoControlCode, IntPtr lpInBuf, int nInBufSize, IntPtr lpOutBuf, int nOutBufSize, ref int lpBytesReturned);

		[DllImport("Coredll.dll")]
		private static extern void SetCleanRebootFlag();

		[DllImport("Coredll.dll")]
		private static extern uint SetSystemPowerState(string psState, uint StateFlags, uint Options);
		
		/// <summary>
		/// Returns a full path to the directory that contains the app.  
		/// Used to map local file paths to full paths that can be found by the OS and the app
		/// no matter where the app is place on a device.
		/// </summary>
		/// <returns>Returns the fully qualified path to the directory</returns>
		public static string GetAppFolder()
		{
			// The path of the first module of the executing assembly is used, so the result is the
			// folder of this library's file.
			string fullPath = Assembly.GetExecutingAssembly().GetModules()[0].FullyQualifiedName;
			FileInfo fileInfo = new FileInfo(fullPath);
			return fileInfo.DirectoryName;
		}
		
		/// <summary>
		/// Returns the full path of a file in a directory or any subdirectories.
		/// </summary>
		/// <param name="root">The directory to search.</param>
		/// <param name="name">The name of the file to search for.</param>
		/// <returns>The fully qualified path to the file.</returns>
		public static string FindFile(string root, string name)
		{
			string logPrefix = "Microsoft.MobileDevices.Utils.Misc.FindFile()";
			GlobalLogger.AddComment(GlobalLogger.VerboseLevel.Debug, logPrefix + " called with root = {0}, name = {1}", root, name);
			string foundFile = string.Empty;

			// Trailing backslashes are trimmed first so that "\\a\\" and "\\a" both give
			// "\\a\\name".
			string path = root.TrimEnd('\\') + '\\' + name;
			if (File.Exists(path))
			{
				foundFile = path;
			}
			else
			{
				// The search is depth first, and the first match in directory enumeration order
				// wins.
				try
				{
					foreach (string dir in Directory.GetDirectories(root))
					{
						GlobalLogger.AddComment(GlobalLogger.VerboseLevel.Debug, logPrefix + " looking in {0}", dir);
						// An empty result means not found, so recursion stops at the first
						// non-empty path.
						string tmp = FindFile(dir, name);
						if (tmp.Length != 0)
						{
							GlobalLogger.AddComment(GlobalLogger.VerboseLevel.Debug, logPrefix + " found it!");
							foundFile = tmp;
							break;
						}
					}
				}
				catch (DirectoryNotFoundException)
				{
					// Rethrown with the root path so the message names the folder that was
					// missing.
					throw new DirectoryNotFoundException(logPrefix + ": " + root + " not found");
				}
			}
			// Returns an empty string, not null, when nothing is found.
			return foundFile;
		}
		
		/// <summary>
		/// Converts a string of decimal numbers to a hex string
		/// </summary>
		/// <param name="stringToConvert">The string containing the decimal numbers to convert</param>
		/// <returns>The resulting hex string</returns>
		public static string GetHexFromString(string stringToConvert)
		{
            // Throws FormatException or OverflowException if the text is not a decimal number that
            // fits in a uint.
            uint startVal = Convert.ToUInt32(stringToConvert);
			string hexString = "";
			uint valToConvert;
			// The loop runs while 16^i is no greater than the value, and at least once, so an
			// input of 0 gives "0".
			for (int i = 0;i == 0 || startVal >= Math.Pow(16,i);++i)
			{
				valToConvert = Convert.ToUInt32(Math.Floor(startVal / Math.Pow(16,i))) % 16;
				if ((valToConvert >= 10) && (valToConvert <= 15))
				{
					// 55 plus 10..15 gives the character codes of 'A'..'F'; for example 255 gives
					// "FF".
					hexString = (char)(55 + valToConvert) + hexString;
				}
				else
				{
					hexString = valToConvert.ToString() + hexString;
				}
			}
			return hexString;
		}
		
		/// <summary>
		/// Copies a stream to another destindation stream.
		/// </summary>
		/// <param name="input">A Stream representing the source of the data.</param>
		/// <param name="output">A Stream that will contain the data.</param>
		public static void CopyStream(Stream input, Stream output)
		{
			int read = 0;
			byte[] buffer = new byte[1024];
			// Reads until Read returns 0; neither stream is closed or flushed here.
			read = input.Read(buffer, 0, 1024);
			while (read > 0)
			{
				output.Write(buffer, 0, read);
				read = input.Read(buffer, 0, 1024);
			}
		}
		
		/// <summary>
		/// Closes a destination stream
		/// </summary>
		/// <param name="toClose">The stream to close</param>
		public static void CloseStream(Stream toClose)
		{
			if (toClose != null)
			{
				toClose.Close();
			}
		}
		
		/// <summary>
		/// Generates the name of a file in a manner that it does not already exit.  So "myFile.txt" might
		/// generate "myFile(1).txt"
		/// </summary>
		/// <param name="file">The name of the file to base set the generating algorithm off of.</param>
		/// <returns>A file that does not exist.</returns>
		public static string GenerateFilename(string file)
		{
			if (!File.Exists(file))
			{
				return file;
			}
			
			// The counter goes before the last dot of the file name, so "log.txt" becomes
			// "log1.txt", then "log2.txt"; with no dot it is appended at the end.
			int count = file.LastIndexOf('.');
			if (count <= file.LastIndexOfAny(new char[] { '\\', '/' }))
			{
				count = file.Length;
			}
			// Braces already in the name are doubled, so String.Format keeps them.
			string tmp = file.Substring(0, count).Replace("{", "{{").Replace("}", "}}") + "{0}" + file.Substring(count).Replace("{", "{{").Replace("}", "}}");
			
			count = 1;
			// Counts up from 1 until a name is free; the check and any later create are not
			// atomic.
			while(true)
			{
				file = String.Format(tmp, count);
				if (!File.Exists(file))
				{
					break;
				}
				count++;
			}
			return file;
		}
		
		/// <summary>
		/// Returns the root paths of all the directories at the root of the file system that are
		/// Mounted as NotContentIndexed.
		/// </summary>
		/// <returns>The storage cards on the device.</returns>
		public static string[] GetStorageCards()
		{
			DirectoryInfo di = new DirectoryInfo(@"\");
			DirectoryInfo[] di2 = di.GetDirectories();
			// Both attribute bits must be set; plain folders at the root are skipped.
			FileAttributes fa = FileAttributes.NotContentIndexed | FileAttributes.Directory;
			ArrayList al = new ArrayList();
			foreach (DirectoryInfo folder in di2)
			{
				if (fa == (folder.Attributes & fa))
				{
					al.Add(folder.FullName);
				}
			}
			return (string[])al.ToArray(typeof(string));
		}
		
		/// <summary>
		/// Format the message to a string.Format() compatable format
		/// </summary>
		/// <param name="message">The Message</param>
		/// <returns>Returns a string.Format() compatable format</returns>
		public static string FormatMessageToStringFormat(string message)
		{
			int prevPercent = 0;
			int foundPercent = message.IndexOf('{');
			string returnString = string.Empty;
			
			// Braces are doubled first so that literal braces in the message survive
			// String.Format.
			message = message.Replace("{", "{{");
			message = message.Replace("}", "}}");
			
			foundPercent = message.IndexOf('%');
			if (-1 == foundPercent)
			{
				returnString = message;
			}
			else
			{
				while(-1 != foundPercent)
				{
					// Copies the literal text between the previous escape and this percent sign.
					returnString += message.Substring(prevPercent, foundPercent - prevPercent);
					foundPercent++;
					// A percent sign at the very end of the message throws
					// IndexOutOfRangeException here.
					if (char.IsDigit(message[foundPercent]))
					{
						returnString += '{';
						String no = string.Empty;
						while(message.Length > foundPercent && char.IsDigit(message[foundPercent]))
						{
							no += message[foundPercent++];
						}
						// Insert numbers are 1-based and format indexes 0-based, so "%1" becomes
						// "{0}"; "%0" wraps around as a uint.
						returnString += (Convert.ToUInt32(no) - 1).ToString();
						if (message.Length > foundPercent && '!' == message[foundPercent])
						{
							foundPercent++;
							// In "%1!5.2x!" the width becomes an alignment ",5", the text up to the
							// closing '!' the format part and the precision its digits, giving
							// "{0,5:x2}" before the closing brace.
							if (char.IsDigit(message[foundPercent]))
							{
								returnString += ',';
								while (char.IsDigit(message[foundPercent]))
								{
									returnString += message[foundPercent++];
								}
							}
							String precision = string.Empty;
							if ('.' == message[foundPercent])
							{
								while (char.IsDigit(message[++foundPercent]))
								{
									precision += message[foundPercent];
								}
							}
							returnString += ':';
							// A '!' with no matching closing '!' runs past the end and throws.
							while('!' != message[foundPercent])
							{
								returnString += message[foundPercent++];
							}
							returnString += precision;
							foundPercent++;
						}
						returnString += '}';
					}
					else
					{
						// Other characters after '%' are dropped along with the percent sign.
						switch (message[foundPercent])
						{
							case ' ':
								returnString += ' ';
								break;
							case '%':
								returnString += '%';
								break;
							case '!':
								returnString += '!';
								break;
							case 'n':
								returnString += '\n';
								break;
							case '.':
								returnString += '.';
								break;
						}
						foundPercent++;
					}
					
					// If the escape ends the message, prevPercent is set to -1 so no tail is
					// appended.
					if (message.Length > foundPercent)
					{
						prevPercent = foundPercent;
						foundPercent = message.IndexOf('%', prevPercent);
					}
					else
					{
						prevPercent = foundPercent = -1;
						break;
					}
				}
				if (-1 != prevPercent)
				{
					returnString += message.Substring(prevPercent);
				}
			}
			return returnString;
		}
		
		/// <summary>
		/// Check to see if a type derived from a certain interface.  This method is semantically equivalent
		/// to anObject as ISomeInterface != null in C# but will work if the type is unknown, but the interface
		/// is known.
		/// </summary>
		/// <param name="derivedType">The type to check.</param>
		/// <param name="interfaceType">The interface to check.</param>
		/// <returns>True if the type is derived from the interface/</returns>
		public static bool ImplementsInterface(Type derivedType, Type interfaceType)
		{
			Type[] interfaces = derivedType.GetInterfaces();
			// Only exact type matches count; GetInterfaces includes interfaces inherited from base
			// types.
			return Array.IndexOf(interfaces, interfaceType, 0, interfaces.Length) != -1;
		}

        /// <summary>
		/// Kernel Helper function..
		/// </summary>
		/// <returns></returns>
		public static DateTime GetLocalTime()
		{
            Misc.SYSTEMTIME systemTime = new Misc.SYSTEMTIME();
            SystemTimeServices.GetLocalTime(out systemTime);
			return (DateTime)systemTime;
		}

        /// <summary>
        /// Kernel helper function.
        /// </summary>
        public static void HardReset()
        {
            int IOCTL_HAL_REBOOT = 0x101003C;
            int val = 0;
            // The clean reboot flag is set before the reboot request so the restart clears the
            // stored state.
            SetCleanRebootFlag();
            KernelIoControl(IOCTL_HAL_REBOOT, IntPtr.Zero, 0, IntPtr.Zero, 0, ref val);
        

        }

        /// <summary>
        /// Kernel helper function.
        /// </summary>
        public static void SoftReset()
        {
            uint POWER_STATE_RESET = 0x800000;
            // A null state name with the reset flag asks the power manager to restart the device.
            SetSystemPowerState(null, POWER_STATE_RESET, 0);
			
        }
		

        private const double SECONDS_PER_DAY = 86400;
		/// <summary>
		/// Half a second expressed as a fraction of a day, added before truncation to round to the
		/// nearest second.
		/// </summary>
		private const double HALF_SECOND = 1.0 / SECONDS_PER_DAY / 2.0;
		private static Int32 [] cumulativeMonthDays = {0,31,59,90,120,151,181,212,243,273,304,334,365};
		
		/// <summary>
		/// Convert the current data/time on the device (defined in Win32 i.e. like WinMobile) to C# days.
		/// </summary>
		/// <returns></returns>
		public static System.DateTime VariantTimeToDateTime(double dateTime)
		{
			int dp0;
			int mmdd;
			int y4i,i;

			bool isLeap = true;

			double tempWork;
			double dblDate = dateTime;
			tempWork = dateTime;
			//Round to microsecond
			dblDate += ( tempWork > 0 ? HALF_SECOND : -HALF_SECOND );
			// Rounding is kept only for values within the supported date range; values outside it
			// use the unrounded value.
			if ( dblDate <= 2958465.0 && dblDate >= -657435.0 )
				tempWork = dblDate;



			// Shifts the day count so that day 0 is the start of year 0 of this calendar scheme.
			long MJulianDays = ( long ) tempWork + 693959L;

			if ( tempWork < 0 )
				tempWork = -tempWork;
			// For negative dates the time of day is taken from the absolute value.
			long MJulianMS = (long) ((tempWork - (int)tempWork) * SECONDS_PER_DAY);

			// Dates before the earliest supported date are clamped to day 0.
			if ( MJulianDays < 0 )
				MJulianDays = 0;

			// 146097 is the number of days in 400 Gregorian years; 36524 and 1461 are the days in
			// 100 and 4 years.
			int iCent = (int) ( MJulianDays / 146097L );
			MJulianDays = MJulianDays % 146097L;
			int iCenturySection = (int) ( ( MJulianDays - 1 ) / 36524 );
			// Centuries after the first in each 400-year block start with a non-leap year, handled
			// by the isLeap flag.
			if ( iCenturySection != 0 )
			{
				MJulianDays = ( MJulianDays - 1 ) % 36524;
				y4i = (int) ( ( MJulianDays + 1 ) / 1461 );

				if ( y4i != 0 )
					dp0 = (int) ( ( MJulianDays + 1 ) % 1461 );
				else
				{
					isLeap = false;
					dp0 = (int) MJulianDays;
				}
			}
			else
			{
				y4i = (int) ( MJulianDays / 1461 );
				dp0 = (int) ( MJulianDays % 1461 );
			}
			int yearInCycle;
			if ( isLeap )
			{
				yearInCycle = ( dp0 - 1 ) / 365;
				if ( yearInCycle != 0 )
					dp0 = ( dp0 - 1 ) % 365;
			}
			else
			{
				yearInCycle = dp0 / 365;
				dp0 = dp0 % 365;
			}
			int year = ( ( ( iCent * 4 + iCenturySection ) * 25 + y4i ) * 4 ) + yearInCycle;
			int month, day;
			if ( yearInCycle == 0 )
				if ( isLeap )
				{
					// In a leap year, day index 59 is 29 February; later days shift back one to
					// use the common-year table.
					if ( dp0 == 59 )
					{
						month = 2;
						day = 29;
						goto MonthAndDayFound;
					}
					else if ( dp0 >= 60 )
						dp0--;
				}
			dp0++;
			
			// Dividing by 32 gives a starting month no later than the real one, so the scan only
			// moves forward.
			mmdd = ( dp0 >> 5 ) + 1;
			// The table holds cumulative days before each month; the scan stops at the first month
			// whose end is at or after the day.
			for ( i = mmdd; dp0 > cumulativeMonthDays[i]; i++)
				;
			month = i;
			day = dp0 - cumulativeMonthDays[i-1];

MonthAndDayFound:
			int hour, minutes, seconds;
			// The time part is whole seconds; any milliseconds are dropped.
			if ( MJulianMS == 0 )
			{
				hour = 0;
				minutes = 0;
				seconds = 0;
			}
			else
			{
				seconds = (int) ( MJulianMS % 60 );
				int m = (int) ( MJulianMS / 60 );
				minutes = m % 60;
				hour = m / 60;
			}
			return new DateTime(year, month, day, hour, minutes, seconds);
		}

        public class SystemTimeServices
        {
            [DllImport("coredll.dll", SetLastError = true)]
            public static extern Int32 SetLocalTime( [In] ref SYSTEMTIME systemTime );

            [DllImport("coredll.dll", SetLastError=true)]
            public static extern void GetLocalTime( out SYSTEMTIME systemTime ); // Win32 - returns void. Use Marshal.GetLastWin32Error to error code


            [DllImport("coredll.dll", SetLastError = true)]
            public static extern Int32 FileTimeToSystemTime([In] ref FILETIME fileTime, out SYSTEMTIME systemTime );


            [DllImport("coredll.dll", SetLastError = true)]
            public static extern Int32 SystemTimeToFileTime([In] ref SYSTEMTIME systemTime, out FILETIME fileTime );
        

            [DllImport("coredll.dll", SetLastError = true )]
            public static extern bool QueryPerformanceFrequency( out ulong frequency );

            [DllImport("coredll.dll", SetLastError = true )]
            public static extern bool QueryPerformanceCounter( out ulong lpPerformanceCount);

            [DllImport("coredll.dll", SetLastError = true )]
            public static extern uint GetTickCount();
        }

        /// <summary>
        /// FILETIME structure used for Win32 Calls..
        /// </summary>
        [StructLayout(LayoutKind.Sequential,Size=8)]
        public struct FILETIME
        {
            public uint lowDateTime;
            public uint highDateTime;


            // helper functions for FILETIME structure.
            public static implicit operator FILETIME(ulong val)
            {
                // Splits the 64-bit count into two 32-bit halves, the high half in highDateTime.
                return new FILETIME( ) { highDateTime = (uint)((val & 0xFFFFFFFF00000000 )  >> 32), lowDateTime = (uint)(val & 0xFFFFFFFF)  };
              
            }

            public static implicit operator ulong( FILETIME val )
            {
                return  ((ulong)val.highDateTime << 32 | val.lowDateTime);
            }

            public static explicit operator SYSTEMTIME( FILETIME val)
            {
                SYSTEMTIME systemTime = new SYSTEMTIME();
                // The native call returns 0 on failure, and Win32Exception picks up the last error
                // code.
                if ( 0 == SystemTimeServices.FileTimeToSystemTime( ref val, out systemTime ) )
                    throw new Win32Exception();
                return systemTime;
            }


        }

        /// <summary>
        /// SYSTEMTIME structure for win32 calls..
        /// </summary>
        [StructLayout(LayoutKind.Sequential,Size=16)]
        public struct SYSTEMTIME
        {
           public ushort wYear;
           public ushort wMonth;
           public ushort wDayOfWeek;
           public ushort wDay;
           public ushort wHour;
           public ushort wMinute;
           public ushort wSecond;
           public ushort wMilliseconds;


            /// <summary>
            /// Conversion operators Between system time and the rest of the known media formats..
            /// </summary>
            /// <param name="val"></param>


            public static explicit operator FILETIME( SYSTEMTIME val )
            {
                FILETIME fileTime = new FILETIME();
                if ( 0 == SystemTimeServices.SystemTimeToFileTime( ref val, out fileTime ) )
                    throw new Win32Exception();
                return fileTime;
            }

            /// <summary>
            /// Goes through FILETIME, so the result counts 100-nanosecond intervals, the same as
            /// Ticks.
            /// </summary>
            public static explicit operator ulong( SYSTEMTIME val )
            {
                FILETIME fileTime = new FILETIME();
                fileTime = (FILETIME)val;
                
                return (ulong)fileTime;
            }

            public static explicit operator SYSTEMTIME( ulong val )
            {
                FILETIME fileTime  = (FILETIME)val;
                return (SYSTEMTIME)fileTime;
            }

            /// <summary>
            /// Throws ArgumentOutOfRangeException if a field is out of range, such as an all-zero
            /// struct.
            /// </summary>
            public static implicit operator DateTime( SYSTEMTIME val )
            {
                return new DateTime(val.wYear,val.wMonth,val.wDay,val.wHour,val.wMinute, val.wSecond,val.wMilliseconds);
            }
            public static implicit operator SYSTEMTIME( DateTime val )
            {
                // DayOfWeek is copied too, so SYSTEMTIME values compare equal only if the weekday
                // also matches.
                return new SYSTEMTIME() { wYear = (ushort)val.Year, wMonth = (ushort)val.Month, wDay = (ushort)val.Day, wDayOfWeek = (ushort)val.DayOfWeek, wHour = (ushort)val.Hour, wMinute= (ushort)val.Minute, wSecond = (ushort)val.Second, wMilliseconds = (ushort)val.Millisecond };
            }

            /// <summary>
            /// Adds two absolute times as raw counts; the sum can overflow the ulong and wrap.
            /// </summary>
            public static SYSTEMTIME operator +(SYSTEMTIME rhs, SYSTEMTIME lhs)
            {
               ulong result = (ulong)rhs + (ulong)lhs;
               return (SYSTEMTIME)result;
            }

            public static SYSTEMTIME operator +(SYSTEMTIME rhs, ulong lhs)
            {
                ulong result = rhs.Ticks;
                result += lhs;
                return (SYSTEMTIME)result;
            }

            public static SYSTEMTIME operator -(SYSTEMTIME rhs, ulong lhs)
            {
                // Subtracting past zero wraps the ulong, and the conversion then fails on the huge
                // value.
                ulong result = rhs.Ticks;

                result -= lhs;
                return (SYSTEMTIME)result;
            }

            public static SYSTEMTIME operator +(SYSTEMTIME rhs, TimeSpan lhs )
            {
                ulong result = rhs.Ticks;
                result += (ulong)(lhs.Ticks);
                return (SYSTEMTIME)result;
            }

            public static SYSTEMTIME operator -(SYSTEMTIME rhs, TimeSpan lhs)
            {
                ulong result = rhs.Ticks;
                result -= (ulong)(lhs.Ticks);
                return (SYSTEMTIME)result;
            }


            public static SYSTEMTIME Now( )
            {
                SYSTEMTIME result = new SYSTEMTIME();
                SystemTimeServices.GetLocalTime( out result );
                return result;
            }

            /// <summary>
            /// Get the number of 100-nanosecond intervals since January 1, 1601
            /// </summary>
            public ulong Ticks
            {
                get{ return (ulong)this;}
            }

            public void MakeCurrentTime()
            {
                GlobalLogger.AddComment("MakeCurrentTime: {0}", this);
                // The result of the native call is ignored, so a failed set raises no error here.
                SystemTimeServices.SetLocalTime(ref this);
            }


            /// <summary>
            /// Returns a new filetime with the existing filetime adjusted by the amount provided in the timespan
            /// </summary>
            /// <param name="span">Number of 100-ns intervals to add to the existing time</param>
            /// <returns></returns>
            public SYSTEMTIME AddTicks(ulong span)
            {
                ulong val = (ulong)(this) + span; // this is roughtly due to the way we compute to get time...
                return (SYSTEMTIME)val;
            }

          

            public static SYSTEMTIME MinValue
            {
                get
                {
                    return new SYSTEMTIME() {
                        wYear = 1601,
                        wMonth = 1,
                        wDayOfWeek = 0,
                        wDay = 1,
                        wHour = 0,
                        wMinute = 0,
                        wSecond = 0,
                        wMilliseconds = 0
                    };
                   
                }
            }

            public static SYSTEMTIME  MaxValue
            {
                get
                {
                    return new SYSTEMTIME() {
                        wYear = 30827,
                        wMonth = 12,
                        wDayOfWeek = 5, // Friday
                        wDay = 31,
                        wHour = 23,
                        wMinute=59,
                        wSecond = 59,
                        wMilliseconds = 999
                    };
                
                }
            }




            public override bool Equals(object obj)
            {
                // The base comparison matches field by field; the branches below handle the other
                // types by converting them first.
                bool result = base.Equals(obj);

                if ( result == false )
                {
                    if ( obj is SYSTEMTIME )
                        result = ( this == (SYSTEMTIME)obj );
                    else if ( obj is DateTime  )
                        result = this == (SYSTEMTIME)(DateTime)(obj);
                    else if ( obj is ulong )
                        result = this == (SYSTEMTIME)(ulong)(obj);
                    else if ( obj is FILETIME )
                        result = this == (SYSTEMTIME)(FILETIME)(obj);

                }
                return result;
            }

            public override int GetHashCode()
            {
                // The base hash is field based, which matches the field-by-field equality.
                return base.GetHashCode();
            }

            public static bool operator ==(SYSTEMTIME lhs, SYSTEMTIME rhs)
            {
                return lhs.wYear == rhs.wYear &&
                    lhs.wMonth == rhs.wMonth &&
                    lhs.wDayOfWeek == rhs.wDayOfWeek &&
                    lhs.wDay == rhs.wDay &&
                    lhs.wHour == rhs.wHour &&
                    lhs.wMinute == rhs.wMinute &&
                    lhs.wSecond == rhs.wSecond &&
                    lhs.wMilliseconds == rhs.wMilliseconds;
            }

            public static bool operator !=(SYSTEMTIME lhs, SYSTEMTIME rhs )
            {
                return !( lhs == rhs );
            }

            public override string ToString()
            {
                // Shown as month/day/year, with milliseconds after the seconds and the weekday
                // number last.
                return System.String.Format("{1}/{3}/{0} at {4}:{5}:{6}:{7} DayOfWeek({2})",
                    wYear,
                    wMonth,
                    wDayOfWeek,
                    wDay,
                    wHour,
                    wMinute,
                    wSecond,
                    wMilliseconds );
            }
        }



    }
}
