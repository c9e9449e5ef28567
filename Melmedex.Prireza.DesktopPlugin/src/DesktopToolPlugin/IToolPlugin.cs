using Melmedex.Prireza.PluginCoreDotNet.Interfaces;

namespace Melmedex.Prireza.DesktopPlugin.DesktopToolPlugin
{
    /// <summary>
    /// All External Tool Plugins need to inherit from this interface
    /// </summary>
    public interface IToolPlugin : IPlugin
    {
        bool Execute(string argument);
    }
}
