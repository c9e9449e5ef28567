/*
 * Wraps the native ModulePlugin entry points for COM object scopes and IDispatch handles behind
 * ICOMProxyAPI. Each public method builds a lambda that calls either the Unicode or the ASCII
 * binding, chosen by MarshalUtil.SupportUnicode, and passes it to
 * CommandWndThreadHandler.ExecuteFunction. When that returns false, the method posts an error
 * through UserMessager. Results leave the lambda through captured locals, and XML text comes back
 * through a ReturnValueCapturer callback. Object handles are plain integers paired with a scope ID
 * from CreateNewCOMObjectScope.
 */
using System;
using System.Runtime.InteropServices;
using Melmedex.Prireza.CoreDotNet.IO;
using Melmedex.Prireza.CoreCOMScripting.Exceptions;
using Melmedex.Prireza.CoreDotNet;
using Melmedex.Prireza.CoreDotNet.Util;
using Melmedex.Prireza.CoreDotNet.Services;

namespace Melmedex.Prireza.CoreCOMScripting.Communication
{
  internal class PInvokeCOMProxyAPI : ICOMProxyAPI
  {

    #region Public API

    /// <summary>
    /// Returns the scope ID produced by native code, or -1 when ExecuteFunction reports failure.
    /// </summary>
    public int CreateNewCOMObjectScope()
    {
      // Read after ExecuteFunction returns, so it keeps -1 unless the lambda assigned it.
      int iret = -1;
      Action f = () =>
      {
        if (MarshalUtil.SupportUnicode)
          iret = UnicodeInterfacer.CreateNewCOMObjectScope();
        else
          iret = AsciiInterfacer.CreateNewCOMObjectScope();
      };
      if (!CommandWndThreadHandler.ExecuteFunction(f))
      {
        UserMessager.AddErrorMessage("Error in CreateNewCOMObjectScope");
        return -1;
      }
      return iret;
    }

    public void ReleaseCOMObjectScope(int scopeID)
    {
      Action f = () =>
      {
        if (MarshalUtil.SupportUnicode)
          UnicodeInterfacer.ReleaseCOMObjectScope(scopeID);
        else
          AsciiInterfacer.ReleaseCOMObjectScope(scopeID);
      };
      // A failed dispatch only posts a message; the void wrappers give the caller no failure
      // signal.
      if (!CommandWndThreadHandler.ExecuteFunction(f))
      {
        UserMessager.AddErrorMessage("Error in ReleaseCOMObjectScope");
      }
    }

    /// <summary>
    /// Turns a raw IDispatch pointer into an integer handle within the given scope.
    /// </summary>
    public int GetHandleForIDispatch(int scopeID, UInt64 dispatchPtr, bool addRef)
    {
      int iret = -1;
      // A zero pointer returns -1 at once, with no native call and no error message.
      if (dispatchPtr == 0)
      {
        return iret;
      }

      Action f = () =>
      {
        if (MarshalUtil.SupportUnicode)
          iret = UnicodeInterfacer.WrapIDispatchGetHandle(scopeID, dispatchPtr, addRef);
        else
          iret = AsciiInterfacer.WrapIDispatchGetHandle(scopeID, dispatchPtr, addRef);
      };
      if (!CommandWndThreadHandler.ExecuteFunction(f))
      {
        UserMessager.AddErrorMessage("Error in GetHandleForIDispatch");
        return -1;
      }
      return iret;

    }

    public int GetIDispatchForProgID(int scopeID, string progID)
    {
      int iret = -1;
      Action f = () =>
      {
        if (MarshalUtil.SupportUnicode)
          iret = UnicodeInterfacer.GetIDispatchAndAddRef(scopeID, progID);
        else
          iret = AsciiInterfacer.GetIDispatchAndAddRef(scopeID, progID);
      };
      if (!CommandWndThreadHandler.ExecuteFunction(f))
      {
        UserMessager.AddErrorMessage("Error in GetIDispatchForProgID");
        return -1;
      }
      return iret;
    }

