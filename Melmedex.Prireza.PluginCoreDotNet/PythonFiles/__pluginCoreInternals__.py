"""Internals of the plug-in core: imported by every new PythonScriptingEngine before any script runs."""
import clr
