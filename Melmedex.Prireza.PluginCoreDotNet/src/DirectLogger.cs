using Melmedex.Prireza.CoreDotNet.Services;
using Melmedex.Prireza.PluginCoreDotNet.Util;

namespace Melmedex.Prireza.PluginCoreDotNet
{
    /// <summary>
    /// Simple logger that writes directly to the desktop log.
    /// </summary>
    class DirectLogger : ILogger
    {
        public void Log(string debugMsg, int logLevel, string logSource)
        {
            NGDesktop.Log(debugMsg == null ? "" : debugMsg, logLevel, logSource == null ? "" : logSource);
        }
    }
}
