using System;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;
using System.Text;
using System.Text.RegularExpressions;
using System.IO;
using System.Diagnostics;

using IronPython;
using IronPython.Hosting;
using IronPython.Compiler;
using IronPython.Runtime;
using IronPython.Runtime.Exceptions;
using IronPython.Runtime.Types;

using Microsoft.Scripting;
using Microsoft.Scripting.Hosting;
using Microsoft.Scripting.Hosting.Providers;
using Microsoft.Scripting.Runtime;
using Microsoft.Scripting.Utils;

using Melmedex.Prireza.CoreDotNet.Collections;
using Melmedex.Prireza.CoreDotNet.Util;
using Melmedex.Prireza.PluginCoreDotNet.Util;

namespace Melmedex.Prireza.PluginCoreDotNet.Scripting {
    /// <summary>
    /// Defines an IronPython script engine.
    /// </summary>
    public class PythonScriptingEngine : IScriptingEngine {
        // Fields ////////////////////////////////
        private static Regex _endNewlinePattern = new Regex("\r?\n$", RegexOptions.Compiled);
        private static Regex _newlinePattern = new Regex("\r?\n", RegexOptions.Compiled);

        private ScriptEngine _scriptEngine = null;
        private IronPython.Runtime.PythonContext _pythonContext = null;
        private PythonCompilerOptions _compilerOptions = null;
        private ScriptScope _mainScriptScope = null;
        private IScriptEngineImplCustomizer _implCustomizer = null;

        private Set<string> _hiddenSymbols = new Set<string>();
        private StringBuilder _buffer = null;
        private Set<string> _initialScopeSymbols = null;

        // Public methods ////////////////////////
        public PythonScriptingEngine(IScriptEngineImplCustomizer implCustomizer) {
            _implCustomizer = (implCustomizer == null) ? new DefaultScriptEngineCustomizer() : implCustomizer;
            try {
                CreateIronPythonEngine();
                SetStandardOutput(Console.OpenStandardOutput());
            }
            catch (Exception e) {
                Console.Error.WriteLine(_pythonContext != null ? FormatException(e) : e.ToString());
                throw;
            }
        }

        public string ContinuationPrompt {
            get {
                return "... ";
            }
        }

        public string Prompt {
            get {
                return ">>> ";
            }
        }

        public string VersionString {
            get {
                return String.Format("IronPython {0} on .NET {1}", _scriptEngine.LanguageVersion, Environment.Version);
            }
        }

        public void ReinitScope() {
            if (_initialScopeSymbols == null) {
                _initialScopeSymbols = new Set<string>(_mainScriptScope.GetVariableNames());
            }
            else {
                Set<string> newScopeSymbols =
                    new Set<string>(_mainScriptScope.GetVariableNames()).Difference(_initialScopeSymbols);
                foreach (String newSym in newScopeSymbols) {
                    IDisposable ar = _mainScriptScope.GetVariable(newSym) as IDisposable;
                    if (ar != null) {
                        try {
                            ar.Dispose();
                        }
                        catch {
                        }
                    }
                    _mainScriptScope.RemoveVariable(newSym);
                }
            }
        }

        public void ClearInput() {
            _buffer = null;
        }

        public Object ConvertToLanguageType(Object obj) {
            return obj;
        }

        public T GetGlobal<T>(String name) {
            return _mainScriptScope.GetVariable<T>(name);
        }

        public void DefineGlobal(string name, object value) {
            _mainScriptScope.SetVariable(name, value);
        }

        public void UndefineGlobal(string name) {
            _mainScriptScope.RemoveVariable(name);
        }

        /// <summary>
        /// Defines a built-in variable that is not visible outside the scripting engine unless explicitly referenced.
        /// </summary>
        /// <param name="name">The name of the built-in variable to be defined.</param>
        /// <param name="value">The value of the newly defined built-in variable.</param>
        public void DefineBuiltin(string name, object value) {
            _pythonContext.BuiltinModuleDict[name] = value;
        }

