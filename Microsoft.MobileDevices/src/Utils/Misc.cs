using System;
using System.ComponentModel;
using System.IO;
using System.Reflection;
using System.Runtime.InteropServices;
using Microsoft.Win32;
using Microsoft.WindowsCE.Logging;

namespace Microsoft.MobileDevices.Utils
{
    /// <summary>
    /// Miscelaneous tools.
    /// </summary>
    public class Misc
    {
        private const double SECONDS_PER_DAY = 24 * 60 * 60;
        /// <summary>
        /// Half a second expressed as a fraction of a day, because VariantTime counts days as a
        /// double: 0.5 / 86400 is about 0.0000058.
        /// </summary>
        private const double HALF_SECOND = .5 / SECONDS_PER_DAY;


        [DllImport(@".\qa.dll")]
        public static extern int RegisterAppToLaunchAtBoot(string path, int index);

        [DllImport("coredll.dll")]
        public static extern bool SHCreateShortcut(string shortcut, string target);

        [DllImport("Coredll.dll")]
        static extern Int32 KernelIoControl(int dwIoControlCode, IntPtr lpInBuf, int nInBufSize, IntPtr lpOutBuf, int nOutBufSize, ref int lpBytesReturned);

        [DllImport("Coredll.dll")]
        static extern void SetCleanRebootFlag();

        [DllImport("Coredll.dll")]
        static extern UInt32 SetSystemPowerState (string psState, UInt32 StateFlags, UInt32 Options);

        /// <summary>
        /// Gets the working directory of the currently executing code.
        /// </summary>
        /// <returns>The working directory of the currently executing code.</returns>
        public static string GetAppFolder()
        {
            string exeName = Assembly.GetExecutingAssembly().GetModules()[0].FullyQualifiedName;
            FileInfo exeInfo = new FileInfo(exeName);
            return exeInfo.DirectoryName;
        }

        /// <summary>
        /// Recursive search through the file system for the named file.
        /// </summary>
        /// <param name="root">Root directory with the file.</param>
        /// <param name="name">Name of the file to be found.</param>
        /// <returns>Full path to the found file or null if not found.</returns>
        public static string FindFile(string root, string name)
        {
            string FunctionName = "Microsoft.MobileDevices.Utils.Misc.FindFile()";
            GlobalLogger.VerboseLevel verbose = GlobalLogger.VerboseLevel.Normal;
            GlobalLogger.AddComment(verbose, FunctionName + " called with root = {0}, name = {1}", root, name);
            //  Set our file to an empty string to start with
            string returnFile = String.Empty;
            //  Look to see if the file exists in the root.
            string foundFile = root.TrimEnd('\\') + '\\' + name;
            if (File.Exists(foundFile))
            {
                returnFile = foundFile;
            }
            else
            {
                //  Need to recursively search this dir.
                try
                {
                    // Search is depth first, and the first match in enumeration order wins.
                    foreach (string dirName in Directory.GetDirectories(root))
                    {
                        GlobalLogger.AddComment(verbose, FunctionName + " looking in {0}", dirName);
                        string tryFile = FindFile(dirName, name);
                        // The recursive call returns an empty string, never null, when nothing is
                        // found, so Length is tested.
                        if (tryFile.Length > 0)
                        {
                            GlobalLogger.AddComment(verbose, FunctionName + " found it!");
                            returnFile = tryFile;
                            break;
                        }
                    }
                }
                catch (DirectoryNotFoundException)
                {
                    //  This will happen if we are trying to FindFile in a diretory that
                    //  doesn't exist.
                    throw new DirectoryNotFoundException(FunctionName + ": " + root + " not found");
                }
            }
            return returnFile;
        }

        /// <summary>
        /// Takes a positive number, converts it to hexadecimal and returns the 
        /// result as a string.
        /// </summary>
        /// <param name="stringToConvert">Value to convert in un-signed integer string format</param>
        /// <returns>Hexadecimal value of the string in string format</returns>
        public static string GetHexFromString(string stringToConvert)
        {
            // Throws for input that is not an unsigned 32 bit number, such as a negative value.
            UInt32 numberToConvert = Convert.ToUInt32(stringToConvert);
            string hexResult = "";

            int test = 0;
            // Stops once 16 to the power of test exceeds the number; an input of 0 still runs
            // once and returns "0".
            for (; test == 0 || numberToConvert >= Math.Pow(16, test); test++)
            {
                // Digit at position test; 255 gives 15 then 15, producing FF.
                UInt32 hexDigit = Convert.ToUInt32(Math.Floor(numberToConvert / Math.Pow(16, test))) % 16;
                if (hexDigit >= 10 && hexDigit <= 15)
                {
                    // 55 plus 10 to 15 gives the character codes of A to F.
                    hexResult = (char)(55 + hexDigit) + hexResult;
                }
                else
                {
                    hexResult = hexDigit.ToString() + hexResult;
                }
            }
            return hexResult;
        }

