/*
 * Static entry points that pass script commands, help searches and property queries to
 * PluginLanguageServicesInvoker. Any exception is turned into a reported error message plus a
 * false or empty result. The shorter overloads of each Run method fill the missing project, design
 * or editor names with empty strings and delegate to the fullest overload, so each command kind
 * has a single catch block and message. The script language reaches the invoker as the integer
 * value of EScriptType. GetEditorProperties is the one method that parses a result: it turns the
 * XML returned by the invoker into a dictionary of names and values.
 */
using System;
using System.Collections.Generic;
using System.Xml;
using System.Windows.Forms;

using Melmedex.Prireza.CoreCOMScripting.Variant;
using Melmedex.Prireza.CoreCOMScripting.Util;
using Melmedex.Prireza.CoreCOMScripting.COM;

using Melmedex.Prireza.DesktopPlugin.Api.Impl;

using Microsoft.Scripting.Hosting;

using Melmedex.Prireza.PluginCoreDotNet.Util;

namespace Melmedex.Prireza.DesktopPlugin.Api
{
	/// <summary>
	/// A class that is used by Python scripts associated with <c>Desktop</c> plugin and command lines executed
	/// in the command window of the Desktop. For example scripts see 
	/// <A href="prireza.help.desktop/html/HID_NGQ_Scripting_for_Desktop.htm">Automation recipes for the Desktop</A>.
	/// Additionally, the same scripts appear in the <c>SampleScripts</c> folder under installation directory of the Electronics Desktop (for example, "C:\Program Files\MELMEDEX Inc\MELMEDEX Student\v191").
	/// 
	/// Add a reference to <c>Melmedex.Prireza.DesktopPlugin.dll</c> to your plugin to get access to this API.
	/// </summary>
	public class Desktop
	{
		/// <summary>
		/// Members are sent as their integer values, with ST_VisualBasic as 0 and ST_JavaScript as
		/// 1. Reordering or inserting members changes the numbers the invoker receives.
		/// </summary>
		public enum EScriptType
		{
			ST_VisualBasic,
			ST_JavaScript
		};

		/// <summary>
		/// Gets you the name of the Electronics Desktop application.
		/// </summary>
		/// <returns>The name of the Electronics Desktop application.</returns>
		public static String GetApplicationName()
		{
			// Has no exception handling, unlike the other methods here, so a failure from the
			// invoker reaches the caller.
			return PluginLanguageServicesInvoker.GetApplicationName();
		}

		/// <summary>
		/// Invokes the help in the Electronics Desktop, the search will be for the passed keywords in the scripting help.
		/// </summary>
		/// <param name="keywords">The keywords to look up.</param>
		/// <returns>true if the command was successful else returns false.</returns>
		public static bool SearchScriptingHelp(String keywords)
		{
			try
			{
				// Any exception from the invoker is reported through NGDesktop.AddErrorMessage and
				// turned into false, so callers only ever see the boolean.
				return PluginLanguageServicesInvoker.ShowScriptHelpAt(keywords);
			}
			catch (Exception exc)
			{
				NGDesktop.AddErrorMessage(exc, "While executing SearchScriptingHelp");
				return false;
			}
		}

		/// <summary>
		/// This function is the wrapper around the Desktop version of RunScriptByCommand. This enables you
		/// to specify the language type for running a script command that is not an update in the Property Tab. Running a script command using this subroutine
		/// involves the <c>ScriptType</c> argument. Two ways to specify a value for this argument are using:
		/// <CODE>oDesktop.SetScriptingLanguageToJavascript()</CODE> or 
		/// <CODE>oDesktop.SetScriptingLanguageToVBScript()</CODE>
		/// </summary>
		/// <remarks>If an error is encountered the Desktop message window will be populated with more information regarding the error, the script command will be abandoned.</remarks>
		/// <param name="scriptCommand">The script command.</param>
		/// <param name="scriptArguments">The script arguments.</param>
		/// <param name="scriptType">The type of the script to be run - JavaScript or VBScript.</param>
		/// <returns>true if the command was successful else returns false.</returns>
		public static bool RunScriptCommand(String scriptCommand, String scriptArguments,
			EScriptType scriptType)
		{
			try
			{
				// The enum is cast to int, so ST_VisualBasic sends 0 and ST_JavaScript sends 1.
				return PluginLanguageServicesInvoker.RunScriptCmd(scriptCommand, scriptArguments, (int)scriptType);
			}
			catch (Exception exc)
			{
				NGDesktop.AddErrorMessage(exc, "While executing RunScriptCommand");
				return false;
			}
		}