        ///<summary>
        /// Undefines a built-in variable.
        /// </summary>
        /// <param name="name">The name of the built-in variable to be undefined.</param>
        public void UndefineBuiltin(string name) {
            if (_pythonContext.BuiltinModuleDict.Contains(name)) {
                _pythonContext.BuiltinModuleDict.Remove(name);
            }
        }

        /// <summary>
        /// Loads a specified .NET assembly into the scripting engine.
        /// </summary>
        /// <param name="assy">The assembly to be loaded.</param>
        public void LoadAssembly(Assembly assy) {
            _scriptEngine.Runtime.LoadAssembly(assy);
        }

        /// <summary>
        /// Loads a specified .NET assembly into the scripting engine.
        /// </summary>
        /// <param name="assemblyPathOrName">The path of the assembly to be loaded or its short name in the GAC.</param>
        public Assembly LoadAssembly(string assemblyPathOrName) {
            try {
                Assembly assy = AssemblyUtil.VerifyAndLoadFrom(assemblyPathOrName);
                _scriptEngine.Runtime.LoadAssembly(assy);
                return assy;
            }
            catch (Exception e) {
                NGDesktop.AddErrorMessage(e, "While loading assembly \"" + assemblyPathOrName + "\"");
                return null;
            }
        }

        public void GetGlobal(string name, out object value) {
            value = GetGlobal<Object>(name);
        }

        /// <summary>
        /// Adds the given path to the python search path.
        /// </summary>
        public void AddPythonSearchPath(string path) {
            Utils.AddToIronPythonPath(_scriptEngine, path);
        }

        /// <summary>
        /// Imports a specified module.
        /// </summary>
        /// <param name="moduleName">The name of the module to be imported.</param>
        public void ImportPythonModule(String moduleName) {
            try {
                _scriptEngine.ImportModule(moduleName);
            }
            catch (Exception e) {
                NGDesktop.Log(e, "While importing module: " + moduleName);
            }
        }

        /// <summary>
        /// Executes the specified script.
        /// </summary>
        /// <param name="scriptCode">The script to be executed.</param>
        public void Execute(string scriptCode) {
            try {
                ScriptSource source = _scriptEngine.CreateScriptSourceFromString(scriptCode, SourceCodeKind.Statements);
                ExecuteScriptSource(_mainScriptScope, source);
            }
            catch (SystemExitException) {
                throw new ScriptingExitException();
            }
            catch (Exception e) {
                throw CreateScriptingException(e, null);
            }
        }

        /// <summary>
        /// Executes the specified file.
        /// </summary>
        /// <param name="fileName">The full path to the file to be executed.</param>
        public void ExecuteFile(string fileName) {
            ScriptScope newScope = _implCustomizer.CustomizeScopeForFile(fileName, _mainScriptScope, _scriptEngine);
            try {
                ScriptSource source = _scriptEngine.CreateScriptSourceFromFile(fileName);
                ExecuteScriptSource(newScope, source);
                // Classes the file defines in a customized scope stay reachable as globals (extension classes are looked up there).
                if (newScope != _mainScriptScope) {
                    foreach (KeyValuePair<string, object> item in newScope.GetItems()) {
                        if (item.Value is PythonType) {
                            _mainScriptScope.SetVariable(item.Key, item.Value);
                        }
                    }
                }
            }
            catch (SystemExitException) {
                throw new ScriptingExitException();
            }
            catch (Exception e) {
                string fileInfo = null;
                foreach (DynamicStackFrame dsf in IronPython.Runtime.Operations.PythonOps.GetDynamicStackFrames(e)) {
                    if (dsf.GetFileName() == fileName) {
                        fileInfo = String.Format("In file \"{0}\", line {1:D}", fileName, dsf.GetFileLineNumber());
                        break;
                    }
                }
                throw CreateScriptingException(e, fileInfo);
            }
            finally {
                newScope.RemoveVariable("__file__");
                _implCustomizer.DisposeCustomizedScopeForFile(fileName, newScope);
            }
        }