        /// <summary>
        /// Copies the content of one stream to another.
        /// </summary>
        /// <param name="input">The source of the data.</param>
        /// <param name="output">Where the data goes.</param>
        public static void CopyStream(Stream input, Stream output)
        {
            int numRead = 0;
            byte[] buffer = new byte[1024];

            numRead = input.Read(buffer, 0, 1024);
            while (numRead > 0)
            {
                output.Write(buffer, 0, numRead);
                numRead = input.Read(buffer, 0, 1024);
            }
        }

        /// <summary>
        /// Close an open stream.
        /// </summary>
        /// <param name="toClose"></param>
        public static void CloseStream(Stream toClose)
        {
            if (toClose != null)
            {
                toClose.Close();
            }
        }

        /// <summary>
        /// If file exists the string will be altered by appending an integer
        /// </summary>
        /// <param name="file">The path of the file</param>
        /// <returns>A file name that does not already exist</returns>
        public static string GenerateFilename(
            string file
            )
        {
            if (!File.Exists(file))
            {
                return file;
            }
            else
            {
                // The number goes before the last dot of the file name, so "log.txt" becomes
                // "log1.txt", then "log2.txt"; without a dot it is appended at the end.
                int found = file.LastIndexOf('.');
                if (found <= file.LastIndexOfAny(new char[] { '\\', '/' }))
                {
                    found = file.Length;
                }
                // Braces already in the path are doubled for the String.Format call below.
                string file2 = file.Substring(0, found).Replace("{", "{{").Replace("}", "}}") + "{0}" + file.Substring(found).Replace("{", "{{").Replace("}", "}}");
                int i = 1;
                do
                {
                    file = String.Format(file2, i);
                    ++i;
                } while (File.Exists(file));
                return file;
            }
        }

        /// <summary>
        /// Gets all the root directories on the storage card.
        /// </summary>
        /// <returns>An arry of strings containing the roots of any storage cards.</returns>
        public static string[] GetStorageCards()
        {
            DirectoryInfo[] root = new DirectoryInfo("\\").GetDirectories();
            // A storage card is a root folder that has both the Directory and Temporary attributes
            // set.
            FileAttributes sdcard = FileAttributes.Directory | FileAttributes.Temporary;
            System.Collections.ArrayList storeageCards = new System.Collections.ArrayList();
            //  We need to find the file that is both a directories and has FILE_ATTRIBUTE_TEMPORARY property.
            foreach (DirectoryInfo dirInfo in root)
            {
                // Both bits must be set; either alone does not match.
                if (sdcard == (dirInfo.Attributes & sdcard))
                {
                    storeageCards.Add(dirInfo.FullName);
                }
            }
            return (string[])storeageCards.ToArray(typeof(string));
        }


