// Stand-in for the outside logging library (Microsoft.WindowsCE.Logging) that the project's code
// calls. Only the members the project uses: each comment becomes one line on standard output.
using System;
using System.IO;

namespace Microsoft.WindowsCE.Logging
{
    public class GlobalLogger
    {
        public enum VerboseLevel
        {
            Normal,
            Debug,
            VERBOSE,
            LEVEL3,
            LEVEL4
        }

        public GlobalLogger()
        {
        }

        public static void AddComment(string format, params object[] args)
        {
            Console.Out.WriteLine((args == null || args.Length == 0) ? format : String.Format(format, args));
        }

        public static void AddComment(VerboseLevel level, string format, params object[] args)
        {
            AddComment(format, args);
        }
    }

    public static class LogUtils
    {
        /// <summary>
        /// The release folder of the running test: the current directory, with a trailing separator
        /// so that a file name can be appended directly.
        /// </summary>
        public static string VirtualRelease
        {
            get { return Directory.GetCurrentDirectory() + Path.DirectorySeparatorChar; }
        }
    }
}
