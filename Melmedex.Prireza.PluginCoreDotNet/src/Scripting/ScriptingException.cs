using System;

namespace Melmedex.Prireza.PluginCoreDotNet.Scripting
{
    /// <summary>
    /// Exception object for marshalling wrapped exceptions.
    /// </summary>
    public class ScriptingException : Exception
    {
        /// <summary>
        /// The string demonstrating where the exception was thrown.
        /// </summary>
        private string _stackTrace = null;

        /// <summary>
        /// Constructs a scripting exception
        /// </summary>
        /// <param name="message">The message.</param>
        /// <param name="innerException">The inner exception.</param>
        /// <param name="stackTrace">The stack trace.</param>
        public ScriptingException(string message, Exception innerException, string stackTrace) :
            base(message, innerException)
        {
            _stackTrace = stackTrace;
        }

        /// <summary>
        /// Gets the stack trace for thrown exception.
        /// </summary>
        /// <value>The stack trace.</value>
        public override string StackTrace
        {
            get
            {
                return _stackTrace;
            }
        }
    }
}