        /// <summary>
        /// Converts the specified exception to a string.  This includes formatting error messages for things like 
        /// Syntax Errors.
        /// </summary>
        /// <param name="e">The exception to be formatted.</param>
        /// <returns>The formatted text for the specified exception.</returns>
        public string FormatException(Exception e) {
            return _pythonContext.FormatException(e);
        }

        /// <summary>
        /// Gets the defined names in the scripting engine.
        /// </summary>
        /// <param name="objectName">If not null, the names defined in the specified python object.  If null, the names 
        /// of global variables.</param>
        /// <returns>The defined names in the scripting engine.</returns>
        public IList<string> GetDefinedSymbols(string objectName) {
            List<string> definedNames = new List<string>();
            if (!string.IsNullOrEmpty(objectName)) {
                object obj = _scriptEngine.CreateScriptSourceFromString(objectName, SourceCodeKind.Expression).Execute(_mainScriptScope);
                foreach (String name in _scriptEngine.Operations.GetMemberNames(obj)) {
                    if (!_hiddenSymbols.Contains(String.Format("{0}.{1}", objectName, name))) {
                        definedNames.Add(name);
                    }
                }
            } else {
                Set<string> allSet = new Set<string>(_mainScriptScope.GetVariableNames());
                allSet.AddMany(_scriptEngine.GetBuiltinModule().GetVariableNames());
                foreach (string name in allSet) {
                    if (!_hiddenSymbols.Contains(name)) {
                        definedNames.Add(name);
                    }
                }
            }
            return definedNames;
        }

        /// <summary>
        /// Interprets the specified text.
        /// </summary>
        /// <param name="text">The text to be interpreted.</param>
        /// <returns><c>true</c> if the text is a complete statement; <c>false</c> otherwise.</returns>
        public bool InterpretInput(string text) {
            text = _endNewlinePattern.Replace(text, "");
            bool isEmptyStatement = (text.Length == 0);
            SourceCodeKind kind = SourceCodeKind.InteractiveCode;
            if (_buffer != null) {
                if (text.TrimStart().StartsWith("#")) {
                    return false;
                }
                _buffer.AppendLine(text);
                text = _buffer.ToString();
                if (isEmptyStatement) {
                    kind = SourceCodeKind.Statements; // an empty line ends a compound statement; as interactive code it never completes
                }
            }
            else {
                if (_newlinePattern.IsMatch(text)) {
                    kind = SourceCodeKind.Statements;
                }
            }
            if (text.Length == 0) {
                return true;
            }
            if (IsExitCommand(text)) {
                _buffer = null;
                throw new ScriptingExitException();
            }
            bool isCompleteStatement, isInvalidStatement;
            try {
                isInvalidStatement = false;
                ScriptSource source = null;
                source = _scriptEngine.CreateScriptSourceFromString(text, kind);
                ScriptCodeParseResult props = source.GetCodeProperties(_compilerOptions);
                switch (props) {
                    case ScriptCodeParseResult.Empty:
                        isCompleteStatement = isEmptyStatement;
                        break;
                    case ScriptCodeParseResult.IncompleteStatement:
                        isCompleteStatement = false;
                        break;
                    default:
                        isCompleteStatement = true;
                        isInvalidStatement = (props == ScriptCodeParseResult.Invalid);
                        break;
                }
                if (isCompleteStatement) {
                    _buffer = null;
                    // An invalid statement is compiled as well, so that its syntax error is reported.
                    ExecuteScriptSource(_mainScriptScope, source);
                }
                else {
                    if (_buffer == null) {
                        _buffer = new StringBuilder();
                        _buffer.AppendLine(text);
                    }
                }
            }
            catch (SystemExitException) {
                _buffer = null;
                throw new ScriptingExitException();
            }
            catch (Exception e) {
                _buffer = null;
                throw CreateScriptingException(e, null);
            }
            return isCompleteStatement;
        }

        /// <summary>
        /// Hides the specified defined symbol.  Users will not see the specified name.
        /// </summary>
        /// <param name="name">The name to hide.</param>
        public void HideDefinedSymbol(string name) {
            _hiddenSymbols.Add(name);
        }