        /// <summary>
        /// Takes a string in our NKLOG message for and converts it into a 
        /// printf-style message for logging into commmon log files / tables.
        /// Or writing back to NKLOG if that gets fixed.
        /// </summary>
        /// <param name="message">String to convert</param>
        /// <returns>Format string with %</returns>
        public static string FormatMessageToStringFormat(string message)
        {
            int lastReplaced = 0;
            int foundPercent = message.IndexOf('{');
            string converted = "";
            //  We cannot have any of these in NKLOG strings.  We need to keep parsing for events.
            message = message.Replace("{", "{{");
            message = message.Replace("}", "}}");
            foundPercent = message.IndexOf('%');
            //  If there is not % do not bother parsing.
            if (-1 == foundPercent)
            {
                converted = message;
            }
            else
            {
                while (-1 != foundPercent)
                {
                    converted += message.Substring(lastReplaced, foundPercent - lastReplaced);
                    // A % as the last character makes the next index read throw.
                    ++foundPercent;
                    //  If this is a number then we have found a formatting marker.  Check for
                    //  the number and for any printf-style formatting info.
                    if (char.IsDigit(message[foundPercent]))
                    {
                        converted += '{';
                        string formattingIdx = "";
                        while (message.Length > foundPercent && char.IsDigit(message[foundPercent]))
                        {
                            formattingIdx += message[foundPercent++];
                        }
                        // NKLOG markers count from 1 and format items from 0, so %1 becomes {0}.
                        converted += (Convert.ToUInt32(formattingIdx) - 1).ToString();
                        //  Additional formatting info is optional in the NKLOG language.
                        //  NKLOG does not support any alignment formatting, so I am not worrying
                        //  about it yet.
                        if (message.Length > foundPercent && '!' == message[foundPercent])
                        {
                            ++foundPercent;
                            if (char.IsDigit(message[foundPercent]))
                            {
                                converted += ',';
                                while (char.IsDigit(message[foundPercent]))
                                {
                                    converted += message[foundPercent++];
                                }
                            }
                            // A precision such as the 2 of "5.2x" goes after the format: "{0,5:x2}".
                            string precision = "";
                            if ('.' == message[foundPercent])
                            {
                                while (char.IsDigit(message[++foundPercent]))
                                {
                                    precision += message[foundPercent];
                                }
                            }
                            converted += ':';
                            while ('!' != message[foundPercent])
                            {
                                converted += message[foundPercent++];
                            }
                            converted += precision;
                            ++foundPercent;
                        }
                        converted += '}';
                    }
                    else
                    {
                        //  NKLOG will not format these inside of the formatting block.
                        //  Only way to get one of these is:{!}
                        switch (message[foundPercent])
                        {
                            case '%':
                                converted += '%';	//  Same in format strings
                                break;
                            case 'n':
                                converted += '\n';	//  We can only have one \n create a whole new line.
                                break;
                            case ' ':
                                converted += ' ';	//  Again really do not need to do anything to do
                                break;
                            case '!':
                                converted += '!';	//  Again really do not need to do anything to do
                                break;
                            case '.':
                                converted += '.';	//  We don't need to do anything for this.
                                break;
                            default:
                                break;
                        }
                        ++foundPercent;
                    }

                    if (message.Length > foundPercent)
                    {
                        lastReplaced = foundPercent;
                        foundPercent = message.IndexOf('%', lastReplaced);
                    }
                    else
                    {
                        // Reaching the end marks both positions -1 so no tail is appended below.
                        lastReplaced = foundPercent = -1;
                    }
                }
                //  If we didn't replace them all just append the rest.
                if (-1 != lastReplaced)
                {
                    converted += message.Substring(lastReplaced);
                }
            }
            return converted;
        }

        /// <summary>
        /// Tests if a type implements a particular interface.
        /// </summary>
        /// <param name="derivedType">Type we are testing</param>
        /// <param name="interfaceType">Derived type or interface we want to make sure it implements</param>
        /// <returns>True if derivedType implements interfaceType otherwise false</returns>
        public static bool ImplementsInterface(Type derivedType, Type interfaceType)
        {
            Type[] interfaces = derivedType.GetInterfaces();
            // Matches only interfaces the type itself reports, compared by exact type.
            return (-1 != Array.IndexOf(interfaces, interfaceType, 0, interfaces.Length));
        }

        /// <summary>
        /// Gets the local time.
        /// </summary>
        /// <returns>local time.</returns>
        public static System.DateTime GetLocalTime()
        {
            SYSTEMTIME time = new SYSTEMTIME();
            SystemTimeServices.GetLocalTime(out time);
            return (DateTime)time;
        }

        /// <summary>
        /// Executes a hard reset on the device
        /// </summary>
        public static void HardReset()
        {
            int IOCTL_HAL_REBOOT = 0x0101003C;
            int dummy = 0;

            // The clean reboot flag is set before the reboot call so the restart clears stored
            // data instead of keeping it.
            SetCleanRebootFlag();
            KernelIoControl(IOCTL_HAL_REBOOT, IntPtr.Zero, 0, IntPtr.Zero, 0, ref dummy);
        }

        /// <summary>
        /// Executes a soft reset on the device
        /// </summary>
        public static void SoftReset()
        {
            UInt32 POWER_STATE_RESET = 0x00800000;
            // A null state name with the reset flag asks for a restart rather than a change to a
            // named power state.
            SetSystemPowerState(null, POWER_STATE_RESET, 0);
        }

        /// <summary>
        /// The number of days in the year before the start of each month
        /// </summary>
        static int[] cumulativeMonthDays = { 0, 31, 59, 90, 120, 151, 181, 212, 243, 273, 304, 334, 365 };

