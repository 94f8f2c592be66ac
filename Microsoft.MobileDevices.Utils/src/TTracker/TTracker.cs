using System;
using System.Runtime.InteropServices;

namespace Microsoft.MobileDevices.Utils.TTracker
{
    /// <summary>
    /// Platform Interop 
    /// If we use external API without breaking it into it's 
    /// own class then we run the risk of breaking the harness
    /// when presented with a platform that doesn't support TTracker
    /// it fails to load the .DLL and exits hard..  
    /// </summary>
    internal class TTrackerInterop
    {
        #region P_Invoke
        /// <summary>
        /// Each entry point is looked up in the TTracker module only when first called, so a
        /// platform without it fails at that call, not when this class loads.
        /// </summary>
        [DllImport(".\\TTracker", EntryPoint = "ThrdTrackerRegister")]
        internal static extern Int32 TTrackerRegister(ref UInt32 sessionHandle, string logFileName);

        [DllImport(".\\TTracker", EntryPoint = "ThrdTrackerUnregister")]
        internal static extern void TTrackerUnregister(UInt32 sessionHandle);

        [DllImport(".\\TTracker", EntryPoint = "ThrdTrackerLogData")]
        internal static extern Int32 TTrackerLogData(UInt32 sessionHandle, UInt32 logFlags, string logDataTag);

        [DllImport(".\\TTracker", EntryPoint = "ThrdTrackerGlobalLoggingEnable")]
        internal static extern Int32 TTrackerGlobalLoggingEnable(UInt32 enable);

        #endregion P_Invoke
    }

    /// <summary>
    /// Utility class that wraps the Named Thread Tracker component capability of Windows CE.
    /// 
    /// Operations:
    /// TTRegisterForLogging  : Registers a new Thread Tracker session.
    /// TTUnRegister          : Usregisters the Thread Tracker session
    /// TTLoggingEnable       : Enables thread logging globally for the entire device
    /// TTLogData             : Logs pertinent information about the state of the device or
    ///                         some test specific measurements.   
    /// </summary>
    public class TTrackerSession
    {
        static private string DefaultLogFileName = "MDPGTTracker.txt";
        static private UInt32 NULL_HANDLE = 0;

        /// <summary>
        /// Register for Thread Logging
        /// </summary>
        /// <param name="logFileName"></param>
        /// <returns></returns>
        static public UInt32 TTRegisterForLogging(string logFileName)
        {
            // Passed by ref so the native register call can fill in the session handle; it stays 0
            // if the call does not write it.
            UInt32 ctrHandle = NULL_HANDLE;

            Int32 retVal = 0;

            // A null name falls back to the default log file; an empty string is passed through
            // unchanged.
            string tmpFileName;
            if (logFileName != null)
                tmpFileName = logFileName;
            else
                tmpFileName = DefaultLogFileName;

            retVal = TTrackerInterop.TTrackerRegister(ref ctrHandle, tmpFileName);

            // Only negative results count as failure; zero and positive values return the handle.
            if (retVal < 0)
                throw new System.Exception("Failed to Register with TTracker");

            return ctrHandle;
                
        }

        /// <summary>
        /// Un Register for Thread Logging..
        /// </summary>
        /// <param name="ttrackerHandle"></param>
        static public void TTUnRegister(UInt32 ttrackerHandle)
        {
            TTrackerInterop.TTrackerUnregister(ttrackerHandle);
        }

        /// <summary>
        ///  Enable/DisableThreadLogging
        /// </summary>
        /// <param name="enable"></param>
        static public void TTLoggingEnable(bool enable)
        {
            Int32 retVal = 0;

            // The native call takes a number rather than a bool, so true maps to 1 and false to 0.
            UInt32 enableIndicator = 0;
            if (enable == true)
                enableIndicator = 1;

            retVal = TTrackerInterop.TTrackerGlobalLoggingEnable(enableIndicator);

            if (retVal < 0)
                throw new System.Exception("Failed to Control Enabling with TTracker");
        }

        /// <summary>
        /// Log data against thread tracker given a tag and a set of options
        /// </summary>
        /// <param name="ttrackerHandle"></param>
        /// <param name="logDataTag">A descriptive label that is associated with the data.</param>
        /// <param name="ttrackerFlag"> a set of flags that show options state or log file writing..</param>
        static public void TTLogData(UInt32 ttrackerHandle,string logDataTag, TTrackerOptions ttrackerFlag)
        {
            Int32 retVal = 0;

            // Starting from zero means only the bits of the given option reach the native call.
            UInt32 logFlags = 0; // by default we need to clear this option byte..
            
            // The enum value is passed as its raw bits, so combined flag values go through as one
            // mask.
            logFlags |= (UInt32)ttrackerFlag;
 
            // The tag is passed unchanged to the native call; a null tag is not checked here.
            retVal = TTrackerInterop.TTrackerLogData(ttrackerHandle, logFlags, logDataTag);

            if (retVal < 0)
                throw new System.Exception("Failed to Log with TTracker");

        }



    }

}