		/// <summary>
		/// This subroutine runs a particular script file. The <c>scriptFile</c> must be a script file type recognized by the Electronics Desktop application installed
		/// on the machine. This subroutine can run a Python, VB or JavaScript script. The method <c>SetScriptLanguage</c> should
		/// not be used with this subroutine. The type of script running by this subroutine depends on the recognized file extension.
		/// </summary>
		/// <param name="scriptFile">The script file.</param>
		/// <param name="scriptArguments">The script arguments.</param>
		/// <returns>true if the command was successful else returns false.</returns>
		public static bool RunScriptFile(String scriptFile, String scriptArguments)
		{
			try
			{
				// No language value is sent. The invoker's result is returned unchanged, and an
				// exception gives false.
				return PluginLanguageServicesInvoker.RunScriptFile(scriptFile, scriptArguments);
			}
			catch (Exception exc)
			{
				NGDesktop.AddErrorMessage(exc, "While executing RunScriptFile");
				return false;
			}
		}

		/// <summary>
		/// This subroutine runs a script command for the current instance of the running Electronics Desktop. Jscript or Basic can be specified
		/// for the scripting language type. This subroutine should be used when there is no Desktop context, for example
		/// when running an empty project. The script command must be documented for the Electronics Desktop using the reference script.
		/// </summary>
		/// <param name="scriptCmd">The script command.</param>
		/// <param name="scriptType">The type of the script to be run - JavaScript or VBScript.</param>
		/// <returns>true if the command was successful else returns false.</returns>
		public static bool RunDesktopCommand(String scriptCmd, EScriptType scriptType)
		{
			try
			{
				// The command text appears in quotes inside the reported error, so a failing
				// command can be told apart from others.
				return PluginLanguageServicesInvoker.RunDesktopCommand(scriptCmd, (int)scriptType);
			}
			catch (Exception exc)
			{
				NGDesktop.AddErrorMessage(exc, "While executing RunDesktopCommand with \"" + scriptCmd + "\"");
				return false;
			}
		}

		/// <summary>
		/// This subroutine runs a script command related to a particular project. This subroutine must be used when there is no Desktop context,
		/// for example when running an empty project. The script command must be documented for the Electronics Desktop using the reference script.
		/// If the project to be used in this subroutine is the active project, pass an empty string ("") for the <c>projectName</c>
		/// argument. Jscript or Basic can be specified for the scripting language type.
		/// </summary>
		/// <param name="scriptCmd">The script command.</param>
		/// <param name="scriptType">The type of the script to be run - JavaScript or VBScript.</param>
		/// <param name="projectName">Name of the project.</param>
		/// <returns>true if the command was successful else returns false.</returns>
		public static bool RunProjectCommand(String scriptCmd, EScriptType scriptType, string projectName)
		{
			try
			{
				// An empty projectName is forwarded unchanged. Resolving it to a project is left
				// entirely to the invoker.
				return PluginLanguageServicesInvoker.RunProjectCommand(scriptCmd, (int)scriptType, projectName);
			}
			catch (Exception exc)
			{
				NGDesktop.AddErrorMessage(exc, "While executing RunProjectCommand with \"" + scriptCmd + "\" on project=" + projectName);
				return false;
			}
		}

		/// <summary>
		/// This subroutine runs a script command related to a particular project. This version of the subroutine assumes that the active project is the 
		/// project that you wish to act on with the script.
		/// </summary>
		/// <param name="scriptCmd">The script command.</param>
		/// <param name="scriptType">The type of the script to be run - JavaScript or VBScript.</param>
		/// <returns>true if the command was successful else returns false.</returns>
		public static bool RunProjectCommand(String scriptCmd, EScriptType scriptType)
		{
			// Same as calling the three-argument overload with an empty project name.
			return RunProjectCommand(scriptCmd, scriptType, "");
		}