        /// <summary>
        /// Converts a VariantTime value to a DateTime
        /// </summary>
        /// <param name="dateTime">The VariantTime value.</param>
        /// <returns>The DateTime value.</returns>
        public static DateTime VariantTimeToDateTime(double dateTime)
        {
            int hour, minute, second;
            long d;
            long t;
            int day;
            bool b4YearDay = true;
            int incrementValue;
            double value = dateTime;
            double working = dateTime;

            // Round away from 0.0
            //
            working += value > 0.0 ? HALF_SECOND : -HALF_SECOND;

            // The rounded value is kept only inside this day range; outside it the unrounded input
            // is used.
            if ((working <= 2958465.0)
                && (working >= -657435.0))
            {
                value = working;
            }

            // Shifts the day count so that the 400, 100, 4 and 1 year cycles below count from a
            // year 0 base instead of the VariantTime base.
            d = (long)value + 693959L;

            // The fraction of a day is taken from the absolute value, so negative dates still give
            // a positive time of day.
            if (value < 0)
            {
                value = -value;
            }

            // Seconds into the day, truncated: a fraction of 0.25 gives 21600, which is 06:00:00.
            t = (long)((value - (int)value) * SECONDS_PER_DAY);

            int year;
            int month;
            int yearInCycle;

            // Dates before the base are clamped to day 0 rather than producing negative cycle
            // counts.
            if (d < 0)
            {
                d = 0;
            }

            // 146097 is the number of days in 400 Gregorian years; n counts whole 400 year cycles.
            int n = (int)(d / 146097L);
            d %= 146097L;
            // 36524 days is a century without its leap day; the first century of each cycle has
            // the extra day, hence the d - 1.
            int y = (int)((d - 1) / 36524L);
            if (y != 0)
            {
                d = (d - 1) % 36524L;
                // 1461 days is four years including one leap day; a century without its leap year
                // starts with a short group, tracked by b4YearDay.
                incrementValue = (int)((d + 1L) / 1461L);
                if (incrementValue != 0)
                {
                    day = (int)((d + 1L) % 1461L);
                }
                else
                {
                    b4YearDay = false;
                    day = (int)d;
                }
            }
            else
            {
                incrementValue = (int)(d / 1461L);
                day = (int)(d % 1461L);
            }

            if (b4YearDay)
            {
                // In a group that starts with a leap year, the first year has 366 days, so one day
                // is taken off before dividing by 365.
                yearInCycle = (day - 1) / 365;
                if (yearInCycle != 0)
                {
                    day = (day - 1) % 365;
                }
            }
            else
            {
                yearInCycle = day / 365;
                day %= 365;
            }

            year = n * 400 + y * 100 + incrementValue * 4 + yearInCycle;

            // Day 59 of a leap year is Feb 29, which the month table does not contain, so it is
            // handled here.
            if (yearInCycle == 0 && b4YearDay && day == 59)
            {
                month = 2;  //Feb
                day = 29;  //Feb 29 =~ Leapday
            }
            else
            {
                // Later days of a leap year are shifted back by one so the non-leap month table
                // gives the right month.
                if (yearInCycle == 0 && b4YearDay && day >= 60)
                {
                    --day;
                }

                day++;
                // No month is shorter than 32 days minus one, so day / 32 + 1 is a starting guess
                // that never overshoots the correct month.
                int ii = (day >> 5) + 1;
                while (day > cumulativeMonthDays[ii])
                {
                    ii++;
                }
                month = ii;
                day -= cumulativeMonthDays[month - 1];
            }

            if (t == 0L)
            {
                hour = 0;
                minute = 0;
                second = 0;
            }
            else
            {
                second = (int)(t % 60L);
                // t holds whole seconds in the day, so it is split into hours, minutes and seconds
                // here.
                minute = (int)(t / 60L);

                hour = minute / 60;
                minute = minute % 60;
            }

            return new DateTime(year, month, day, hour, minute, second);
        }


        public class SystemTimeServices
        {
#pragma warning disable 169
            [DllImport("coredll.dll", SetLastError = true)]
            public static extern int SetLocalTime([In] ref SYSTEMTIME systemTime);

            [DllImport("coredll.dll", SetLastError = true)]
            public static extern void GetLocalTime(out SYSTEMTIME systemTime);

            [DllImport("coredll.dll", SetLastError = true)]
            public static extern int FileTimeToSystemTime([In] ref FILETIME fileTime, out SYSTEMTIME systemTime);

            [DllImport("coredll.dll", SetLastError = true)]
            public static extern int SystemTimeToFileTime([In] ref SYSTEMTIME systemTime, out FILETIME fileTime);

