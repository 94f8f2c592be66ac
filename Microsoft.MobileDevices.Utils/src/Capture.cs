using System;
using System.IO;
using System.Text;
using System.Runtime.InteropServices;
using Microsoft.WindowsCE.Win32API;
using Microsoft.WindowsCE.Logging;

namespace Microsoft.MobileDevices.Utils
{
    /// <summary>
    /// This class captures the screen of the device to a file
    /// </summary>
    public class Capture
    {
        private const string CaptureAPIdll = "CaptureAPI.dll";

        /// <summary>
        /// 
        /// PInvokes into the CaptureScreen API
        /// 
        /// Captures the screen a file and saves it in bmp format.  If there is
        /// an existing file at the location specified by fileName, then
        /// CaptureScreen will append an index value to the file name eg 
        /// test.bmp, test-1.bmp, test-2.bmp,...
        /// 
        /// </summary>
        /// <param name="fileName">The fully qualified name of the file the image will be written to</param>
        /// <param name="rectCapture">A rectangle specifiying the region of the display that has </param>
        /// <param name="remote">True if image is generated on host, false if image is generated on 
        /// remote device</param>
        /// <param name="message">On Error, this contrains a message detailing the problem</param>
        /// <param name="messageLength">The length of message buffer</param>
        /// <returns>0 on success, non-zero otherwise</returns>
        [DllImport(CaptureAPIdll, CharSet = CharSet.Unicode)]
        private static extern int CaptureScreen(
            string fileName,
            ref RECT rectCapture,
            bool remote,
            StringBuilder message,
            int messageLength
            );

        /// <summary>
        /// 
        /// Returns the current LogUtils.VirtualRelease\Screenshot.bmp
        /// </summary>
        public static string CaptureScreen()
        {
            // Always targets ScreenShot.bmp under LogUtils.VirtualRelease; GenerateFilename may
            // change the name actually written.
            return CaptureScreen(Path.Combine(LogUtils.VirtualRelease, "ScreenShot.bmp"));
        }

        /// <summary>
        /// Captures the entire screen and saves the output to file
        /// </summary>
        public static string CaptureScreen(string file)
        {
            // An empty RECT is passed to mean the whole screen.
            return CaptureScreen(file, new RECT());
        }

        /// <summary>
        /// Captures the current image of the screen as a RECT rectangle and
        /// saves the image in a bmp file called file.  If there is a collision
        /// with file, then CaptureScreen will generate a unique file name
        /// 
        /// Returns the generated filename after CaptureScreen
        /// </summary>
        public static string CaptureScreen(string file, RECT rect)
        {
            int nRet;

            // this is the buffer that is passed to CaptureScreen
            StringBuilder CaptureErrorMessage = new StringBuilder(260);

            // The name actually written can differ from file, so callers must use the returned
            // path.
            string generatedFile = Misc.GenerateFilename(file);

            try
            {
                // remote is false, so the image is made on the device, and the message buffer
                // length matches its 260 capacity.
                nRet = CaptureScreen(generatedFile, ref rect, false, CaptureErrorMessage, 260);

                // Any non-zero result is a failure; the exception reports the requested file, not
                // the generated one.
                if (nRet != 0)
                    throw new CaptureScreenException(String.Format("CaptureScreen failed, file:{0} rect:{1} " +
                        "message:{2}", file.ToString(), rect.ToString(), CaptureErrorMessage));
            }
            catch(MissingMethodException e)
            {
                throw new CaptureScreenException(String.Format("CaptureScreen is missing {0}", CaptureAPIdll), e);
            }

            return generatedFile;
        }

        public class CaptureScreenException : Exception
        {
            public CaptureScreenException(string errorMessage) : base(errorMessage)
            {
            }

            public CaptureScreenException(string errorMessage, Exception innerException) : base(errorMessage, innerException)
            {
            }
        }
    }
}
