using System;
using System.IO;
using System.Text;
using System.Runtime.InteropServices;

namespace Microsoft.MobileDevices.Utils
{
    /// <summary>
    /// Various CE Utilities
    /// </summary>
    public class CeUtils
    {
        private CeUtils()
        {
        }

        [DllImport("qa.dll", CharSet = CharSet.Unicode)]
        private static extern uint GetFileDisplayName(string path, StringBuilder displayName, int displayNameLength);

        /// <summary>
        /// Searches from all directories store in root for name
        /// </summary>
        /// <param name="root">The root directory</param>
        /// <param name="name">The display name for the file.  The name should be gotten
        /// from GetFileDisplayName</param>
        /// <returns>The full path for the file whose display name is equal to name.  If 
        /// there is no match, String.Empty is returned</returns>
        public static string FindFileByDisplayName(string root, string name)
        {
            // Empty means no match so far; the search stops once it is non-empty.
            string ret = String.Empty;
            DirectoryInfo rootDir = new DirectoryInfo(root);

            // Loop through each file in the current root directory to try and 
            // find a file with the same name
            foreach (FileInfo f in rootDir.GetFiles())
            {
                // Files in this directory are checked before any subdirectory, so a match here
                // wins over a deeper one.
                if (GetFileDisplayName( f.FullName) == name)
                {
                    ret = f.FullName;
                    break;
                }
            }

            // If no matching file name was found, recurse through each directory
            // in the current root directory
            foreach (DirectoryInfo d in rootDir.GetDirectories())
            {
                // Subdirectories are searched depth-first in the order GetDirectories returns
                // them, and the first match ends the search.
                if (ret.Length > 0)
                    break;
                else
                    ret = FindFileByDisplayName(d.FullName, name);
            }

            return ret;
        }

        public static string GetFileDisplayName(string path)
        {
            string ret = String.Empty;
            // The 260-character capacity matches the length passed to the native call.
            StringBuilder sb = new StringBuilder(260);

            // On error, this returns 0
            if (0 != GetFileDisplayName(path, sb, 260))
            {
                // The extension is dropped, so callers of FindFileByDisplayName must compare names
                // without extensions.
                ret = Path.GetFileNameWithoutExtension(sb.ToString());
            }

            // Returns an empty string when the native call fails, so a file with no display name
            // never matches a non-empty name.
            return ret;
        }
    }
}