        /// <summary>
        /// Sets the stream to be used for standard error.  Does not guarantee that manually specified variables and
        /// streams that have been previously set as standard error will not be used.  The caller is responsible for
        /// closing the stream.
        /// </summary>
        /// <param name="stream">The new stream to be used for standard error.</param>
        public void SetStandardError(Stream stream) {
            _scriptEngine.Runtime.IO.SetErrorOutput(stream, ASCIIEncoding.Default);
        }

        /// <summary>
        /// Sets the stream to be used for standard input.  Does not guarantee that manually specified variables and
        /// streams that have been previously set as standard input will not be used.  The caller is responsible for
        /// closing the stream.
        ///  <param name="stream">The new stream to be used for standard input.</param>
        /// </summary>
        public void SetStandardInput(Stream stream) {
            _scriptEngine.Runtime.IO.SetInput(stream, ASCIIEncoding.Default);
        }

        /// <summary>
        /// Sets the stream to be used for standard output.  Does not guarantee that manually specified variables and
        /// streams that have been previously set as standard output will not be used.  The caller is responsible for
        /// closing the stream.
        /// </summary>
        /// <param name="stream"> The new stream to be used for standard output.</param>
        public void SetStandardOutput(Stream stream) {
            _scriptEngine.Runtime.IO.SetOutput(stream, ASCIIEncoding.Default);
        }

        public object CreateInstance(PythonType pyType)
        {
            return _scriptEngine.Operations.CreateInstance(pyType);
        }

        // Private methods ///////////////////////
        private bool CheckForDebugMode() {
            string SCRIPT_DEBUG_ENVIRONMENT_VARIABLE_NAME = "PRIREZA_SCRIPT_DEBUG";
            string debugStr = System.Environment.GetEnvironmentVariable(SCRIPT_DEBUG_ENVIRONMENT_VARIABLE_NAME);
            string[] disableStrings = new string[] { "false", "False", "0" };
            if (debugStr != null && !disableStrings.Contains(debugStr))
                return true;
            return false;
        }

        private void CreateIronPythonEngine() {
            IDictionary<string, object> options = new Dictionary<string, object>();
            options["Debug"] = CheckForDebugMode();
            options["LightweightScopes"] = true;
            _scriptEngine = Python.CreateEngine(options);
            _pythonContext = (PythonContext)HostingHelpers.GetLanguageContext(_scriptEngine);
            _pythonContext.BuiltinModuleDict["__scriptingEngine__"] = this;

            LoadStandardAssemblies();
            Utils.AddStandardPathsToPythonPath(_scriptEngine);
            string exePath = NGDesktop.GetExeDirectory();
            Utils.AddToIronPythonPath(_scriptEngine, Path.Combine(Path.Combine(exePath, "PythonFiles"), "PluginCoreDotNet"));
            CreateMainModule();
            try
            {
                _scriptEngine.ImportModule("__pluginCoreInternals__");
            }
            catch (Exception e)
            {
                NGDesktop.AddErrorMessage(e, "Scripting Engine Initialization");
            }
        }

        private void CreateMainModule() {
            string name = "__main__";
            ModuleContext modCtx = new ModuleContext(new PythonDictionary(), _pythonContext);
            modCtx.Features = ModuleOptions.ShowClsMethods;
            modCtx.Globals["__builtins__"] = _pythonContext.BuiltinModuleInstance;
            modCtx.Globals["__doc__"] = null;
            modCtx.Globals["__name__"] = name;

            _pythonContext.PublishModule(name, modCtx.Module);

            _mainScriptScope = HostingHelpers.CreateScriptScope(_scriptEngine, modCtx.GlobalScope);
            _compilerOptions = (PythonCompilerOptions)_pythonContext.GetCompilerOptions(modCtx.GlobalScope);
            _compilerOptions.ModuleName = name;
        }