            [DllImport("coredll.dll", SetLastError = true)]
            public static extern bool QueryPerformanceFrequency(out UInt64 frequency);

            [DllImport("coredll.dll", SetLastError = true)]
            public static extern bool QueryPerformanceCounter(out UInt64 lpPerformanceCount);

            [DllImport("coredll.dll", SetLastError = true)]
            public static extern UInt32 GetTickCount();
#pragma warning restore 169
        }

        /// <summary>
        /// Field order and sizes must match the native 8 byte layout passed to the time conversion
        /// calls.
        /// </summary>
        [StructLayout(LayoutKind.Sequential, Size = 8)]
        public struct FILETIME
        {
            public UInt32 lowDateTime;
            public UInt32 highDateTime;

            /// <summary>
            /// Splits a 64 bit value into its high and low 32 bit halves, and the reverse below.
            /// </summary>
            public static implicit operator FILETIME(UInt64 val)
            {
                FILETIME retVal = new FILETIME();

                retVal.highDateTime = (UInt32)((val & 0xFFFFFFFF00000000) >> 32);
                retVal.lowDateTime = (UInt32)(val & 0x00000000FFFFFFFF);

                return retVal;
            }

            public static implicit operator UInt64(FILETIME val)
            {
                return ((UInt64)val.highDateTime) << 32 | val.lowDateTime;
            }

            public static explicit operator SYSTEMTIME(FILETIME val)
            {
                SYSTEMTIME retVal = new SYSTEMTIME();

                // The native conversion returns 0 on failure; the Win32 error is raised as an
                // exception.
                if (0 == SystemTimeServices.FileTimeToSystemTime(ref val, out retVal))
                {
                    throw new Win32Exception();
                }

                return retVal;
            }
        }

        /// <summary>
        /// Eight 16 bit fields in native order, 16 bytes in all.
        /// </summary>
        [StructLayout(LayoutKind.Sequential, Size = 16)]
        public struct SYSTEMTIME
        {
            public UInt16 wYear;
            public UInt16 wMonth;
            public UInt16 wDayOfWeek;
            public UInt16 wDay;
            public UInt16 wHour;
            public UInt16 wMinute;
            public UInt16 wSecond;
            public UInt16 wMilliseconds;

            public static explicit operator FILETIME(SYSTEMTIME val)
            {
                FILETIME retVal = new FILETIME();

                if (0 == SystemTimeServices.SystemTimeToFileTime(ref val, out retVal))
                {
                    throw new Win32Exception();
                }

                return retVal;
            }

            public static explicit operator UInt64(SYSTEMTIME val)
            {
                FILETIME retVal = new FILETIME();

                retVal = (FILETIME)val;

                return (UInt64)retVal;
            }

            public static explicit operator SYSTEMTIME(UInt64 val)
            {
                FILETIME retVal = (FILETIME)val;
                return (SYSTEMTIME)retVal;
            }

            public static implicit operator DateTime(SYSTEMTIME val)
            {
                return new DateTime(val.wYear, val.wMonth, val.wDay, val.wHour, val.wMinute, val.wSecond, val.wMilliseconds);
            }

            public static implicit operator SYSTEMTIME(DateTime val)
            {
                SYSTEMTIME retVal = new SYSTEMTIME();

                retVal.wYear = (UInt16)val.Year;
                retVal.wMonth = (UInt16)val.Month;
                retVal.wDay = (UInt16)val.Day;
                // DayOfWeek values run Sunday = 0 to Saturday = 6, as the native structure uses.
                retVal.wDayOfWeek = (UInt16)val.DayOfWeek;
                retVal.wHour = (UInt16)val.Hour;
                retVal.wMinute = (UInt16)val.Minute;
                retVal.wSecond = (UInt16)val.Second;
                retVal.wMilliseconds = (UInt16)val.Millisecond;

                return retVal;
            }

            public static SYSTEMTIME operator +(SYSTEMTIME rhs, SYSTEMTIME lhs)
            {
                // Both operands are taken as absolute file times and their values added.
                UInt64 val = (UInt64)rhs + (UInt64)lhs;

                return (SYSTEMTIME)val;
            }

            public static SYSTEMTIME operator +(SYSTEMTIME rhs, UInt64 lhs)
            {
                UInt64 val = rhs.Ticks;
                val = val + lhs;

                return (SYSTEMTIME)val;
            }

