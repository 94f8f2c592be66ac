/*
 * Binds the native TTracker library's ThrdTracker entry points under shorter managed names;
 * TTrackerSession calls each one and treats a negative int result as failure.
 */
using System;
using System.Runtime.InteropServices;

namespace Microsoft.MobileDevices.Utils.TTracker
{
    /// <summary>
    /// class that specifies all the methods we import from TTracker library will be used by TTracterSession class
    /// </summary>
    class TTrackerInterop
    {
        #region TTracker library import functions

        /// <summary>
        /// Fills sessionHandle with the handle that the unregister and log calls take.
        /// </summary>
        [DllImport(@".\TTracker", EntryPoint = "ThrdTrackerRegister")]
        internal static extern int TTrackerRegister(ref uint sessionHandle, String logFileName);

        [DllImport(@".\TTracker", EntryPoint = "ThrdTrackerUnregister")]
        internal static extern void TTrackerUnregister(uint sessionHandle);

        /// <summary>
        /// logFlags gets a TTrackerOptions value cast to uint.
        /// </summary>
        [DllImport(@".\TTracker", EntryPoint = "ThrdTrackerLogData")]
        internal static extern int TTrackerLogData(uint sessionHandle, uint logFlags, String logDataTag);

        /// <summary>
        /// TTrackerSession passes 1 to enable logging and 0 to disable it.
        /// </summary>
        [DllImport(@".\TTracker", EntryPoint = "ThrdTrackerGlobalLoggingEnable")]
        internal static extern int TTrackerGlobalLoggingEnable(uint enable);

        #endregion TTracker library import functions        
    }
}