    /// <summary>
    /// Like AddRef below, this acts on an integer handle within a scope and reports failure only
    /// through UserMessager.
    /// </summary>
    public void ReleaseIDispatch(int scopeID, int iDispatchID)
    {
      Action f = () =>
      {
        if (MarshalUtil.SupportUnicode)
          UnicodeInterfacer.cApi_ReleaseIDispatch(scopeID, iDispatchID);
        else
          AsciiInterfacer.cApi_ReleaseIDispatch(scopeID, iDispatchID);
      };
      if (!CommandWndThreadHandler.ExecuteFunction(f))
      {
        UserMessager.AddErrorMessage("Error in ReleaseIDispatch");
      }
    }

    public void AddRef(int scopeID, int iDispatchID)
    {
      Action f = () =>
      {
        if (MarshalUtil.SupportUnicode)
          UnicodeInterfacer.cApi_AddRef(scopeID, iDispatchID);
        else
          AsciiInterfacer.cApi_AddRef(scopeID, iDispatchID);
      };
      if (!CommandWndThreadHandler.ExecuteFunction(f))
      {
        UserMessager.AddErrorMessage("Error in AddRef");
      }

    }

    /// <summary>
    /// Returns true with the definition XML only when both the dispatch and the native call
    /// succeed; otherwise dispatchInfoXML is null.
    /// </summary>
    public bool GetIDispatchDefinition(int scopeID, int iDispatchID, out string dispatchInfoXML)
    {
      // SetString is handed to native code as its callback, and StringReturnValue is read only
      // after the call reports success.
      ReturnValueCapturer stringCapturer = new ReturnValueCapturer();

      bool bOk = false;
      Action f = () =>
      {
        if (MarshalUtil.SupportUnicode)
          bOk = UnicodeInterfacer.GetIDispatchInfo(scopeID, iDispatchID, stringCapturer.SetString);
        else
          bOk = AsciiInterfacer.GetIDispatchInfo(scopeID, iDispatchID, stringCapturer.SetString);
      };
      // bOk starts false, so a lambda that never ran also counts as failure; both failure causes
      // share one message and yield null.
      if (CommandWndThreadHandler.ExecuteFunction(f) && bOk)
      {
        dispatchInfoXML = stringCapturer.StringReturnValue;
        return true;
      }

      UserMessager.AddErrorMessage("Error in GetIDispatchInfo");
      dispatchInfoXML = null;
      return false;
    }

    /// <summary>
    /// callBlock is turned into text with ToString inside the lambda, so the string sent to native
    /// code is what Block renders at dispatch time.
    /// </summary>
    public bool InvokeIDispatchMethod(int scopeID, int iDispatchID, Block callBlock, out string responseXML)
    {
      ReturnValueCapturer stringCapturer = new ReturnValueCapturer();

      bool bOk = false;
      Action f = () =>
      {
        if (MarshalUtil.SupportUnicode)
          bOk = UnicodeInterfacer.InvokeIDispatchMethod(scopeID, iDispatchID, callBlock.ToString(), stringCapturer.SetString);
        else
          bOk = AsciiInterfacer.InvokeIDispatchMethod(scopeID, iDispatchID, callBlock.ToString(), stringCapturer.SetString);
      };
      // Unlike GetIDispatchDefinition, a native false after a successful dispatch gets its own
      // message, which separates a failed command from a failed dispatch.
      if (CommandWndThreadHandler.ExecuteFunction(f))
      {
        if (bOk)
        {
          responseXML = stringCapturer.StringReturnValue;
          return true;
        }
        else
        {
          UserMessager.AddErrorMessage("Error in command execution");
          responseXML = null;
          return false;
        }

      }

      UserMessager.AddErrorMessage("Error in InvokeIDispatchMethod");
      responseXML = null;
      return false;
    }

    #endregion

