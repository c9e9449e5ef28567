/*
 * Forwards progress-monitor calls from managed code to native exports of the ModulePlugin library,
 * which receive the native monitor as an opaque 64-bit handle passed as ulong. The three calls
 * that carry a string choose between two nested P/Invoke classes that differ only in string
 * marshalling: Unicode sends UTF-16 (LPWStr), Ascii sends narrow ANSI text (LPStr), and
 * MarshalUtil.SupportUnicode selects between them. Calls without a string always go through
 * Unicode, because their declarations are identical in both classes. The class keeps no state, so
 * each call stands alone.
 */
using System;
using System.Runtime.InteropServices;
using Melmedex.Prireza.CoreDotNet.Util;

namespace Melmedex.Prireza.ModulePluginDotNet.Common.Impl
{
  internal class CommonDllInterfacer
  {
    //******************************************************************
    //Static methods
    //******************************************************************
    public static void IProgressMonitor_SetMajorMessage(ulong progMonPtr,
      String majorMsg)
    {
      // SupportUnicode is read on every call rather than cached, so each message uses its current
      // value.
      if (MarshalUtil.SupportUnicode) 
        Unicode.IProgressMonitor_SetMajorMessage(progMonPtr, majorMsg);
      else
        Ascii.IProgressMonitor_SetMajorMessage(progMonPtr, majorMsg);
    }

    public static void IProgressMonitor_SetMinorMessage(ulong progMonPtr,
      String minorMsg)
    {
      if (MarshalUtil.SupportUnicode) 
        Unicode.IProgressMonitor_SetMinorMessage(progMonPtr, minorMsg);
      else
        Ascii.IProgressMonitor_SetMinorMessage(progMonPtr, minorMsg);
    }

    public static void IProgressMonitor_BeginTask(ulong progMonPtr,
      String taskName)
    {
      if (MarshalUtil.SupportUnicode) 
        Unicode.IProgressMonitor_BeginTask(progMonPtr, taskName);
      else
        Ascii.IProgressMonitor_BeginTask(progMonPtr, taskName);
    }

    public static void IProgressMonitor_SetProgressPercentage(ulong progMonPtr,
      int taskPercentage)
    {
      // Clamps the value into 0..100 before it reaches native code. For example, 150 becomes 100,
      // -5 becomes 0, and 42 passes unchanged.
      if (taskPercentage > 100)
        taskPercentage = 100;
      if (taskPercentage < 0)
        taskPercentage = 0;
      Unicode.IProgressMonitor_SetProgressPercentage(progMonPtr, taskPercentage);
    }

    public static bool IProgressMonitor_CheckForAbort(ulong progMonPtr)
    {
      // Returns the native abort flag as a bool, with no string marshalling involved.
      return Unicode.IProgressMonitor_CheckForAbort(progMonPtr);
    }

    public static void IProgressMonitor_EndTask(ulong progMonPtr,
      bool bPassOrFail)
    {
      Unicode.IProgressMonitor_EndTask(progMonPtr, bPassOrFail);
    }


    //****************************************************
    //Private stuff - Only methods in this class can use it
    //****************************************************

    private class Unicode
    {
      /// <summary>
      /// Each entry binds by name to the same-named export of ModulePlugin. String arguments go out
      /// as null-terminated UTF-16.
      /// </summary>
      [DllImport("ModulePlugin")]
      public extern static void IProgressMonitor_SetMajorMessage(ulong progMonPtr,
        [MarshalAs(UnmanagedType.LPWStr)] String majorMsg);

      [DllImport("ModulePlugin")]
      public extern static void IProgressMonitor_SetMinorMessage(ulong progMonPtr,
        [MarshalAs(UnmanagedType.LPWStr)] String minorMsg);

      [DllImport("ModulePlugin")]
      public extern static void IProgressMonitor_BeginTask(ulong progMonPtr,
        [MarshalAs(UnmanagedType.LPWStr)] String taskName);

      [DllImport("ModulePlugin")]
      public extern static void IProgressMonitor_SetProgressPercentage(ulong progMonPtr,
        int taskPercentage);

      /// <summary>
      /// The return is marshalled as one byte (U1), where non-zero means true, instead of the
      /// default four-byte Win32 BOOL.
      /// </summary>
      [DllImport("ModulePlugin")]
      [return: MarshalAs(UnmanagedType.U1)]
      public extern static bool IProgressMonitor_CheckForAbort(ulong progMonPtr);

      /// <summary>
      /// bPassOrFail has no MarshalAs attribute, so it uses default bool marshalling, unlike the
      /// one-byte return of CheckForAbort.
      /// </summary>
      [DllImport("ModulePlugin")]
      public extern static void IProgressMonitor_EndTask(ulong progMonPtr,
        bool bPassOrFail);
    }

    /// <summary>
    /// Declares the same exports as Unicode, but strings go out as null-terminated ANSI bytes in
    /// the system code page.
    /// </summary>
    private class Ascii
    {
      [DllImport("ModulePlugin")]
      public extern static void IProgressMonitor_SetMajorMessage(ulong progMonPtr,
        [MarshalAs(UnmanagedType.LPStr)] String majorMsg);

      [DllImport("ModulePlugin")]
      public extern static void IProgressMonitor_SetMinorMessage(ulong progMonPtr,
        [MarshalAs(UnmanagedType.LPStr)] String minorMsg);

      [DllImport("ModulePlugin")]
      public extern static void IProgressMonitor_BeginTask(ulong progMonPtr,
        [MarshalAs(UnmanagedType.LPStr)] String taskName);

      [DllImport("ModulePlugin")]
      public extern static void IProgressMonitor_SetProgressPercentage(ulong progMonPtr,
        int taskPercentage);

      [DllImport("ModulePlugin")]
      [return: MarshalAs(UnmanagedType.U1)]
      public extern static bool IProgressMonitor_CheckForAbort(ulong progMonPtr);

      [DllImport("ModulePlugin")]
      public extern static void IProgressMonitor_EndTask(ulong progMonPtr,
        bool bPassOrFail);
    }
  }
}
