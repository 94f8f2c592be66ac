/*
 * File helpers
 **/
using System;
using System.Text;
using System.IO;
using System.Runtime.InteropServices;
using Microsoft.WindowsCE.Logging;

namespace Microsoft.MobileDevices.Utils
{
    public class Files
    {
        #region Read/Write Text files

        [DllImport(@"DMCoreQA.dll", SetLastError=true)]
        private static extern bool CreateReleaseDirectory(String lpPathName);
        
        /// <summary>
        /// Reads and returns a text file under "%release directory%\<see paramref="filePath"/>".
        /// </summary>
        /// <param name="filePath"></param>
        /// <returns>contents of the file if successful; otherwise null</returns>
        public static string ReadTextFile(string filePath) {
            StreamReader reader = null;
            string path = null;
            string result = null;
            try {
                path = Path.Combine(LogUtils.VirtualRelease, filePath);
                reader = new StreamReader(path);
                result = reader.ReadToEnd();
            } catch (System.IO.IOException ex) {
                GlobalLogger.AddComment("Exception opening file '{0}' for reading: {1}", path, ex);
            } finally {
                if (reader != null) {
                    reader.Close();
                }
            }
            return result;
        }

        /// <summary>
        /// Writes a file in ASCII encoding to release directory.
        /// </summary>
        /// <param name="filePath"></param>
        /// <param name="fileContents"></param>
        /// <returns></returns>
        public static bool WriteTextFile(string filePath, string fileContents) {
            return WriteTextFile(filePath, Encoding.ASCII, fileContents);
        }

        /// <summary>
        /// Writes a file to the release directory.
        /// </summary>
        /// <param name="filePath"></param>
        /// <param name="encoding">valid encoding, e.g. "Encoding.ASCII".</param>
        /// <param name="fileContents"></param>
        /// <returns></returns>
        public static bool WriteTextFile(string filePath, Encoding encoding, string fileContents) {
            string path = null;
            string directory = null;
            Stream stream = null;
            StreamWriter writer = null;
            // Set to false when the write fails.
            bool result = true;
            try {
                path = Path.Combine(LogUtils.VirtualRelease, filePath);
                directory = Path.GetDirectoryName(path);
                if (!Directory.Exists(directory)) {
                    // A failed directory creation is only logged; the FileStream below then throws
                    // and that error is logged as well.
                    if (!CreateReleaseDirectory(directory))
                    {
                        GlobalLogger.AddComment("Exception creating directory '{0}'", directory);
                    }
                }
                // FileMode.Create truncates an existing file, so the old contents are replaced,
                // not appended.
                stream = new FileStream(path, FileMode.Create);
                writer = new StreamWriter(stream, encoding);
                writer.Write(fileContents);
            } catch (System.IO.IOException ex) {
                GlobalLogger.AddComment("Exception writing to file '{0}': {1}", path, ex);
                result = false;
            } finally {    
                if (writer != null) {
                    // Closing the writer before the stream flushes buffered text first; if the
                    // writer was never created the stream is left open.
                    writer.Close(); 
                    stream.Close();
                }
            }
            
            return result;
        }
        #endregion


        /// <summary>
        /// Line is zero-based: 0 returns the first line. If the file has fewer lines, null is
        /// returned; e.g. Line 5 on a 3-line file leaves Line at 2 after the loop, so the result is
        /// null.
        /// </summary>
        public static string GetLineFromFile(string filename, int Line)
        {
            // The stream is not closed if reading throws.
            FileStream tempFile = new FileStream(filename, FileMode.Open, FileAccess.Read);
            StreamReader tempStreamReader = new StreamReader(tempFile); 
            string line = null;
            while(tempStreamReader.Peek()>-1 && (Line--)>=0)
            {
                line = tempStreamReader.ReadLine();
            }

            if(Line>=0) {
                line = null;
            }

            tempStreamReader.Close();
            return line;
        }

        /// <summary>
        /// Returns the first line holding text with a case-sensitive ordinal match, or null when
        /// none does.
        /// </summary>
        public static string GetLineFromFileContaining(string filename, string text)
        {          
            FileStream tempFile = new FileStream(filename, FileMode.Open, FileAccess.Read);
            StreamReader tempStreamReader = new StreamReader(tempFile); 
            string line = null;
            string foundLine = null;

            while(tempStreamReader.Peek()>-1)
            {
                line = tempStreamReader.ReadLine();
                if(line.IndexOf(text) > -1)
                {
                    foundLine = line;
                    break;
                }
            }

            tempStreamReader.Close();
            return foundLine;
        }

       /// <summary>
        /// Recursively copies a directory and all of its children to a destination directory.
        /// </summary>
        /// <param name="source">The source directory for copy.</param>
        /// <param name="destination">The destination directory for copy.</param>
        /// <remarks>If the destination directory does not exist, it will be created. The source argument must be a directory, not a single file.</remarks>
        public static void CFCopyDirectory(string source, string destination)
        {          
            // Throws on an empty destination string. The trailing separator lets child names be
            // appended directly.
            if (destination[destination.Length - 1] != Path.DirectorySeparatorChar) destination += Path.DirectorySeparatorChar;
            if (!Directory.Exists(destination)) Directory.CreateDirectory(destination);
            string[] files = Directory.GetFileSystemEntries(source);
            foreach (string element in files)
            {
                // Sub directories
                if (Directory.Exists(element))
                    CFCopyDirectory(element, destination + Path.GetFileName(element));
                // Files in directory
                else
                    File.Copy(element, destination + Path.GetFileName(element), true);
            }
        }

    }
}
