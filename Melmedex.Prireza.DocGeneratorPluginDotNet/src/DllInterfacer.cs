/*
 * Forwards progress reporting and string hand-back calls from managed code to the native
 * DocGeneratorPlugin library through P/Invoke. Each native entry point is declared twice: in
 * Unicode, strings are marshaled as wide LPWStr, and in Ascii as narrow LPStr. The public static
 * wrappers choose between them on every call from MarshalUtil.SupportUnicode. Calls that pass no
 * string always use the Unicode declarations, because both copies take the same numeric arguments.
 * The UInt64 arguments are values from the native side, passed through unchanged, and the wrappers
 * keep no state between calls.
 */
using System;
using System.Text;
using System.Runtime.InteropServices;
using Melmedex.Prireza.PluginCoreDotNet.Util;
using Melmedex.Prireza.CoreDotNet.Util;

namespace Melmedex.Prireza.DocGeneratorPluginDotNet.DocGenerator
{
    class DllInterfacer
    {
        /// <summary>
        /// Entry points whose string parameters are marshaled as UTF-16 wide strings (LPWStr); the
        /// wrappers also use them for every call that carries no string.
        /// </summary>
        class Unicode
        {
            [DllImport("DocGeneratorPlugin")]
            public static extern void IProgressMonitor_SetMajorMessage(
                UInt64 progMonPtr,
                [MarshalAs(UnmanagedType.LPWStr)]
                string majorMsg);
            [DllImport("DocGeneratorPlugin")]
            public static extern void IProgressMonitor_SetMinorMessage(
                UInt64 progMonPtr,
                [MarshalAs(UnmanagedType.LPWStr)]
                string minorMsg);
            [DllImport("DocGeneratorPlugin")]
            public static extern void IProgressMonitor_BeginTask(
                UInt64 progMonPtr,
                [MarshalAs(UnmanagedType.LPWStr)]
                string taskName);
            [DllImport("DocGeneratorPlugin")]
            public static extern void IProgressMonitor_SetProgressPercentage(
                UInt64 progMonPtr,
                int taskPercentage);
            /// <summary>
            /// The native result is read as a single byte, so any non-zero byte becomes true.
            /// </summary>
            [DllImport("DocGeneratorPlugin")]
            [return: MarshalAs(UnmanagedType.U1)]
            public static extern bool IProgressMonitor_CheckForAbort(
                UInt64 progMonPtr);
            [DllImport("DocGeneratorPlugin")]
            public static extern void IProgressMonitor_EndTask(
                UInt64 progMonPtr,
                bool bPassOrFail);
            [DllImport("DocGeneratorPlugin")]
            public static extern void SetStringByToken(
                UInt64 destToken,
                [MarshalAs(UnmanagedType.LPWStr)]
                string src);
        }

        /// <summary>
        /// The same entry points with strings marshaled as narrow ANSI strings (LPStr); the
        /// wrappers call these when MarshalUtil.SupportUnicode is false.
        /// </summary>
        class Ascii
        {
            [DllImport("DocGeneratorPlugin")]
            public static extern void IProgressMonitor_SetMajorMessage(
                UInt64 progMonPtr,
                [MarshalAs(UnmanagedType.LPStr)]
                string majorMsg);
            [DllImport("DocGeneratorPlugin")]
            public static extern void IProgressMonitor_SetMinorMessage(
                UInt64 progMonPtr,
                [MarshalAs(UnmanagedType.LPStr)]
                string minorMsg);
            [DllImport("DocGeneratorPlugin")]
            public static extern void IProgressMonitor_BeginTask(
                UInt64 progMonPtr,
                [MarshalAs(UnmanagedType.LPStr)]
                string taskName);
            [DllImport("DocGeneratorPlugin")]
            public static extern void IProgressMonitor_SetProgressPercentage(
                UInt64 progMonPtr,
                int taskPercentage);
            [DllImport("DocGeneratorPlugin")]
            [return: MarshalAs(UnmanagedType.U1)]
            public static extern bool IProgressMonitor_CheckForAbort(
                UInt64 progMonPtr);
            [DllImport("DocGeneratorPlugin")]
            public static extern void IProgressMonitor_EndTask(
                UInt64 progMonPtr,
                bool bPassOrFail);
            [DllImport("DocGeneratorPlugin")]
            public static extern void SetStringByToken(
                UInt64 destToken,
                [MarshalAs(UnmanagedType.LPStr)]
                string src);
        }

        /// <summary>
        /// The wide or narrow declaration is chosen at each call, so the choice follows
        /// MarshalUtil.SupportUnicode as it stands at that moment.
        /// </summary>
        public static void IProgressMonitor_SetMajorMessage(UInt64 progMonPtr, String majorMsg)
        {
            if (MarshalUtil.SupportUnicode)
                Unicode.IProgressMonitor_SetMajorMessage(progMonPtr, majorMsg);
            else
                Ascii.IProgressMonitor_SetMajorMessage(progMonPtr, majorMsg);
        }

        public static void IProgressMonitor_SetMinorMessage(UInt64 progMonPtr, String minorMsg)
        {
            if (MarshalUtil.SupportUnicode)
                Unicode.IProgressMonitor_SetMinorMessage(progMonPtr, minorMsg);
            else
                Ascii.IProgressMonitor_SetMinorMessage(progMonPtr, minorMsg);
        }
        public static void IProgressMonitor_BeginTask(UInt64 progMonPtr, String taskName)
        {
            if (MarshalUtil.SupportUnicode)
                Unicode.IProgressMonitor_BeginTask(progMonPtr, taskName);
            else
                Ascii.IProgressMonitor_BeginTask(progMonPtr, taskName);
        }

        /// <summary>
        /// Clamps the percentage into 0 to 100 before passing it on: 150 becomes 100 and -5 becomes
        /// 0. An int needs no string marshaling, so the Unicode declaration serves both modes.
        /// </summary>
        public static void IProgressMonitor_SetProgressPercentage(UInt64 progMonPtr, int taskPercentage)
        {
            if (taskPercentage > 100) taskPercentage = 100;
            if (taskPercentage < 0) taskPercentage = 0;
            Unicode.IProgressMonitor_SetProgressPercentage(progMonPtr, taskPercentage);
        }

        public static bool IProgressMonitor_CheckForAbort(UInt64 progMonPtr)
        {
            // No string is involved, so the Unicode declaration is used regardless of
            // MarshalUtil.SupportUnicode.
            return Unicode.IProgressMonitor_CheckForAbort(progMonPtr);
        }

        public static void IProgressMonitor_EndTask(UInt64 progMonPtr, bool bPassOrFail)
        {
            // bPassOrFail has no MarshalAs attribute, so it uses the default bool marshaling (a
            // four-byte Win32 BOOL), unlike the one-byte return of CheckForAbort.
            Unicode.IProgressMonitor_EndTask(progMonPtr,bPassOrFail);
        }

        public static void SetStringByToken(UInt64 destToken, String src)
        {
            // A null source is replaced with an empty string, so the native side receives a string
            // instead of a null pointer.
            if (src == null) src = "";
            if (MarshalUtil.SupportUnicode)
                Unicode.SetStringByToken(destToken, src);
            else
                Ascii.SetStringByToken(destToken, src);
        }
    }
}
