# An example script for the scheduler plug-in: the host hands it ScriptArgument, a length with its unit.
from Melmedex.Prireza.PluginCoreDotNet.Util import NGCoreApi, NGDesktop



ok, value, unit = NGCoreApi.ParseNumberAsDouble(ScriptArgument, 0.0)
si = NGCoreApi.ToSI(unit, value)
NGDesktop.AddInfoMessage("%s is %g %s = %g m = %g mil" % (ScriptArgument, value, unit, si, NGCoreApi.FromSI("mil", si)))
