namespace Melmedex.Prireza.PluginCoreDotNet.Interfaces
{
    /// <summary>
    /// Interface for managed class to work for plugin wizard dialog.
    /// </summary>
    public abstract class IPluginExtension
    {
        /// <summary>
        /// Return a string described the function of the plugin
        /// </summary>
        public abstract string GetDescription();
    }
}