		/// <summary>
		/// This subroutine runs a script command related to a particular design. This subroutines must be used when there is no Desktop context
		///  for example when running an empty project. The script command must be documented for the Electronics Desktop using the reference script.
		/// If the design to be used in this subroutine is part of the current project, pass an empty string ("") for the Project argument, if it is
		/// in the current design pass an empty string ("") for both the Parent and Design arguments. Jscript or Basic can be specified
		/// for the scripting language type.
		/// </summary>
		/// <param name="scriptCmd">The script command.</param>
		/// <param name="scriptType">The type of the script to be run - JavaScript or VBScript.</param>
		/// <param name="designName">The name of the design.</param>
		/// <param name="projectName">The name of the project.</param>
		/// <returns>true if the command was successful else returns false.</returns>
		public static bool RunDesignCommand(String scriptCmd, EScriptType scriptType, string designName, String projectName)
		{
			try
			{
				// The design name comes before the project name, both in this signature and in the
				// invoker call. The error text names the design and project for the failing
				// command.
				return PluginLanguageServicesInvoker.RunDesignCommand(scriptCmd, (int)scriptType, designName, projectName);
			}
			catch (Exception exc)
			{
				NGDesktop.AddErrorMessage(exc, "While executing RunDesignCommand with \"" + scriptCmd + "\" on design=" + designName + ", project=" + projectName);
				return false;
			}
		}

		/// <summary>
		/// This subroutine runs a script command related to a particular design. This version of the subroutine assumes that the active project is the 
		/// project that contains the design you wish to act on with the script. The entire <c>designName</c> argument is case sensitive.
		/// </summary>
		/// <param name="scriptCmd">The script command.</param>
		/// <param name="scriptType">The type of the script to be run - JavaScript or VBScript.</param>
		/// <param name="designName">The name of the design.</param>
		/// <returns>true if the command was successful else returns false.</returns>
		public static bool RunDesignCommand(String scriptCmd, EScriptType scriptType, string designName)
		{
			// Forwards an empty project name and keeps the given design name.
			return RunDesignCommand(scriptCmd, scriptType, designName, "");
		}

		/// <summary>
		/// This version of the subroutine <c>RunDesignCommand</c> assumes that the current project window is active having focus.
		/// </summary>
		/// <param name="scriptCmd">The script command.</param>
		/// <param name="scriptType">The type of the script to be run - JavaScript or VBScript.</param>
		/// <returns>true if the command was successful else returns false.</returns>
		public static bool RunDesignCommand(String scriptCmd, EScriptType scriptType)
		{
			// Both names are empty, so RunDesignCommand(cmd, type) is exactly
			// RunDesignCommand(cmd, type, "", "").
			return RunDesignCommand(scriptCmd, scriptType, "", "");
		}

		/// <summary>
		/// This subroutine runs a script command related to a project and in that project's definition manager.
		/// The <c>RunDefinitionManagerCommand</c> must be used when there is no Desktop context, for example when running an empty project.
		/// The script command must be documented for the Electronics Desktop using the reference script.
		/// If the project to be used in this subroutine is the active project, pass an empty string ("") for the <c>projectName</c> argument.
		/// JavaScript or VBScript can be specified for the scripting language type.
		/// </summary>
		/// <param name="scriptCmd">The script command.</param>
		/// <param name="scriptType">The type of the script to be run - JavaScript or VBScript.</param>
		/// <param name="projectName">Name of the project.</param>
		/// <returns>true if the command was successful else returns false.</returns>
		public static bool RunDefinitionManagerCommand(String scriptCmd, EScriptType scriptType, string projectName)
		{
			try
			{
				// The project name goes to the invoker as given, including an empty string. An
				// exception is reported with the command and project and yields false.
				return PluginLanguageServicesInvoker.RunDefinitionManagerCommand(scriptCmd, (int)scriptType, projectName);
			}
			catch (Exception exc)
			{
				NGDesktop.AddErrorMessage(exc, "While executing RunDefinitionManagerCommand with \"" + scriptCmd + "\" on project=" + projectName);
				return false;
			}
		}

		/// <summary>
		/// This subroutine runs a script command related to a project and in that project's definition manager. 
		/// This version of RunDefinitionManagerCommand requires only that the script command and script type arguments are provided. This
		/// assumes that you wish to act on the active project's definition manager. To specify a definition manager for a particular project,
		/// use the version of <c>RunDefinitionManagerCommand</c> that lets you state the project name.
		/// </summary>
		/// <param name="scriptCmd">The script command.</param>
		/// <param name="scriptType">The type of the script to be run - JavaScript or VBScript.</param>
		/// <returns>true if the command was successful else returns false.</returns>
		public static bool RunDefinitionManagerCommand(String scriptCmd, EScriptType scriptType)
		{
			// Forwards an empty project name to the three-argument overload.
			return RunDefinitionManagerCommand(scriptCmd, scriptType, "");
		}

