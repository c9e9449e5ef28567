using Melmedex.Prireza.PluginCoreDotNet.Util;

using System;
using System.IO;
using System.Reflection;
using IronPython.Hosting;
using Microsoft.Scripting;
using Microsoft.Scripting.Hosting;
using Microsoft.Scripting.Runtime;
using S = System.String;

namespace Melmedex.Prireza.PluginCoreDotNet.Scripting
{
    internal class Utils
    {
        private static System.Text.RegularExpressions.Regex _newlinePattern =
            new System.Text.RegularExpressions.Regex("\r?\n", System.Text.RegularExpressions.RegexOptions.Compiled);

        public const string CommonDir = "common";  // same for Win and Lin
        public const string IrPyLeafDir = "IronPython";
        public const string IrPyLibDirName = "Lib"; //IronPython standard libraries

        // Find the path to the IronPython files.
        private static String FindIronPythonDirectory()
        {
            String result = "";
            String exeDir = NGDesktop.GetExeDirectory();

            // Base path on executable directory first.
            if (exeDir.Length != 0) //If the exedir is not empty
            {
                result = Path.Combine(Path.Combine(exeDir, CommonDir), IrPyLeafDir); //e.g. <ExeDir>/common/IronPython
                if (Directory.Exists(result))
                {
                    // Found the IronPython folder based on user-specified ExeDir
                    return result;
                }
            }

            // Failed looking at the exe directory. Try look relative to
            // the executing assembly next
            String assemblyDir = Path.GetDirectoryName(Assembly.GetExecutingAssembly().Location);
            result = Path.Combine(Path.Combine(assemblyDir, CommonDir), IrPyLeafDir);
            if (Directory.Exists(result))
            {
                // Found the IronPython folder based on the assembly directory
                return result;
            }
            
            // neither assembly or exedir directory has the IronPython files in the common folder
            if (GetCanonicalDir(assemblyDir).ToLower() == GetCanonicalDir(exeDir).ToLower())
            {
                throw new DirectoryNotFoundException(
                    "Unable to find IronPython directory under ExeDir:\"" +
                    Path.Combine(exeDir, CommonDir));
            }
            else
            {
                throw new DirectoryNotFoundException(
                "Unable to find IronPython directory under ExeDir:\"" +
                    Path.Combine(exeDir, CommonDir) +
                    "\" or assembly dir \"" +
                    Path.Combine(assemblyDir, CommonDir) + "\"");
            }
        }


        //------------------------------------------------------------------------------------------------
        /// <summary>
        /// Add the specified directory to the IronPython path.
        /// </summary>
        public static void AddToIronPythonPath(ScriptEngine pyEngine, String pathToAdd)
        {
            IronPython.Runtime.PythonList syspath = IronPython.Hosting.Python.GetSysModule(pyEngine).GetVariable<IronPython.Runtime.PythonList>("path");
            syspath.append(pathToAdd);
        }


        //------------------------------------------------------------------------------------------------
        /// <summary>
        /// Add the standard python lib paths to the IronPython path.
        /// The standard paths are:
        /// 1). the IronPython "Lib" folder found under the ExeDir indicated by the NGDesktop class
        ///     or under the directory of the executing assembly
        /// 2). "Optionally", the values of Environment variable "IRONPYTHONPATH"
        /// 3). the system, user and personal library directories indicated by the NGDesktop class.
        /// </summary>
        public static void AddStandardPathsToPythonPath(ScriptEngine pyEngine)
        {
            try
            {
                //Add the IronPython/Lib folder to path.                
                AddToIronPythonPath(pyEngine, Path.Combine(FindIronPythonDirectory(), IrPyLibDirName));
            }
            catch (DirectoryNotFoundException notFoundExcep)
            {
                NGDesktop.AddErrorMessage(notFoundExcep,
                    "While detecting IronPython directory");
            }

            // add any user-specified paths, whether or not the IronPython folder was found
            String userLibs = System.Environment.GetEnvironmentVariable("IRONPYTHONPATH");
            if (userLibs != null)
            {
                foreach (String lib in userLibs.Split(';'))
                {
                    AddPathIfValid(pyEngine, lib);
                }
            }

            // Add other std. roots to path
            AddPathIfValid(pyEngine, NGDesktop.GetSysLibraryDir());
            AddPathIfValid(pyEngine, NGDesktop.GetUserLibraryDir());
            AddPathIfValid(pyEngine, NGDesktop.GetPersonalLibraryDir());
        }


        //----------------------------------------------------------------------------
        /// <summary>
        /// Exception utility for generating better messages for C#-Scripting 
        /// interop issues.
        /// </summary>
        public  static ScriptingException CreateScriptingException(
            System.Exception ex)
        {
            // Start by trying to capture line number and source file name from
            // file name of innermost Python request.
            // This technique relies on C#-pythonscript interop preserving the DLR
            // stack trace information in the exception.
            String pythonStackTrace = null;

            foreach (DynamicStackFrame sf in IronPython.Runtime.Operations.PythonOps.GetDynamicStackFrames(ex))
            {
                String fName = sf.GetFileName();
                String fNameLower = fName.ToLower();
                // Just need innermost python source file and line number
                if (fNameLower.EndsWith(".py"))
                {
                    String methName = sf.GetMethodName();
                    if (methName != null)
                        pythonStackTrace =
                            String.Format("Method: \"{0}\" " +
                            "In file \"{1}\", line {2:D}",
                            methName, fName, sf.GetFileLineNumber());
                    else
                        pythonStackTrace =
                            String.Format(
                            "In file \"{0}\", line {1:D}",
                            fName, sf.GetFileLineNumber());
                    break;
                }
            }

            String stackTrace = ex.StackTrace;
            // Next, capture inner exception details for markup
            if (ex is System.Reflection.TargetInvocationException &&
                ex.InnerException != null)
            {
                // Need to discard TargetInvocationException, which wraps the
                // Python exception
                ex = ex.InnerException;
                stackTrace = ex.StackTrace;
            }

            // Compose a message that has some extra Python information.
            String message = String.Format("{0}: {1}", ex.GetType().Name, ex.Message);
            if (!String.IsNullOrEmpty(pythonStackTrace))
                message += Environment.NewLine + pythonStackTrace;
            return new ScriptingException(message, ex, stackTrace);
        }


        //-------------------------------------------------------------
        // Return path with standard formating for have a trailing slash
        // and have only windows slash style.
        private static String GetCanonicalDir(String path)
        {
            int len = path.Length;
            // early out for empty path
            if (len == 0)
                return path;
            // Add slash if necessary
            if (path[len - 1] != '\\' && path[len - 1] != '/')
                path = (S)(path + '\\');
            // Make all slashes windows style
            return path.Replace('/', '\\');
        }


        //-------------------------------------------------------------
        /// <summary>
        /// Add paths to the python engine's path.
        /// </summary>
        private static void AddPathIfValid(ScriptEngine engine, String path)
        {
            if (path != null && path.Length > 0)
                AddToIronPythonPath(engine, path);
        }


    }
}
