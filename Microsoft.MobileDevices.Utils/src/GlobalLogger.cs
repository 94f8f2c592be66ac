/*
 * Lets this namespace call the WindowsCE GlobalLogger, as Files does; adds nothing.
 */
using Microsoft.WindowsCE.Logging;

/**
 *	Derived class from Microsoft.WindowsCE.Logging.GlobalLogger.
 **/
namespace Microsoft.MobileDevices.Utils
{
    public class GlobalLogger : Microsoft.WindowsCE.Logging.GlobalLogger
    {
        public GlobalLogger(){}
    }
}