		/// <summary>
		/// This subroutine runs script command related to a particular design editor. This subroutine must be used when there is no Desktop context,
		/// for example when running an empty project. The script command must be documented for the Electronics Desktop using the reference script.
		/// If the design for the design editor is the active design, pass an empty string ("") for the <c>designName</c> argument. If the
		/// design is in the active project, pass an empty string ("") for the <c>projectName</c>
		/// argument. JavaScript or VBScript can be specified for the scripting language type.
		/// </summary>
		/// <param name="scriptCmd">The script command.</param>
		/// <param name="scriptType">The type of the script to be run - JavaScript or VBScript.</param>
		/// <param name="editorName">Name of the editor.</param>
		/// <param name="designName">The name of the design.</param>
		/// <param name="projectName">The name of the project.</param>
		/// <returns>true if the command was successful else returns false.</returns>
		public static bool RunEditorCommand(String scriptCmd, EScriptType scriptType, string editorName, string designName, String projectName)
		{
			try
			{
				// Editor, design and project names go to the invoker in that order, and any of
				// them may be empty. All three appear in the error text if the call throws.
				return PluginLanguageServicesInvoker.RunEditorCommand(scriptCmd, (int)scriptType, editorName, designName, projectName);
			}
			catch (Exception exc)
			{
				NGDesktop.AddErrorMessage(exc, "While executing RunEditorCommand with \"" + scriptCmd + "\" on editor=" + editorName + ", design=" + designName + ", project=" + projectName);
				return false;
			}
		}

		/// <summary>
		/// This subroutine runs a script command related to a particular editor for the given design in the active project.
		/// To specify a design contained in a specific project, use the version of 
		/// <c>RunEditorCommand</c> that accepts the project name as well.
		/// </summary>
		/// <param name="scriptCmd">The script command.</param>
		/// <param name="scriptType">The type of the script to be run - JavaScript or VBScript.</param>
		/// <param name="editorName">Name of the editor.</param>
		/// <param name="designName">The name of the design.</param>
		/// <returns>true if the command was successful else returns false.</returns>
		public static bool RunEditorCommand(String scriptCmd, EScriptType scriptType, string editorName, string designName)
		{
			// Only the project name is filled in, with an empty string.
			return RunEditorCommand(scriptCmd, scriptType, editorName, designName, "");
		}

		/// <summary>
		/// This version of <c>RunEditorCommand</c> assumes that the active design is the design that contains the editor of interest,
		/// and that the active project contains the design with the editor that
		/// you wish to act on with the script.
		/// </summary>
		/// <param name="scriptCmd">The script command.</param>
		/// <param name="scriptType">The type of the script to be run - JavaScript or VBScript.</param>
		/// <param name="editorName">Name of the editor.</param>
		/// <returns>true if the command was successful else returns false.</returns>
		public static bool RunEditorCommand(String scriptCmd, EScriptType scriptType, string editorName)
		{
			// Design and project are both sent as empty strings.
			return RunEditorCommand(scriptCmd, scriptType, editorName, "", "");
		}

		/// <summary>
		///  This subroutine runs a script command related to a particular module. This subroutine must be used when there is no Desktop context
		///  for example when running an empty project. The script command must be documented for the Electronics Desktop using the reference script.
		///  If the design for the module is the active design, pass an empty string ("") for the Design argument. If the
		///  design is in the active project, pass an empty string ("") for the Project argument.
		///  JavaScript or VBScript can be specified for the scripting language type.
		/// </summary>
		/// <param name="scriptCmd">The script command.</param>
		/// <param name="scriptType">The type of the script to be run - JavaScript or VBScript.</param>
		/// <param name="moduleName">Name of the module.</param>
		/// <param name="designName">The name of the design.</param>
		/// <param name="projectName">The name of the project.</param>
		/// <returns>true if the command was successful else returns false.</returns>
		public static bool RunModuleCommand(String scriptCmd, EScriptType scriptType,
			string moduleName, string designName, String projectName)
		{
			try
			{
				// Module, design and project names are passed in that order. An exception is
				// reported with all three names and the command text.
				return PluginLanguageServicesInvoker.RunModuleCommand(scriptCmd, (int)scriptType, moduleName, designName, projectName);
			}
			catch (Exception exc)
			{
				NGDesktop.AddErrorMessage(exc, "While executing RunModuleCommand with \"" + scriptCmd + "\" on module=" + moduleName + ", design=" + designName + ", project=" + projectName);
				return false;
			}
		}

