using System;
using System.Text.RegularExpressions;
using System.IO;
using Microsoft.WindowsCE.Win32API;

namespace Microsoft.MobileDevices.Utils
{
    using Win32 = Microsoft.WindowsCE.Win32API.Win32;
    public class Network
    {
        public static string MountNetworkShare(string fullUncPath, string localNetworkDirName, string userName, string password)
        {
            string mountedPath;

            // Picks the first mountPointN name with no existing folder under the local directory,
            // starting at N=0, and uses it as the connection's local name.
            string localNetworkSubDirName = GetNetworkSubDirName(localNetworkDirName);

            string baseUncPath, uncDelta;
            Network.SplitStringForMounting(fullUncPath, out baseUncPath, out uncDelta);
            if (0 != Win32.WNetAddConnection3(NetResourceType.Disk, localNetworkSubDirName, baseUncPath, userName, password))
            {
                throw new Win32APIException(String.Format("WNetAddConnection3 on {0} failed", baseUncPath));
            }

            // The returned path is where the connection appears:
            // \localNetworkDirName\mountPointN. When a deeper path was given, the remainder is
            // appended.
            mountedPath = "\\" + localNetworkDirName + "\\" + localNetworkSubDirName;

            if (null != uncDelta)
            {
                mountedPath += "\\" + uncDelta;
            }

            return mountedPath;
        }

        /// <summary>
        /// Handles OEMs where network shares are not supported (ex \\machine\share\path\file.txt)
        /// Will split the string into a base unc path and path/file.txt  Returned objects are
        /// the \\machine\share and the path/file.txt seperately.  path/file.txt is null if 
        /// not needed.
        /// </summary>
        /// <param name="fullUncPath">The full unc path to split (ex. \\machine\share\path\file.txt)</param>
        /// <param name="baseUncPath">after returning \\machine\share</param>
        /// <param name="uncDelta">after returning path/file.txt</param>
        private static void SplitStringForMounting(string fullUncPath, out string baseUncPath, out string uncDelta)
        {
            // system2 will report System2\Documents\test.txt where the test file is at 
            // \\System2\\Documents\\test.txt which you can't mount to.
            // So we need to mount \\System2\\Documents and setting fullUNCPath equal to the delta
            // of the path from the mount point (test.txt)
            if (false == Regex.IsMatch(fullUncPath, @"^\\\\[^\\]+\\[^\\]+$" ))
            {
                baseUncPath = Regex.Replace(fullUncPath, @"(\\\\.*?\\.*?)\\.*", "$1");
                uncDelta = Regex.Replace(fullUncPath,    @"\\\\.*?\\.*?\\(.*)", "$1");
            }
            else // already split, don't touch
            {
                baseUncPath = fullUncPath;
                uncDelta = null;
            }
        }

        private static string GetNetworkSubDirName(string localNetworkDirName)
        {
            int index = 0;
            string nameFormat, path;
            do
            {
                nameFormat = "mountPoint" + index.ToString();
                path = "\\" + localNetworkDirName + "\\" + nameFormat; // check for existence of a folder with this name
                index++; // only used for naming the folder
            } while(Directory.Exists(path));

            return nameFormat;
        }
    }
}
