using System;
using System.IO;
using System.Net.Sockets;
using System.Text.RegularExpressions;
using Microsoft.WindowsCE.Win32API;
namespace Microsoft.MobileDevices.Utils
{
    using Win32 = Microsoft.WindowsCE.Win32API.Win32;
    public class Network
    {
        /// <summary>
        /// Mount CIFS share at 
        /// 
        /// \localNetworkDirName\mountPointXX(Number)
        /// </summary>
        /// <param name="fullUncPath">Full UNC path (Servername\SharedDir...)</param>
        /// <param name="localNetworkDirName">For display in Windows Explorer</param>
        /// <param name="userName">userName for mounting</param>
        /// <param name="password">password for mounting</param>
        /// <returns>real path (\networkShare\mountPointXXXX\deltaString)</returns>
        public static string MountNetworkShare(string fullUncPath, string localNetworkDirName,
            string userName, string password)
        {
            string mountPointPath;
            // The mount point name is picked before connecting; another caller could take the same
            // name in between.
            string localNetworkMountPoint = GetNetworkSubDirName(localNetworkDirName);

            string baseUncPath;
            string uncDelta;

            SplitStringForMounting(fullUncPath, out baseUncPath, out uncDelta);

            // A failed connection throws, so no path is returned for a share that is not mounted.
            if (Win32.WNetAddConnection3(NetResourceType.RESOURCETYPE_DISK, localNetworkMountPoint,
                baseUncPath, userName, password) != 0)
            {
                throw new Win32APIException(String.Format("WNetAddConnection3 on {0} failed", baseUncPath));
            }

            mountPointPath = "\\" + localNetworkDirName + "\\" + localNetworkMountPoint;

            if (uncDelta != null)
            {
                // Sub-path inside the share, added after the mount point, for example
                // \\srv\share\a\b gives \Dir\mountPoint0\a\b.
                mountPointPath = mountPointPath + "\\" + uncDelta;
            }

            return mountPointPath;
        }

        private static void SplitStringForMounting(string fullUncPath, out string baseUncPath, out string uncDelta)
        {
            string serverShare = "^\\\\\\\\[^\\\\]+\\\\[^\\\\]+$";

            string sharedDir = "(\\\\\\\\.*?\\\\.*?)\\\\.*";
            string deltaString = "\\\\\\\\.*?\\\\.*?\\\\(.*)";

            if (Regex.IsMatch(fullUncPath, serverShare))
            {
                baseUncPath = fullUncPath;
                uncDelta = null;
            }
            else
            {
                baseUncPath = Regex.Replace(
                    fullUncPath, sharedDir, "$1");
                // The delta keeps everything after the share, including any later backslashes.
                uncDelta = Regex.Replace(fullUncPath, deltaString, "$1");
            }

        }

        /// <summary>
        /// Get mounting point for certain network share
        /// </summary>
        private static string GetNetworkSubDirName(string localNetworkDirName)
        {
            // Counts up from mountPoint0 and uses the first name with no existing directory.
            int i = 0;
            string localNetworkMountPoint;
            string testPath;

            // Get a Unqiue value for mounting point
            do
            {
                localNetworkMountPoint = "mountPoint" + i.ToString();
                testPath = "\\" + localNetworkDirName + "\\" + localNetworkMountPoint;
                i++;
            }
            while (Directory.Exists(testPath));
            return localNetworkMountPoint;
        }
    }
}