		/// <summary>
		/// This subroutine runs a script command related to a particular module for the given design in the active project.
		/// To specify a design contained in a specific project, use the version of 
		/// <c>RunModuleCommand</c> that accepts the project name as well.
		/// </summary>
		/// <param name="scriptCmd">The script command.</param>
		/// <param name="scriptType">The type of the script to be run - JavaScript or VBScript.</param>
		/// <param name="moduleName">Name of the module.</param>
		/// <param name="designName">The name of the design.</param>
		/// <returns>true if the command was successful else returns false.</returns>
		public static bool RunModuleCommand(String scriptCmd, EScriptType scriptType,
			string moduleName, string designName)
		{
			// Only the project name is filled in, with an empty string.
			return RunModuleCommand(scriptCmd, scriptType, moduleName, designName, "");
		}

		/// <summary>
		/// This method runs a script related to a particular module in the active design, and whose design exists in the active project. To perform
		/// an update to a module in a design that is not the active design, or a design that is contained in another project other than the 
		/// active project, use the version of <c>RunModuleCommand</c> that allows you to specify design and project.
		/// </summary>
		/// <param name="scriptCmd">The script command.</param>
		/// <param name="scriptType">The type of the script to be run - JavaScript or VBScript.</param>
		/// <param name="moduleName">Name of the module.</param>
		/// <returns>true if the command was successful else returns false.</returns>
		public static bool RunModuleCommand(String scriptCmd, EScriptType scriptType,
			string moduleName)
		{
			// Design and project are both sent as empty strings.
			return RunModuleCommand(scriptCmd, scriptType, moduleName, "", "");
		}

		/// <summary>
		/// Gets the properties of an editor item. The desktop returns the properties as XML, which is
		/// parsed into a dictionary of property names and values.
		/// </summary>
		/// <param name="tabName">The name of the property tab.</param>
		/// <param name="objectName">The name of the object whose properties are requested.</param>
		/// <param name="editorName">The name of the editor.</param>
		/// <returns>a Dictionary of the matching values returned in the specified editor window.</returns>
		public static System.Collections.Generic.Dictionary<string, string> GetEditorProperties(string tabName, string objectName, string editorName)
		{
			// The dictionary is created before the try block, so an error yields an empty or
			// partly filled dictionary and never null.
			Dictionary<String, String> retDict = new Dictionary<string, string>();

			try
			{
				string xmlString;

				// Design and project are always passed as empty strings here. Only a positive
				// return code leads to parsing, so zero or a negative code gives an empty
				// dictionary.
				int ret = PluginLanguageServicesInvoker.GetAllProperties(out xmlString, tabName, objectName, editorName, "", "");

				if (ret > 0)
				{
					XmlDocument xmlDoc = new XmlDocument();
					// With no resolver, loading the string does not fetch external entities or
					// DTDs referenced in the XML.
					xmlDoc.XmlResolver = null;

					xmlDoc.LoadXml(xmlString);

					// Expects a root element named Properties with Property children. If
					// Properties is missing, propertiesNode is null, and the resulting exception
					// is caught, reported, and an empty dictionary is returned.
					XmlNode propertiesNode = xmlDoc.SelectSingleNode("Properties");

					// Example: an input of Properties containing one Property with Name X and
					// Value 1mm produces a dictionary that maps X to 1mm.
					foreach (XmlNode propNode in propertiesNode.SelectNodes("Property"))
					{
						// A Property without a Name or Value child throws here. The loop ends, but
						// the pairs read so far are kept in the returned dictionary.
						string propName = propNode.SelectSingleNode("Name").InnerText;
						string propValue = propNode.SelectSingleNode("Value").InnerText;

						// For duplicate names the first occurrence wins, and later values with the
						// same name are skipped.
						if (!retDict.ContainsKey(propName))
						{
							retDict[propName] = propValue;
						}
					}
				}
			}
			catch (Exception exc)
			{
				NGDesktop.AddErrorMessage(exc, "While executing GetEditorProperties");
			}

			return retDict;
		}

		
	}
}
