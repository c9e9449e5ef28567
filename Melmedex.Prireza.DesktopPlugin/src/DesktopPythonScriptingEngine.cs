/*
 * A Python engine that, on construction, loads this assembly and the Windows Forms assembly, adds
 * the PythonFiles/DesktopPlugin folder under the executable directory to its module search path,
 * and imports __desktopInternals__. AttachToDesktop opens a COM object scope and defines the
 * desktop object, the application object and _scopeID as globals. DetachFromDesktop disposes both
 * wrappers, releases that scope and removes the globals. The connected flag makes a repeated
 * attach or detach do nothing.
 */
using System.IO;
using System.Reflection;
using System.Windows.Forms;

using Melmedex.Prireza.PluginCoreDotNet.Scripting;
using Melmedex.Prireza.PluginCoreDotNet.Util;

using Melmedex.Prireza.CoreCOMScripting.Util;
using Melmedex.Prireza.CoreCOMScripting.COM;
using Melmedex.Prireza.DesktopPlugin.COM;

namespace Melmedex.Prireza.DesktopPlugin
{
	public class DesktopPythonScriptingEngine : PythonScriptingEngine
	{
		private bool _bIsConnectedToDesktop = false;

		private ADispatchWrapper m_desktopIDispatch = null;
		private ADispatchWrapper m_productIDispatch = null;

		/// <summary>
		/// Holds the COM scope id between attach and detach, and -1 while detached.
		/// </summary>
		int mCOMScopeID = -1;

		public DesktopPythonScriptingEngine() : base(new DesktopScriptImplCustomizer())
		{
			base.LoadAssembly(Assembly.GetExecutingAssembly());
			base.LoadAssembly(typeof(Form).Assembly);

			// setup path
			string exeDir = NGDesktop.GetExeDirectory();
			base.AddPythonSearchPath(Path.Combine(Path.Combine(exeDir, "PythonFiles"), "DesktopPlugin"));

			// import "control" module that contains method(s) that are defined in Python.
			base.ImportPythonModule("__desktopInternals__");
		}

		public int ScopeID
		{
			get { return mCOMScopeID; }
		}

		public void AttachToDesktop()
		{
			if (!_bIsConnectedToDesktop)
			{
				// re-fetch proper Server instance (CoreCOMScripting.Util.COMUtil.PInvokeProxyAPI)
				mCOMScopeID = Melmedex.Prireza.CoreCOMScripting.Util.COMUtil.PInvokeProxyAPI.CreateNewCOMObjectScope();
				// The flag is set before the wrappers are fetched, so a second attach is skipped
				// even if fetching throws.
				_bIsConnectedToDesktop = true;

				m_desktopIDispatch = COMDesktopUtil.GetDesktopIDispatch(mCOMScopeID);
				m_productIDispatch = COMDesktopUtil.GetProductIDispatch(mCOMScopeID);

				this.DefineGlobal("oDesktop", m_desktopIDispatch);
				this.DefineGlobal("oPrirezaApplication", m_productIDispatch);
				this.DefineGlobal("_scopeID", mCOMScopeID);
			}
		}
		
		public void DetachFromDesktop()
		{
			if (_bIsConnectedToDesktop)
			{
				_bIsConnectedToDesktop = false;
				// A wrapper is missing when fetching it failed during attach; the scope is released all the same.
				if (m_desktopIDispatch != null)
					m_desktopIDispatch.Dispose();
				if (m_productIDispatch != null)
					m_productIDispatch.Dispose();
				m_productIDispatch = null;
				m_desktopIDispatch = null;
				// The id to release is the one attach created, whatever a script has since put in the
				// _scopeID global, which is removed after the release.
				Melmedex.Prireza.CoreCOMScripting.Util.COMUtil.PInvokeProxyAPI.ReleaseCOMObjectScope(mCOMScopeID);
				this.UndefineGlobal("oDesktop");
				this.UndefineGlobal("oPrirezaApplication");
				this.UndefineGlobal("_scopeID");
				mCOMScopeID = -1;
			}
		}
	}
}
