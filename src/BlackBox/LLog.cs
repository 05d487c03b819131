using System;
using NLog;

namespace Evratra.Secretary.BlackBox
{
    /// <summary>
    /// The product's logging facade; hands each call on to NLog, which NLog.config sets up.
    /// </summary>
    public static class LLog
    {
        private static readonly Logger Logger = LogManager.GetCurrentClassLogger();

        public static void Trace(string message)
        {
            Logger.Trace(message);
        }

        public static void ErrorException(string message, Exception ex)
        {
            Logger.Error(ex, message);
        }
    }
}
