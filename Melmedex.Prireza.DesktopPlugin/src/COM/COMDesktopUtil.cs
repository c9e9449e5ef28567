/*
 * Turns the integer dispatch ids that PluginLanguageServicesInvoker returns for a given COM object
 * scope into ADispatchWrapper objects, one for the desktop and one for the application. Both
 * methods pass the same scope id to the invoker and to the wrapper, together with the shared
 * PInvokeProxyAPI, so each wrapper is tied to the scope it came from. Callers such as the engine's
 * attach step and the per-file scope customizer create the scope first and release it afterwards,
 * which ends the wrappers' use.
 */
using System;

using Melmedex.Prireza.DesktopPlugin.Api.Impl;

using Melmedex.Prireza.CoreCOMScripting.Util;
using Melmedex.Prireza.CoreCOMScripting.COM;

namespace Melmedex.Prireza.DesktopPlugin.COM
{
	class COMDesktopUtil
	{
		/// <summary>
		/// This method returns the ADispatchWrapper (IDispatch-object) for the desktop app instance
		/// under an existing script scope.
		/// Note that the IDispatch wrapper object is a client value and the contents of this may be changed or the object may be destructed by a
		/// managed code finalizer (~ descructor). This means that the returned Dispatch pointer (IntPtr) should only be used by client code while the wrapper object is alive.
		/// After an invokation of <code>ADispatchWrapper.Dispose()</code> - either by "user" code or finalizer, then this ADispatchWrapper is considered no longer
		///  valid.
		/// </summary>
		/// <param name="scopeID">The script scope within the server proxy's client/COM-object-map that we want to request information from.</param>
		/// <returns>The <c>ADispatchWrapper</c> of the desktop instance.</returns>
		public static ADispatchWrapper GetDesktopIDispatch(int scopeID)
		{
			// The invoker returns an integer id rather than a pointer. The wrapper stores it
			// together with the scope id and the proxy it will call through.
			int pIDispDesktopApp = PluginLanguageServicesInvoker.GetDesktopIDispatchID(scopeID);
			return new ADispatchWrapper(scopeID, pIDispDesktopApp, Melmedex.Prireza.CoreCOMScripting.Util.COMUtil.PInvokeProxyAPI);
		}

		/// <summary>
		/// This method returns the <c>IDispatch</c>-interface for the application of a desktop.
		/// (Note that the IDispatch wrapper object is a client value and the contents of this may be changed or the object may be destructed by a 
		/// managed code finalizer (destructor). This means that the returned Dispatch pointer (IntPtr) should only be used by client code while the wrapper object is alive.
		/// After an invokation of <code>ADispatchWrapper.Dispose()</code> - either by "user" code or finalizer, then this ADispatchWrapper is considered no longer 
		/// valid.
		/// </summary>
		/// <param name="scopeID">The script scope within the server proxy's client/COM-object-map that we want to request information from.</param>
		/// <returns>The <c>ADispatchWrapper</c> of the product instance.</returns>
		public static ADispatchWrapper GetProductIDispatch(int scopeID)
		{
			// Same pattern as the desktop lookup, but it asks the invoker for the application id
			// within the same scope.
			int pIDispApplication = PluginLanguageServicesInvoker.GetApplicationIDispatchID(scopeID);
			return new ADispatchWrapper(scopeID, pIDispApplication, Melmedex.Prireza.CoreCOMScripting.Util.COMUtil.PInvokeProxyAPI);
		}
	}
}
