/*
 * Exposes a native call that parses a performance log for a scenario, passing its strings as
 * Unicode.
 */
using System.Runtime.InteropServices;

namespace Microsoft.MobileDevices.Utils
{
    public class Perf
    {
        [DllImport("pparsedb.dll", CharSet = CharSet.Unicode)]
        public static extern bool ParsePerfLog(string pszScenario, string pszFileName, bool fLogToCSVFiles, bool fLogToDatabase, bool fDisplayResults);
    }
}
