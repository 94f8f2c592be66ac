/*
 * Bit flags for thread and process tracking, combinable with bitwise OR.
 */
using Microsoft.WindowsCE.Win32API;

namespace Microsoft.MobileDevices.Utils.TTracker
{
    public enum TTrackerOptions : uint
    {
        TTrackerThreads = (1 << 0),
        TTrackerProcess = (1 << 1)
    }
}
