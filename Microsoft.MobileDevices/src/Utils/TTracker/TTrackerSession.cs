using System;

namespace Microsoft.MobileDevices.Utils.TTracker
{
    public class TTrackerSession
    {
        /// <summary>
        /// A name of log file
        /// </summary>
        static String DefaultLogFileName = "MDPGTTracker.txt";
        static uint NULL_HANDLE = 0;

        /// <summary>
        /// Register for TTracker logging
        /// </summary>
        /// <param name="logFileName">name of log file</param>
        /// <returns>TTracker handle to use in other methods</returns>
        public static uint TTRegisterForLogging(String logFileName)
        {
            uint TTHandle = TTrackerSession.NULL_HANDLE;
            String fileName;

            // A null name falls back to the default log file; an empty string is passed through
            // unchanged.
            fileName = logFileName != null ? logFileName : DefaultLogFileName;

            // The native call fills the handle through the ref argument; it stays 0 if
            // registration does not write it.
            int returnCode = TTrackerInterop.TTrackerRegister(ref TTHandle, fileName);

            // Only negative return codes count as failure; zero and positive values are accepted.
            if (returnCode < 0)
            {
                throw new Exception("Failed to Register with TTracker");
            }

            return TTHandle;
        }

        /// <summary>
        /// Unregister from TTracker
        /// </summary>
        /// <param name="ttrackerHandle">Handle to TTracker returned from TTRegisterForLogging</param>
        public static void TTUnRegister(uint ttrackerHandle)
        {
            TTrackerInterop.TTrackerUnregister(ttrackerHandle);
        }

        /// <summary>
        /// Enable TTracker logging for all processes
        /// </summary>
        /// <param name="enable">true == enable, false == disable</param>
        public static void TTLoggingEnable(bool enable)
        {
            int returnCode;
            uint enableFlag = 0;

            // Maps the bool to the 0 or 1 flag the native call takes.
            if (enable == true)
            {
                enableFlag = 1;
            }

            returnCode = TTrackerInterop.TTrackerGlobalLoggingEnable(enableFlag);

            if (returnCode < 0)
            {
                throw new System.Exception("Failed to Control Enabling with TTracker");
            }
        }

        /// <summary>
        /// Log data to TTracker
        /// </summary>
        /// <param name="ttrackerHandle">Handle to TTracker returned from TTRegisterForLogging</param>
        /// <param name="logDataTag">Log data</param>
        /// <param name="ttrackerFlag">TTracterOption</param>
        public static void TTLogData(uint ttrackerHandle, string logDataTag, TTrackerOptions ttrackerFlag)
        {
            int returnCode;
            uint logDataFlag = 0;

            // The option value is passed as raw bits, so combined enum flags reach the native call
            // unchanged.
            logDataFlag |= (uint)ttrackerFlag;

            returnCode = TTrackerInterop.TTrackerLogData(ttrackerHandle, logDataFlag, logDataTag);

            if (returnCode < 0)
            {
                throw new System.Exception("Failed to Log with TTracker");
            }
        }
    }
}
