using Melmedex.Prireza.ModulePluginDotNet.UDO.API.Interfaces;
using Melmedex.Prireza.CoreCOMScripting.Util;
using Melmedex.Prireza.CoreCOMScripting.COM;
using System;

namespace Melmedex.Prireza.ModulePluginDotNet.UDO
{
   /// <summary>
    /// An API call starts and stops a scope for Microsoft COM proxies,
    /// All user code executes within that scope.
    /// To guarantee that the call ends when this object is destroyed, this
    /// object should always be created on the stack.
    /// </summary>
    internal class UDOApiCallContext : IDisposable
    {
        /// <summary>
        /// Helper so we can inline in function params to scope a call.
        /// Note that keeping this object always on the stack accomplishes the scoping.
        /// </summary>
        public static UDOApiCallContext ScopeContext(UInt64 ctxDispatchPtr, IUDOPluginExtension ext)
        {
            return new UDOApiCallContext(ctxDispatchPtr, ext);
        }


        int m_comScopeID=-1;
        IUDOPluginExtension m_udoExt;

        public UDOApiCallContext( UInt64 ctxDispatchPtr, IUDOPluginExtension ext)
        {
            m_udoExt = ext;
            if (ext.GetUDSCommandContext() != null)
            {
                Melmedex.Prireza.PluginCoreDotNet.Util.NGDesktop.LogError("UDOApiCallContext created when there is already an active context!!");
            }
            if (ctxDispatchPtr != 0)
            {
                m_comScopeID = COMUtil.PInvokeProxyAPI.CreateNewCOMObjectScope();
                int scopeCtxHandle = COMUtil.PInvokeProxyAPI.GetHandleForIDispatch(m_comScopeID, ctxDispatchPtr, true);
                m_udoExt.SetCmdContext(new ADispatchWrapper(m_comScopeID, scopeCtxHandle, COMUtil.PInvokeProxyAPI));
            }
        }

        #region IDisposable Members

        public void Dispose()
        {
            if (m_comScopeID != -1)
            {
                COMUtil.PInvokeProxyAPI.ReleaseCOMObjectScope( m_comScopeID );
            }
            m_udoExt.SetCmdContext(null);
            m_comScopeID = -1;
            m_udoExt = null;
        }

        #endregion
    }
}
