using System;
using Melmedex.Prireza.PluginCoreDotNet.Scripting;


namespace Melmedex.Prireza.PluginCoreDotNet.Interfaces 
{
	/// <summary>
    /// The standard interface for a <see cref="IPlugin">plugin</see>.  Implement this interface to create a plugin.  A DLL containing such plugin implementations may be loaded at run-time by the plugin core when executing a computational task.  Every plugin must at a minimum implement the needed method to connect its proxy bridge through this interface.
	/// </summary>
	public interface IPlugin {
	
		/// <summary>
        /// This method is called by the plugin evaluator framework and must be implemented in order to create an interface (bridge) between any proxy code paths and the evaluator interface or the equivalent extension script interface.
		/// </summary>
		/// <returns>true iff the bridging operation is successful</returns>
		/// <remarks>
		/// This routine is later called by the caller's plugin evaluator as a part of its configuration mechanism such that
		/// appropriate parameters may be passed to the plugin authoring framework to generate an appropriate
		/// bridge for that plugin type. The bridge is capable of providing interoperability between an evaluator and a plugin
		/// written in another language or access type, e.g., a legacy evaluator.
		/// </remarks>
		Boolean SetupProxyBridge();
		
        /// <summary>
        /// This method is called by the plugin evaluator framework and must be implemented in order to create an interface (bridge) between the main engine IronPython interface and the invoking context IronPython interface when invoking an extension script on demand.
        /// </summary>
        /// <param name="scriptEngine">Script engine to customize for extension script execution.</param>
        /// <param name="scriptPath">Full path to extension script file.</param> 
        /// <remarks>
        /// Typically, null is passed for scriptPath parameter indicating that the default customization logic for the extension script case will be applied.
        /// </remarks>
        void CustomizeEngineForExtensionScriptExecution(IScriptingEngine scriptEngine, String scriptPath);

        /// <summary>
        /// Returns the name of the IronPython subclass that provides the implementation for the extension script interface using a fully qualified Python namespace class name.  This provides support for writing extension scripts using an object-oriented paradigm.
        /// </summary>
        /// <returns>Fully-qualified Python namespace name of the extension script class implementation.</returns>
        String GetExtensionScriptClassName();

        /// <summary>
        /// Returns the <see cref="PluginCoreDotNet.Scripting.IPermanentScriptingEngineContext">PermanentScriptingEngineContext</see> instance associated with this plugin.
        /// </summary>
        /// <returns>The <see cref="PluginCoreDotNet.Scripting.IPermanentScriptingEngineContext">PermanentScriptingEngineContext</see> instance associated with this plugin, or null if none.</returns>
        IPermanentScriptingEngineContext GetPermanentScriptEngineContext();

        /// <summary>
        /// Returns the <see cref="PluginCoreDotNet.Scripting.IScriptingEngineContext">ScriptingEngineContext</see> instance associated with this plugin.
        /// </summary>
        /// <returns>The <see cref="PluginCoreDotNet.Scripting.IScriptingEngineContext">ScriptingEngineContext</see> instance associated with this plugin, or null if none.</returns>
        IScriptingEngineContext GetScriptEngineContext();
	}
}
