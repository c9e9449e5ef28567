"""Internals of the Desktop plug-in: imported by every DesktopPythonScriptingEngine."""
import builtins


def printheader():
    """Prints the banner of the IronPython command window."""
    print(__scriptingEngine__.VersionString)
    print('Scripting the desktop through oDesktop. "exit" closes the window; "!command" runs a system command.')


# The command window calls printheader() in __main__.
builtins.printheader = printheader
