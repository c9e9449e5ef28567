/*
 * Static front end to the desktop host's native API: path queries, user-facing messages and log
 * lines all go through NGCoreApiDllInterfacer. The path getters pass a ReturnValueCapturer
 * callback to the native call and read the captured string only when the call reports success;
 * otherwise they return an empty string. The message helpers forward to AddMessage, which also
 * writes errors and warnings to the log. AddMessage, AddErrorMessage and Log with a string catch
 * exceptions from the native call instead of passing them to the caller.
 */
using System;
using Melmedex.Prireza.CoreDotNet;


namespace Melmedex.Prireza.PluginCoreDotNet.Util
{
    public class NGDesktop
    {
        /// <summary>
        /// Members go to native code as their ordinal int (MS_WARNING 0, MS_ERROR 1, MS_INFO 2,
        /// MS_INCOMPLETE 3, MS_FATAL 4), so reordering or inserting members changes what the host
        /// receives.
        /// </summary>
        public enum EMessgeSeverity
        {
            MS_WARNING,
            MS_ERROR,
            MS_INFO,
            MS_INCOMPLETE,
            MS_FATAL
        }

        /// <summary>
        /// These are cast to int the same way, MT_GEOMETRY 0 through MT_NOTYPE 3.
        /// </summary>
        public enum EMessageType
        {
            MT_GEOMETRY,
            MT_DESIGN,
            MT_PROJECT,
            MT_NOTYPE
        }
        
        public static string GetExeDirectory()
        {
            // The native call writes its result through c.SetString; StringReturnValue is read
            // only when GetExeDir returns true.
            ReturnValueCapturer c = new ReturnValueCapturer();
            if (NGCoreApiDllInterfacer.GetExeDir(c.SetString))
            {
                return c.StringReturnValue;
            }
            return "";
        }

        public static string GetSysLibraryDir()
        {
            ReturnValueCapturer c = new ReturnValueCapturer();
            if (NGCoreApiDllInterfacer.GetSysLibraryDir(c.SetString))
            {
                return c.StringReturnValue;
            }
            return "";
        }

        public static string GetUserLibraryDir()
        {
            ReturnValueCapturer c = new ReturnValueCapturer();
            if (NGCoreApiDllInterfacer.GetUserLibraryDir(c.SetString))
            {
                return c.StringReturnValue;
            }
            return "";
        }

        public static string GetPersonalLibraryDir()
        {
            ReturnValueCapturer c = new ReturnValueCapturer();
            if (NGCoreApiDllInterfacer.GetPersonalLibraryDir(c.SetString))
            {
                return c.StringReturnValue;
            }
            return "";
        }

        public static void AddErrorMessage(string msg)
        {
            AddMessage(msg, EMessgeSeverity.MS_ERROR, EMessageType.MT_NOTYPE);
        }

        public static void AddErrorMessage(Exception e, string logSource)
        {
            try
            {
                // The text joins message and source, e.g. "File not found ---- Init", always as an
                // untyped error; the exception is then also logged with its stack trace.
                NGCoreApiDllInterfacer.AddMessage(e.Message + " ---- " + logSource,
                    (int)EMessgeSeverity.MS_ERROR, (int)EMessageType.MT_NOTYPE);
                NGDesktop.Log(e, logSource);
            }
            catch (Exception e1)
            {
                NGDesktop.Log(e1, "AddMessage");
            }
         }

        public static void AddWarningMessage(string msg)
        {
            AddMessage(msg, EMessgeSeverity.MS_WARNING, EMessageType.MT_NOTYPE);
        }

        public static void AddInfoMessage(string msg)
        {
            AddMessage(msg, EMessgeSeverity.MS_INFO, EMessageType.MT_NOTYPE);
        }

        public static void AddFatalMessage(string msg)
        {
            AddMessage(msg, EMessgeSeverity.MS_FATAL, EMessageType.MT_NOTYPE);
        }

        public static void AddMessage(string msg, EMessgeSeverity severity, EMessageType type)
        {
            try
            {
                NGCoreApiDllInterfacer.AddMessage(msg, (int)severity, (int)type);
                // Errors and fatal messages are logged at level 1 and warnings at level 2; info
                // and incomplete messages reach only the message list.
                if (severity == EMessgeSeverity.MS_ERROR || severity == EMessgeSeverity.MS_FATAL)
                    NGDesktop.Log(msg, 1, "");
                else if (severity == EMessgeSeverity.MS_WARNING)
                    NGDesktop.Log(msg, 2, "");
            }
            catch (System.Exception e)
            {
                NGDesktop.Log(e, "AddMessage");
            }
        }

        public static void Log(string logString, int logLevel, string logSource)
        {
            try
            {
                NGCoreApiDllInterfacer.Log(logString, logLevel, logSource);
            }
            catch (System.Exception e)
            {
                // The fallback is standard error, because the native log call is the one that
                // failed.
                System.Console.Error.WriteLine("Caught exception while calling Log:" + e.ToString());
            }
        }

        public static void LogError(string errMsg)
        {
            NGDesktop.Log(errMsg, 1, "");
        }

        public static void LogDebug(string debugMsg)
        {
            NGDesktop.Log(debugMsg, 2, "");
        }

        public static void Log(Exception e)
        {
            Log(e, "");
        }

        public static void Log(Exception e, string logSource)
        {
            // The stack trace is appended in brackets after the exception text and logged at level
            // 1, the same level LogError uses.
            NGCoreApiDllInterfacer.Log(e.ToString() + "[" + e.StackTrace + "]", 1, logSource);
        }
    }
}