        private ScriptingException CreateScriptingException(Exception ex, string fileInfo) {
            string exStackTrace = ex.StackTrace;

            // Unwrap TargetInvocationExceptions that can be thrown when calling methods through reflection
            if ((ex is TargetInvocationException) && (ex.InnerException != null)) {
                exStackTrace = ex.StackTrace;
                ex = ex.InnerException;
            }

            // Format the exception to beautify it for the view
            string formattedException = FormatException(ex);
            string userMessage;
            if (ex is SyntaxErrorException) {
                userMessage = formattedException;
                string[] lines = _newlinePattern.Split(formattedException);
                // For syntax error traceback, we actually only want the last two lines, 
                // so filter that out.
                if (lines[0].StartsWith("Traceback ")) {
                    int startLine = 1;
                    for(; startLine<lines.Length && lines[startLine].StartsWith("  File "); startLine++) ;
                    if (startLine < lines.Length) {
                        string[] newLines = new string[lines.Length - startLine];
                        Array.ConstrainedCopy(lines, startLine, newLines, 0, lines.Length - startLine);
                        userMessage = string.Join(Environment.NewLine, newLines);
                    }
                }
            }
            else {
                userMessage = String.Format("{0}: {1}", ex.GetType().Name, ex.Message);
            }
            userMessage = userMessage.Replace("ADispatchWrapper", "IDispatch");
            if (!string.IsNullOrEmpty(fileInfo)) {
                userMessage += Environment.NewLine + fileInfo;
            }
            exStackTrace = formattedException + Environment.NewLine + exStackTrace;
            return new ScriptingException(userMessage, ex, exStackTrace);
        }

        private void ExecuteScriptSource(ScriptScope scope, ScriptSource source) {
            CompiledCode cc = source.Compile(_compilerOptions);
            cc.Execute(scope);
        }

        private static string GetIronPythonVersion() {
            System.Version vers = typeof(PythonContext).Assembly.GetName().Version;
            return String.Format("{0}.{1}", vers.Major, vers.Minor);
        }

        private bool IsExitCommand(string text) {
            return (text == "exit" || text == "quit");
        }

        private void LoadStandardAssemblies() {
            _scriptEngine.Runtime.LoadAssembly(typeof(String).Assembly);
            _scriptEngine.Runtime.LoadAssembly(typeof(Debug).Assembly);

            Dictionary<String, int> assyNames = new Dictionary<string, int>();
            foreach (Assembly assy in AppDomain.CurrentDomain.GetAssemblies()) {
                if (assy.GetName().Name.Contains("Melmedex.Prireza")) {
                    assyNames[assy.GetName().Name] = 1;
                    LoadAssembly(assy);
                    LoadReferencedAssemblies(assy.GetReferencedAssemblies(), assyNames);
                }
            }
        }

        private void LoadReferencedAssemblies(AssemblyName[] refNames, Dictionary<string, int> loadedAssy) {
            foreach (AssemblyName refName in refNames) {
                if (refName.Name.Contains("Melmedex.Prireza") && !loadedAssy.ContainsKey(refName.Name)) {
                    Assembly refAssy = LoadAssembly(refName.Name);
                    if (refAssy != null) {
                        loadedAssy[refName.Name] = 1;
                        LoadReferencedAssemblies(refAssy.GetReferencedAssemblies(), loadedAssy);
                    }
                }
            }
        }
    }

    /// <summary>
    /// Default anti-customizer for Python scripting engines.
    /// </summary>
    class DefaultScriptEngineCustomizer : IScriptEngineImplCustomizer {
        /// <summary>
        /// Does not customize the scope for running lifecycle scripts.
        /// </summary>
        /// <param name="fileName">The full path to the scripts being run.</param>
        /// <param name="mainScope">The currently active script scoper.</param>
        /// <param name="engine">The Python interpreter.</param>
        /// <returns>The unmodified, currently active script scope.</returns>
        public ScriptScope CustomizeScopeForFile(string fileName, ScriptScope mainScope, ScriptEngine engine) {
            return mainScope;
        }

        /// <summary>
        /// Does nothing.
        /// </summary>
        /// <param name="fileName">The full path to the scripts being run.</param>
        /// <param name="customizedScope">The previously customized script scope.</param>
        public void DisposeCustomizedScopeForFile(string fileName, ScriptScope customizedScope) {
        }
    }
}
