/*
 * Builds a per-file script scope by copying the main scope's variables, leaving out COM wrapper
 * objects, and then binding new desktop and application wrappers made in a freshly created COM
 * object scope. DisposeCustomizedScopeForFile reads the scope id back from the _scopeID variable
 * and releases that COM scope. The two calls therefore pair up: one per file, creation first.
 */
using System;
using System.Collections.Generic;

using Melmedex.Prireza.PluginCoreDotNet.Scripting;
using Melmedex.Prireza.PluginCoreDotNet.Util;

using Microsoft.Scripting.Hosting;

namespace Melmedex.Prireza.DesktopPlugin
{
	class DesktopScriptImplCustomizer : IScriptEngineImplCustomizer
	{
		#region IScriptEngineImplCustomizer Members

		public ScriptScope CustomizeScopeForFile(string fileName, ScriptScope mainScope, ScriptEngine engine)
		{
			ScriptScope newScope = engine.CreateScope();
			foreach (KeyValuePair<String, Object> kvp in mainScope.GetItems())
			{
				// Wrappers in the main scope carry the main scope's id. They are replaced below by
				// wrappers created with the new scope id.
				if (!(kvp.Value is Melmedex.Prireza.CoreCOMScripting.COM.ADispatchWrapper))  // make sure we dn't copy these into this new scope
				{
					newScope.SetVariable(kvp.Key, kvp.Value);
				}
			}

			int dispScopeID = Melmedex.Prireza.CoreCOMScripting.Util.COMUtil.PInvokeProxyAPI.CreateNewCOMObjectScope();
			newScope.SetVariable(Names.kDefaultODesktopName, Melmedex.Prireza.DesktopPlugin.COM.COMDesktopUtil.GetDesktopIDispatch(dispScopeID));
			newScope.SetVariable(Names.kDefaultOAppName, Melmedex.Prireza.DesktopPlugin.COM.COMDesktopUtil.GetProductIDispatch(dispScopeID));
			newScope.SetVariable(Names.kScopeID, dispScopeID);

            NGDesktop.LogDebug("Creating new scope for script execution in " + fileName + "\n");
			return newScope;
		}

		public void DisposeCustomizedScopeForFile(string fileName, ScriptScope scopeForCleanup)
		{
			// Only the COM scope is released. The scope's other variables are left as they are.
			int dispScopeID = scopeForCleanup.GetVariable<int>(Names.kScopeID);
			Melmedex.Prireza.CoreCOMScripting.Util.COMUtil.PInvokeProxyAPI.ReleaseCOMObjectScope(dispScopeID);
            NGDesktop.LogDebug("Releasing all COM objects created while executing " + fileName + "\n");
		}

		#endregion
	}
}