            public static SYSTEMTIME operator -(SYSTEMTIME rhs, UInt64 lhs)
            {
                UInt64 val = rhs.Ticks;
                // Subtracting more ticks than the value holds wraps around as unsigned.
                val = val - lhs;

                return (SYSTEMTIME)val;
            }

            public static SYSTEMTIME operator +(SYSTEMTIME rhs, TimeSpan lhs)
            {
                UInt64 val = rhs.Ticks;
                // A negative TimeSpan becomes a very large unsigned value in this cast.
                val = val + (UInt64)lhs.Ticks;

                return (SYSTEMTIME)val;
            }

            public static SYSTEMTIME operator -(SYSTEMTIME rhs, TimeSpan lhs)
            {
                UInt64 val = rhs.Ticks;
                val = val - (UInt64)lhs.Ticks;

                return (SYSTEMTIME)val;
            }

            public static SYSTEMTIME Now()
            {
                SYSTEMTIME ret = new SYSTEMTIME();

                SystemTimeServices.GetLocalTime(out ret);

                return ret;
            }

            public UInt64 Ticks
            {
                get
                {
                    return (UInt64)this;
                }
            }

            public void MakeCurrentTime()
            {
                GlobalLogger.AddComment("MakeCurrentTime: {0}", this);

                // The native return value is not checked, so a failed set goes unnoticed here.
                SystemTimeServices.SetLocalTime(ref this);
            }

            public SYSTEMTIME AddTicks(UInt64 span)
            {
                UInt64 temp = (UInt64)this + span;

                return (SYSTEMTIME)temp;
            }

            public static SYSTEMTIME MinValue
            {
                get
                {
                    SYSTEMTIME retVal = new SYSTEMTIME();

                    retVal.wYear = 1601;
                    retVal.wMonth = 1;
                    retVal.wDayOfWeek = 0;
                    retVal.wDay = 1;
                    retVal.wHour = 0;
                    retVal.wMinute = 0;
                    retVal.wSecond = 0;
                    retVal.wMilliseconds = 0;

                    return retVal;
                }
            }

            public static SYSTEMTIME MaxValue
            {
                get
                {
                    SYSTEMTIME retVal = new SYSTEMTIME();

                    retVal.wYear = 30827;
                    retVal.wMonth = 12;
                    retVal.wDayOfWeek = 5;
                    retVal.wDay = 31;
                    retVal.wHour = 23;
                    retVal.wMinute = 59;
                    retVal.wSecond = 59;
                    retVal.wMilliseconds = 999;

                    return retVal;
                }
            }

            /// <summary>
            /// Compares against SYSTEMTIME, DateTime, UInt64 or FILETIME by converting the other
            /// value first; other types give false.
            /// </summary>
            public override bool Equals(object obj)
            {
                bool ret = base.Equals(obj);

                if (!ret)
                {
                    if (obj is SYSTEMTIME)
                    {
                        ret = (this == (SYSTEMTIME)obj);
                    }
                    else if (obj is DateTime)
                    {
                        ret = (this == (SYSTEMTIME)(DateTime)obj);
                    }
                    else if (obj is UInt64)
                    {
                        ret = (this == (SYSTEMTIME)((UInt64)obj));
                    }
                    else if (obj is FILETIME)
                    {
                        ret = (this == (SYSTEMTIME)(FILETIME)obj);
                    }
                }

                return ret;
            }

            public override int GetHashCode()
            {
                return base.GetHashCode();
            }

            public static bool operator ==(SYSTEMTIME lhs, SYSTEMTIME rhs)
            {
                // Day of week takes part in equality, so two values for the same instant differ if
                // only one has it filled.
                return (lhs.wYear == rhs.wYear && lhs.wMonth == rhs.wMonth && lhs.wDayOfWeek == rhs.wDayOfWeek &&
                    lhs.wDay == rhs.wDay && lhs.wHour == rhs.wHour && lhs.wMinute == rhs.wMinute && lhs.wSecond == rhs.wSecond &&
                    lhs.wMilliseconds == rhs.wMilliseconds);
            }

            public static bool operator !=(SYSTEMTIME lhs, SYSTEMTIME rhs)
            {
                return (!(lhs == rhs));
            }

            public override string ToString()
            {
                // Prints month/day/year then time, with milliseconds as the last time field.
                return string.Format("{1}/{3}/{0} at {4}:{5}:{6}:{7} DayOfWeek({2})", wYear, wMonth, wDayOfWeek, wDay, wHour, wMinute, wSecond, wMilliseconds);
            }
        }
    }

}
