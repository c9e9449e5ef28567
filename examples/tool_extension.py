# An example tool extension for the Desktop plug-in: the host executes it with an argument.
from Melmedex.Prireza.PluginCoreDotNet.Interfaces import IPluginExtension
from Melmedex.Prireza.DesktopPlugin.DesktopToolPlugin import IToolPlugin
from Melmedex.Prireza.DesktopPlugin.Api import Desktop
from Melmedex.Prireza.PluginCoreDotNet.Util import NGDesktop


class ToolExtension(IPluginExtension, IToolPlugin):
    def GetDescription(self):
        return "Example tool: runs a desktop command named by its argument"

    def Execute(self, argument):
        ok = Desktop.RunDesktopCommand(argument, Desktop.EScriptType.ST_VisualBasic)
        NGDesktop.AddInfoMessage("%s ran %s: %s" % (Desktop.GetApplicationName(), argument, ok))
        return ok
