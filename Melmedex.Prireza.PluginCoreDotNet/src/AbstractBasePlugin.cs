using Melmedex.Prireza.PluginCoreDotNet.Interfaces;
using Melmedex.Prireza.PluginCoreDotNet.Scripting;

namespace Melmedex.Prireza.PluginCoreDotNet
{
    /// <summary>
    /// Abstract class used in UI plugins to provide a default implementation of IPlugin.
    /// </summary>
    public abstract class AbstractBasePlugin : IPlugin
    {
        #region IPlugin Members
        /// <summary>
        /// Called to let the plugin setup proxy bridge to do RPC.
        /// </summary>
        /// <returns>return true if succeed.</returns>
        public abstract bool SetupProxyBridge();

        /// <summary>
        /// Called to create the CS interface between the C# application and the script files.
        /// </summary>
        /// <returns>IScriptingEngineContext.</returns>
        public virtual IScriptingEngineContext GetScriptEngineContext()
        {
            return null;
        }
        /// <summary>
        /// Called to create the permanent CS interface between the C# application and the script files.
        /// </summary>
        /// <returns>IPermanentScriptingEngineContext.</returns>
        public virtual IPermanentScriptingEngineContext GetPermanentScriptEngineContext()
        {
            return null;
        }
        /// <summary>
        /// Called to customize the script engine before an extension script is executed.
        /// </summary>
        /// <param name="scriptEngine">The script engine.</param>
        /// <param name="scriptPath">The script path.</param>
        public virtual void CustomizeEngineForExtensionScriptExecution(IScriptingEngine scriptEngine, string scriptPath)
        {
        }
        /// <summary>
        /// Called to return a script class.  When set,
        /// these functions will be part of the main script, with the same name, and that script
        /// will be executed instead of the main script.
        /// </summary>
        /// <returns>The name of the custom script class</returns>
        public abstract string GetExtensionScriptClassName();
        #endregion
    }
}