    /// <summary>
    /// Strings are marshaled as UTF-16 (LPWStr). Bool parameters and returns use UnmanagedType.U1,
    /// a one-byte value, instead of the default four-byte Win32 BOOL.
    /// </summary>
    private class UnicodeInterfacer
    {
      [DllImport("ModulePlugin", EntryPoint = "ModulePlugin_CreateNewCOMObjectScope")]
      public static extern int CreateNewCOMObjectScope();
      [DllImport("ModulePlugin", EntryPoint = "ModulePlugin_ReleaseCOMObjectScope")]
      public static extern void ReleaseCOMObjectScope(int scopeID);
      [DllImport("ModulePlugin", EntryPoint = "ModulePlugin_GetIDispatchAndAddRef")]
      public static extern int GetIDispatchAndAddRef(int scopeID, [MarshalAs(UnmanagedType.LPWStr)]string progID);
      /// <summary>
      /// The interface pointer crosses as a 64-bit integer, so it fits on both 32-bit and 64-bit
      /// processes.
      /// </summary>
      [DllImport("ModulePlugin", EntryPoint = "ModulePlugin_WrapIDispatchGetHandle")]
      public static extern int WrapIDispatchGetHandle(int scopeID, UInt64 dispatchPtr, [MarshalAs(UnmanagedType.U1)]bool addRef);
      [DllImport("ModulePlugin", EntryPoint = "ModulePlugin_ReleaseIDispatch")]
      public static extern void cApi_ReleaseIDispatch(int scopeID, int IDispatchID);
      [DllImport("ModulePlugin", EntryPoint = "ModulePlugin_AddRef")]
      public static extern void cApi_AddRef(int scopeID, int IDispatchID);



      [DllImport("ModulePlugin", EntryPoint = "ModulePlugin_GetIDispatchInfo")]
      [return: MarshalAs(UnmanagedType.U1)]
      public static extern bool GetIDispatchInfo(int scopeID, int iDispatchHandle, MarshalUtil.SetUnicodeStringReturnValue setInfoXML);

      [DllImport("ModulePlugin", EntryPoint = "ModulePlugin_InvokeIDispatchMethod")]
      [return: MarshalAs(UnmanagedType.U1)]
      public static extern bool InvokeIDispatchMethod(int scopeID, int iDispatchHandle, [MarshalAs(UnmanagedType.LPWStr)]string blockStr, MarshalUtil.SetUnicodeStringReturnValue setResponseXML);

    }

    /// <summary>
    /// Binds the same entry points as UnicodeInterfacer but marshals strings as ANSI (LPStr) and
    /// takes the ASCII callback delegate type; the non-string signatures are identical.
    /// </summary>
    private class AsciiInterfacer
    {
      [DllImport("ModulePlugin", EntryPoint = "ModulePlugin_CreateNewCOMObjectScope")]
      public static extern int CreateNewCOMObjectScope();
      [DllImport("ModulePlugin", EntryPoint = "ModulePlugin_ReleaseCOMObjectScope")]
      public static extern void ReleaseCOMObjectScope(int scopeID);
      [DllImport("ModulePlugin", EntryPoint = "ModulePlugin_GetIDispatchAndAddRef")]
      public static extern int GetIDispatchAndAddRef(int scopeID, [MarshalAs(UnmanagedType.LPStr)]string progID);
      [DllImport("ModulePlugin", EntryPoint = "ModulePlugin_WrapIDispatchGetHandle")]
      public static extern int WrapIDispatchGetHandle(int scopeID, UInt64 dispatchPtr, [MarshalAs(UnmanagedType.U1)]bool addRef);
      [DllImport("ModulePlugin", EntryPoint = "ModulePlugin_ReleaseIDispatch")]
      public static extern void cApi_ReleaseIDispatch(int scopeID, int IDispatchID);
      [DllImport("ModulePlugin", EntryPoint = "ModulePlugin_AddRef")]
      public static extern void cApi_AddRef(int scopeID, int IDispatchID);

      [DllImport("ModulePlugin", EntryPoint = "ModulePlugin_GetIDispatchInfo")]
      [return: MarshalAs(UnmanagedType.U1)]
      public static extern bool GetIDispatchInfo(int scopeID, int iDispatchHandle, MarshalUtil.SetAsciiStringReturnValue setInfoXML);

      [DllImport("ModulePlugin", EntryPoint = "ModulePlugin_InvokeIDispatchMethod")]
      [return: MarshalAs(UnmanagedType.U1)]
      public static extern bool InvokeIDispatchMethod(int scopeID, int iDispatchHandle, [MarshalAs(UnmanagedType.LPStr)]string blockStr, MarshalUtil.SetAsciiStringReturnValue setResponseXML);

    }

  }
}
