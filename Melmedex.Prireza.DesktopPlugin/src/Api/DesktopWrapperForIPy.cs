/*
 * Gives Python scripts an object whose methods pass messages to NGDesktop and script calls to the
 * static Desktop methods, and it remembers a chosen script language between calls. The two
 * language setters store m_scriptType, and RunScriptCommand passes that value on, so a setter has
 * to run first if anything other than the enum's default language is wanted.
 */
using Melmedex.Prireza.PluginCoreDotNet.Scripting;
using Melmedex.Prireza.PluginCoreDotNet.Util;
using Melmedex.Prireza.CoreCOMScripting.Variant;
using Melmedex.Prireza.CoreCOMScripting.Util;
using Melmedex.Prireza.DesktopPlugin;

namespace Melmedex.Prireza.DesktopPlugin.Api
{
    public class DesktopWrapperForIPy
    {
        /// <summary>
        /// Language handed to RunScriptCommand. Until a setter runs it holds the enum's default,
        /// ST_VisualBasic.
        /// </summary>
        Desktop.EScriptType m_scriptType;

        /// <summary>
		/// All the wrapper functions below are mainly helper functions to enable using the Desktop class in a more convenient way
		/// in Python scripts. Many of the methods here are mimicking the behavior of modifier methods that are implemented
		/// in the precompiled Desktop method so that the code in the precompiled Desktop call can be minimized for easy deployment
		/// and controlling the compability requirements for Python files presumably written by external customers
		/// </summary>
		/// <param name="errMsg"></param>
		public void AddErrorMessage(string errMsg) { NGDesktop.AddErrorMessage(errMsg); }

		public void AddWarningMessage(string warningMsg) { NGDesktop.AddWarningMessage(warningMsg); }

		public void AddInfoMessage(string InfoMsg) { NGDesktop.AddInfoMessage(InfoMsg); }

		public void AddFatalMessage(string fatalMsg) { NGDesktop.AddFatalMessage(fatalMsg); }

		public static bool SearchScriptingHelp(string keywords)
		{
			return Desktop.SearchScriptingHelp(keywords);
		}

		public void SetScriptingLanguageToVBScript()
		{
			m_scriptType = Desktop.EScriptType.ST_VisualBasic;
		}

		public void SetScriptingLanguageToJavascript()
		{
			m_scriptType = Desktop.EScriptType.ST_JavaScript;
		}

		/// <summary>
		/// Uses whatever language the most recent setter stored.
		/// </summary>
		public bool RunScriptCommand(string cmd, string args)
		{
			return Desktop.RunScriptCommand(cmd, args, m_scriptType);
		}

		/// <summary>
		/// Ignores m_scriptType, because Desktop.RunScriptFile takes no language argument.
		/// </summary>
		public bool RunScriptFile(string file, string args)
		{
			return Desktop.RunScriptFile(file, args);
		}
    }
}
