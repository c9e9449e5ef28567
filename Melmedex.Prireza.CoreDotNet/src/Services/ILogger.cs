namespace Melmedex.Prireza.CoreDotNet.Services
{
    /// <summary>
    /// A log sink that the central <see cref="Logger"/> forwards to.
    /// </summary>
    public interface ILogger
    {
        /// <summary>
        /// Writes one message to the log.
        /// </summary>
        /// <param name="msg">The message.</param>
        /// <param name="logLevel">1 for errors, 2 for debug output.</param>
        /// <param name="logSource">Where the message comes from.</param>
        void Log(string msg, int logLevel, string logSource);
    }
}
