using System;
using System.ComponentModel;
using System.Diagnostics;
using System.IO;
using System.Runtime.InteropServices;

namespace Microsoft.MobileDevices.Utils
{

    /// <summary>
    /// A class to process wap:provisioningdoc files
    /// </summary>
    public class WapProvisioning
    {

        /// <summary>
        /// Flags to be passed to ProcessConfigDocument dealing with metadata
        /// </summary>
        public enum ConfigFlags
        {
             /// <summary>
              /// Processes the configuration.
              /// </summary>
              Process = 1,
            /// <summary>
            /// Gets the metadata.
            /// </summary>
            Metadata = 2
        }

        /// <summary>
        /// Processes a wap config string
        /// </summary>
        /// <param name="wapDocument">The wap configuration XML</param>
        /// <param name="configFlags">Action flags</param>
        /// <returns>The result of the config document.</returns>
        public static string ProcessConfigXML(string wapDocument, ConfigFlags configFlags)
        {
            IntPtr documentPointer = new IntPtr(0);
            string docResult;
            // The native call returns the result text through documentPointer.
            uint error = ProcessConfigDocumentCore(wapDocument, (uint)configFlags, ref documentPointer);

            // The result is copied into a managed string before the native buffer is freed.
            docResult = Marshal.PtrToStringUni(documentPointer);
            // The buffer is freed even when an error code is returned, before the exception below.
            DMLocalFree(ref documentPointer);

            if (error != 0)
            {
                throw new Win32Exception((int)error);
            }
            else
            {
                return (docResult);
            }
        }

        /// <summary>
        /// Processes a wap config file
        /// </summary>
        /// <param name="fileName">OMA config document file</param>
        /// <param name="configFlags">What to do with the document</param>
        public static string ProcessConfigFile(string fileName, ConfigFlags configFlags)
        {
            // The reader is closed before the document is processed.
            StreamReader fileStream = new StreamReader(fileName);
            string fileText = fileStream.ReadToEnd();
            fileStream.Close();
            return WapProvisioning.ProcessConfigXML(fileText, configFlags);
        }

        [DllImport("cfgmgr1qa.dll")]
        private static extern uint DMLocalFree(ref IntPtr systemString);

        [DllImport("cfgmgr1qa.dll")]
        private static extern uint ProcessConfigDocumentCore(string wapDocument, uint flags, ref IntPtr documentPointer);
    }
}
