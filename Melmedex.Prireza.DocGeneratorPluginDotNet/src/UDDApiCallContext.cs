/*
 * Attaches the host application and design COM dispatch pointers to a plug-in extension for the
 * length of one call. The constructor opens a separate COM object scope for each nonzero pointer,
 * wraps its handle in an ADispatchWrapper and hands it to the extension. Dispose releases the
 * scopes that were opened and clears both contexts, so it must run once the call ends.
 */
using System;
using Melmedex.Prireza.PluginCoreDotNet.Util;
using Melmedex.Prireza.CoreCOMScripting.COM;
using Melmedex.Prireza.CoreCOMScripting.Util;

namespace Melmedex.Prireza.DocGeneratorPluginDotNet.DocGenerator
 {
     class UDDApiCallContext : IDisposable
     {       
         Melmedex.Prireza.DocGeneratorPluginDotNet.DocGenerator.API.Interfaces.IUDDPluginExtension m_uddExt;
         public static UDDApiCallContext ScopeContext(System.UInt64 appctxDispatchPtr, System.UInt64 designctxDispatchPtr, API.Interfaces.IUDDPluginExtension ext)
         {
             return new UDDApiCallContext(appctxDispatchPtr, designctxDispatchPtr, ext);
         }

         /// <summary>
         /// -1 marks a scope that was never opened, so Dispose skips releasing it.
         /// </summary>
         int m_comAppScopeID = -1;
         int m_comDesignScopeID = -1;
         public UDDApiCallContext(System.UInt64 appctxDispatchPtr, System.UInt64 designctxDispatchPtr, API.Interfaces.IUDDPluginExtension ext)
         {
             m_uddExt = ext;
             // A context left over from an earlier call is only logged, and the new wrapper
             // replaces it only when that pointer is nonzero.
             if (ext.GetUDDAppContext() != null || ext.GetUDDDesignContext() != null)
                 NGDesktop.LogError("UDDApiCallContext created when there is already an active context!!");

             if (appctxDispatchPtr != 0)
             {
                 m_comAppScopeID = COMUtil.PInvokeProxyAPI.CreateNewCOMObjectScope();
                 int appDispatchID = COMUtil.PInvokeProxyAPI.GetHandleForIDispatch(m_comAppScopeID, appctxDispatchPtr, true);
                 m_uddExt.SetAppContext(new ADispatchWrapper(m_comAppScopeID, appDispatchID, COMUtil.PInvokeProxyAPI));
             }

             if (designctxDispatchPtr != 0)
             {
                 m_comDesignScopeID = COMUtil.PInvokeProxyAPI.CreateNewCOMObjectScope();
                 int designDispatchID = COMUtil.PInvokeProxyAPI.GetHandleForIDispatch(m_comDesignScopeID, designctxDispatchPtr, true);
                 m_uddExt.SetDesignContext(new ADispatchWrapper(m_comDesignScopeID, designDispatchID, COMUtil.PInvokeProxyAPI));
             }
         }

         public void Dispose()
         {
             if (m_comAppScopeID != -1)
                 COMUtil.PInvokeProxyAPI.ReleaseCOMObjectScope(m_comAppScopeID);
             if (m_comDesignScopeID != -1)
                 COMUtil.PInvokeProxyAPI.ReleaseCOMObjectScope(m_comDesignScopeID);
             // Both contexts are cleared even when a pointer was zero and no scope was opened for
             // it.
             m_uddExt.SetAppContext(null);
             m_uddExt.SetDesignContext(null); 
             m_comAppScopeID = -1; m_comDesignScopeID = -1;
             m_uddExt = null;
         }
     }
 }
