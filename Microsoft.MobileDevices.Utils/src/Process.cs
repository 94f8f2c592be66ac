/*
 * Starts processes through native qa.dll exports and reports the running module's path through
 * coredll. Each public wrapper first calls SplitCommandLine to split one command-line string into
 * image name and arguments, passes the two parts to the matching native export, and throws
 * Win32APIException when that export returns false. INFINITE (-1) is the default timeout when a
 * caller gives none.
 */
using System;
using System.Text;
using System.Runtime.InteropServices;
using Microsoft.WindowsCE.Win32API;

namespace Microsoft.MobileDevices.Utils
{
    public class Process
    {
        [DllImport(@".\qa.dll", EntryPoint = "CreateProcessDebugger")]
        public static extern CPDResult CreateProcessDebug(string lpszImageName, string lpszCmdLine, int timeOut, int idleTime);

        [DllImport(@".\qa.dll", EntryPoint = "CreateProcessEx")]
        private static extern bool CreateProcessEx(string lpszImageName, string lpszCmdLine, bool fWaitForExit, int dwTimeOut);

        [DllImport(@".\qa.dll", EntryPoint="CreateProcessExitCode", SetLastError = true)]
        private static extern bool CreateProcessExitCode(string lpszImageName, string lpszCmdLine, bool fWaitForExit, int dwTimeOut, out int dwExitCode);

        [DllImport("coredll.dll", EntryPoint = "GetModuleFileName")]
        private static extern int GetModuleFileName(int hModule, StringBuilder buffer, int length);

        /// <summary>
        /// -1 is passed unchanged to the native calls as the timeout and idle time by the overloads
        /// that take no wait values.
        /// </summary>
        public static int INFINITE
        {
            get { return -1; }
        }

        public enum CPDResult
        {
            OK,
            FAIL,
            TIMEOUT,
            HUNG
        }

        /// <summary>
        /// args[0] is the image and args[1] the arguments; for example "app.exe /x" becomes
        /// "app.exe" and "/x".
        /// </summary>
        public static CPDResult CreateProcessDebug(string cmdLine, int timeOut, int idleTime)
        {
            string[] args = SplitCommandLine(cmdLine);
            return CreateProcessDebug(args[0], args[1], timeOut, idleTime);
        }

        public static CPDResult CreateProcessDebug(string cmdLine)
        {
            return CreateProcessDebug(cmdLine, INFINITE, INFINITE);
        }

        /// <summary>
        /// Passes fWaitForExit false with a timeout of 0, so the call returns once the process is
        /// launched and does not wait for it to exit.
        /// </summary>
        public static void CreateProcess(string cmdline)
        {
            string[] args = SplitCommandLine(cmdline);
            if(!CreateProcessEx(args[0], args[1], false, 0))
                throw new Win32APIException(String.Format("CreateProcess on {0} failed", cmdline));
        }

        public static void CreateProcessWait(string cmdline)
        {
            CreateProcessWait(cmdline, INFINITE);
        }

        public static void CreateProcessWait(string cmdline, int waittime)
        {
            string[] args = SplitCommandLine(cmdline);
            if(!CreateProcessEx(args[0], args[1], true, waittime))
                throw new Win32APIException(String.Format("CreateProcessWait on {0} failed", cmdline));
        }

        public static int CreateProcessExitCode(string cmdline, int waittime)
        {
            string[] args = SplitCommandLine(cmdline);
            int exitCode;
            // exitCode is only returned when the native call reports success; on false the method
            // throws and exitCode is discarded.
            if(!CreateProcessExitCode(args[0], args[1], true, waittime, out exitCode))
                throw new Win32APIException(String.Format("CreateProcessExitCode on {0} failed", cmdline));
            return exitCode;
        }

        public static int CreateProcessExitCode(string cmdline)
        {
            return CreateProcessExitCode(cmdline, INFINITE);
        }
        
        /// <summary>
        /// Needs a non-empty cmdline, because its first character is read directly. Always returns
        /// a two-element array of image name and arguments, and arguments is "" when there are
        /// none.
        /// </summary>
        private static string [] SplitCommandLine(string cmdline)
        {
            string imageName = cmdline;
            string arguments = "";
            int firstQuoteIndex, firstSpaceIndex;

            // Quoted image: "\"my app.exe\" -a" loses its leading quote, the next quote sits at
            // index 10, so the image is "my app.exe" and the arguments are " -a", trimmed later to
            // "-a".
            if ('"' == cmdline[0])
            {
                cmdline = cmdline.Remove(0, 1);
                firstQuoteIndex = cmdline.IndexOf('"');
                if (-1 != firstQuoteIndex)
                {
                    imageName = cmdline.Substring(0, firstQuoteIndex);
                    arguments = cmdline.Substring(firstQuoteIndex + 1);
                }
                else
                {
                    throw new System.ArgumentException("missmatched quotes in string");
                }
            }
            else
            {
                // Unquoted image: the split is at the first space; with no space the whole string
                // is the image and the arguments stay "".
                firstSpaceIndex = cmdline.IndexOf(' ');
                if (-1 != firstSpaceIndex)
                {
                    imageName = cmdline.Substring(0, firstSpaceIndex);
                    arguments = cmdline.Substring(firstSpaceIndex + 1);
                }
            }

            // Remove any leading whitespace
            arguments = arguments.TrimStart(null);
                
            return new string[2] {imageName, arguments};
        }

        public static string GetProcessName()
        {
            int length = 1024;
            StringBuilder Buffer = new StringBuilder(length);

            // A module handle of 0 asks for the path of the current process's own executable, up
            // to 1024 characters.
            int result = GetModuleFileName(0, Buffer, length);

            // GetModuleFileName returns 0 on failure and the number of characters copied
            // otherwise.
            if (result == 0)
                throw new System.ArgumentException("GetModuleFileName returned 0");

            return Buffer.ToString();
        }
    }
}
