using System;
using System.Collections.Generic;
using System.Reflection;
using System.IO;
using Microsoft.Scripting.Hosting;

using Melmedex.Prireza.CoreDotNet.Services;

using IronPython.Runtime.Types;

namespace Melmedex.Prireza.PluginCoreDotNet.Scripting
{
    /// <summary>
    /// Defines a scripting execution engine that hosts an arbitrary language and is capable of modifying a part or all of its
    /// execution environment on demand.
    /// </summary>
    public interface IScriptingEngine
    {
		/// <summary>
		/// The prompt shown when further input is needed to complete a statement.
		/// </summary>
		String ContinuationPrompt
		{
			get;
		}

		/// <summary>
		/// The prompt shown when awaiting a new statement.
		/// </summary>
		String Prompt
		{
			get;
		}

		/// <summary>
		/// Version description of this ScriptingEngine.
		/// </summary>
		String VersionString
		{
			get;
		}

		/// <summary>
		/// Clears the current input operation.
		/// </summary>
		void ClearInput();
	
		/// <summary>
		/// Converts an engine-independent object to its equivalent engine-specific implementation.
		/// </summary>
		/// <param name="obj">The object to convert.</param>
		/// <returns>The converted object.</returns>
		Object ConvertToLanguageType( Object obj );
		
		/// <summary>
		/// Executes the text expression contained in scriptCode in the context of this ScriptingEngine.
		/// </summary>
		/// <param name="scriptCode">Script expression to be executed</param>
		void Execute( String scriptCode );
		
		/// <summary>
		/// Executes the file in the context of this ScriptingEngine.
		/// </summary>
		/// <param name="fileName">File that contains executable script content</param>
		void ExecuteFile( String fileName );

		/// <summary>
		/// Formats an exception raised by this ScriptingEngine for display.
		/// </summary>
		/// <param name="e">The exception to format.</param>
		/// <returns>The formatted exception text.</returns>
		String FormatException( Exception e );

		/// <summary>
		/// Interprets a line of interactive input in the context of this ScriptingEngine.
		/// </summary>
		/// <param name="text">The input text.</param>
		/// <returns>The result of interpreting the input.</returns>
		Boolean InterpretInput( String text );

		/// <summary>
		/// Gets the symbols defined on the named object.
		/// </summary>
		/// <param name="objectName">The name of the object to inspect.</param>
		/// <returns>The list of defined symbol names.</returns>
		IList<String> GetDefinedSymbols( String objectName );
		
		/// <summary>
		/// Sets the standard error stream to the specified stream.
		/// </summary>
		/// <param name="stderr">The new standard error stream.</param>
		void SetStandardError( Stream stderr );
		
		/// <summary>
		/// Sets the standard input stream to the specified stream.
		/// </summary>
		/// <param name="stdin">The new standard input stream.</param>
		void SetStandardInput( Stream stdin );
		
		/// <summary>
		/// Sets the standard output stream to the specified stream.
		/// </summary>
		/// <param name="stdout">The new standard output stream.</param>
		void SetStandardOutput( Stream stdout );
		
		/// <summary>
		/// Gets a named global from this ScriptingEngine.
		/// </summary>
		/// <param name="name">Name of the global that is to be retrieved</param>
		/// <returns>The value of the global as an object of type T</returns>
		T GetGlobal<T>( String name );
		
		/// <summary>
		/// Defines a named global within this ScriptingEngine.
		/// </summary>
		/// <param name="name">The name of the new global in this ScriptingEngine.</param>
		/// <param name="value">The value that the global should be initialized to in this ScriptingEngine.</param>
		void DefineGlobal( String name, Object value );
		
		/// <summary>
		/// Undefines a named global within this ScriptingEngine.
		/// </summary>
		/// <param name="name">The name of the global in this ScriptingEngine that should be delete.</param>
		void UndefineGlobal( String name );
		
		/// <summary>
		/// Defines a named built-in within this ScriptingEngine.
		/// </summary>
		/// <param name="name">The name of the new built-in in this ScriptingEngine.</param>
		/// <param name="value">The value that the built-in should be initialized to in this ScriptingEngine.</param>
		void DefineBuiltin( String name, Object value );
		
		/// <summary>
		/// Undefines a named built-in within this ScriptingEngine.
		/// </summary>
		/// <param name="name">The name of the built-in in this ScriptingEngine that should be deleted.</param>
		void UndefineBuiltin( String name );
		
