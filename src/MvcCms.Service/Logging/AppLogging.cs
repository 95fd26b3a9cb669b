/*
 * Returns a log4net logger named for AppLogging for every caller.
 */
using log4net;

namespace MvcCms.Service.Logging
{
    public static class AppLogging
    {
        public static ILog GetLogger()
        {
            return LogManager.GetLogger(typeof(AppLogging));
        }
    }
}
