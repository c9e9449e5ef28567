using System;

namespace Melmedex.Prireza.PluginCoreDotNet.Scripting
{
    /// <summary>
    /// A <see cref="ScriptingExitException">scripting exit exception</see> is deliberately raised by a script eval methods
    /// to signal its execution completed with an expected exit of SystemExit status.
    /// </summary>
    public class ScriptingExitException : ApplicationException {
		/// <summary>
		/// Constructor for a <see cref="ScriptingExitException"/>
		/// </summary>
		public ScriptingExitException( ) : 
		    base( ) {
		}
    }
}