		/// <summary>
		/// Loads a previously loaded .NET assembly into this ScriptingEngine.
		/// </summary>
		/// <param name="assy">The .NET <see cref="Assembly"/> reference to the assembly to load into this ScriptingEngine.</param>
		void LoadAssembly( Assembly assy );

        /// <summary>
        /// Loads a .NET assembly from a file path into this ScriptingEngine's execution context.
        /// </summary>
        /// <param name="assemblyPathOrName">The path to the .NET assembly on disk to load</param>
        Assembly LoadAssembly(String assemblyPathOrName);

        /// <summary>
        /// Manually augments the search path of the underlying IronPython implementation to
        /// include one or more additional directories in which to find Python script sources or byte-compiled Python modules.
        /// </summary>
        /// <param name="path">The path of the directory to add to the list of directories that the IronPython engine searches</param>
        void AddPythonSearchPath(String path);

        /// <summary>
        /// Attempts to import a fully-qualified Python module into the declaration scope of this <see cref="IScriptingEngine">scripting engine</see>.
        /// </summary>
        /// <param name="moduleName">The name of the fully-qualified Python module to import into the declaration scope of this engine</param>
        void ImportPythonModule(String moduleName);

        /// <summary>
        /// Convenience method to facilitate the creation of an instance of a Python type.
        /// </summary>
        /// <param name="pyType">An IronPython <see cref="PythonType"/> for which instances are to be created</param>
        /// <returns>The newly created instance</returns>
        Object CreateInstance(PythonType pyType);
    }
    
    /// <summary>
    /// Defines a context in which a <see cref="IScriptingEngine">scripting engine</see> may operate.  A context
    /// must be disposed of by calling its Dispose() method when it is no longer needed in order to free up
    /// any resources it has tied up.
    /// </summary>
    public interface IScriptingEngineContext : IDisposable
    {
        /// <summary>
        /// The <see cref="IScriptingEngine">scripting engine</see> associated with this context
        /// </summary>
        IScriptingEngine Engine
        {
            get;
        }
    }
    
    /// <summary>
    /// Represents a <see cref="IScriptingEngineContext">ScriptingEngineContext</see> retained by Plugin Core instance for convenience.
    /// </summary>
    public interface IPermanentScriptingEngineContext
    {
        /// <summary>
        /// The <see cref="IScriptingEngine">scripting engine</see> associated with this context.
        /// </summary>
        IScriptingEngine Engine
        {
            get;
        }

		/// <summary>
		/// Executes the text expression contained in scriptText in the context of this ScriptingEngine context and returns the value of the specified return variable as marshalled
        /// content in the form "type:value".
		/// </summary>
		/// <param name="scriptText">Script expression to be executed</param>
        /// <param name="returnVariableName">Name of variable whose evaluated value in the context of script execution is to be returned</param>
        /// <returns>String representing the marshalled value of the return variable requested, or an empty string to indicate an unsupported type</returns>
        String ExecuteScriptTextAndReturnMarshalledValue(String scriptText, String returnVariableName);
    }

    /// <summary>
    /// Provides an interface by which the concrete implementation of a scripting engine can tweak the detailed implementation of
    /// its operating environment on demand and still retain the same semantics of local file execution.
    /// </summary>
    public interface IScriptEngineImplCustomizer
    {
        /// <summary>
        /// Customizes the global/local script execution scope for a specific file, given file name, the main persistent scope in which the engine
        /// will execute all of its subsequent global/local scripts, and a handle to the engine itself.
        /// </summary>
        /// <param name="fileName">Name of the file that is to be executed in the customized scope on demand</param>
        /// <param name="mainScope">Main persistent scope in which all subsequent script executions of all files will take place</param>
        /// <param name="engine">Handle the IronPython <see cref="ScriptEngine"/> within this interface</param>
        /// <returns>A <see cref="ScriptScope"/> modified to suit the needs of a specific file beyond the extent of the main settings standard to all files</returns>
        ScriptScope CustomizeScopeForFile(String fileName, ScriptScope mainScope, ScriptEngine engine);
        
        /// <summary>
        /// Releases an internally held customized scope when it is no longer needed by deallocating any resources consumed
        /// by the implementation of that scope, which may potentially include deallocation of any objects held within that scope.
        /// </summary>
        /// <param name="fileName">Name of the file that was executed for this scope</param>
        /// <param name="customizedScope">Previously allocated customized scope that is to be released</param>
        void DisposeCustomizedScopeForFile(String fileName, ScriptScope customizedScope);
    }
}
