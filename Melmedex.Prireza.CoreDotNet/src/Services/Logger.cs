using System;

namespace Melmedex.Prireza.CoreDotNet.Services
{
    /// <summary>
    /// Central logging service. Writes to standard error until an implementation is set.
    /// </summary>
    public static class Logger
    {
        private static ILogger _impl = null;

        /// <summary>
        /// Sets the log sink that all later messages go to.
        /// </summary>
        public static void SetLoggerImpl(ILogger impl)
        {
            _impl = impl;
        }

        public static void Log(string msg, int logLevel, string logSource)
        {
            if (_impl != null)
                _impl.Log(msg, logLevel, logSource);
            else
                Console.Error.WriteLine("[" + logLevel + "] " + logSource + ": " + msg);
        }

        public static void Log(Exception e, string logSource)
        {
            Log(e.ToString() + "[" + e.StackTrace + "]", 1, logSource);
        }

        public static void LogDebug(string msg)
        {
            Log(msg, 2, "");
        }
    }
}
