/*
 * Exposes functions of the native "desktop" library to managed callers, binding each export twice,
 * once with UTF-16 strings and once with ANSI strings, and choosing a binding on every call from
 * MarshalUtil.SupportUnicode. The public methods take two routes. The script, help,
 * application-name and IDispatch methods go through MainThreadInvoker, which wraps the native call
 * in an Action and runs it via CommandWndThreadHandler.ExecuteFunction. The Run*Command methods
 * and GetAllProperties call the bindings directly on the caller's thread. String results come back
 * through a callback delegate that the native side invokes on a ReturnValueCapturer, not as return
 * values.
 */
using Melmedex.Prireza.CoreDotNet;
using Melmedex.Prireza.CoreDotNet.Util;
using System;
using System.Runtime.InteropServices;
using Melmedex.Prireza.PluginCoreDotNet.Util;

namespace Melmedex.Prireza.DesktopPlugin.Api.Impl
{
    /// <summary>
    /// Static entry point for plugin code; it holds no state of its own, so every call reads
    /// MarshalUtil.SupportUnicode again and goes straight to native code.
    /// </summary>
    internal class PluginLanguageServicesInvoker
    {
        /// <summary>
        /// Runs each native call inside an Action passed to
        /// CommandWndThreadHandler.ExecuteFunction. It converts a false result from ExecuteFunction
        /// into an error message plus a default return value (-1, "" or false).
        /// </summary>
        private class MainThreadInvoker
        {
            /// <summary>
            /// Returns the integer the native GetDesktopIDispatchAndAddRef produces for scopeID, or
            /// -1 when ExecuteFunction reports failure.
            /// </summary>
            public static int GetDesktopIDispatchID(int scopeID)
            {
                // Preset to -1 so the result is -1 if the action never assigns it. That is also
                // the value returned on dispatch failure, so a native -1 and a failed dispatch
                // look the same to the caller; only the error message tells them apart.
                int iret = -1;
                // The lambda captures iret by reference. Reading iret after ExecuteFunction
                // returns only gives the native result if the action has finished running by then.
                Action act = () =>
                {
                    // Picks the binding with the matching string encoding. This call passes no
                    // strings, so both bindings reach the same export with the same argument.
                    if (MarshalUtil.SupportUnicode)
                    {
                        iret = PluginLanguageServicesInvoker.UnicodeInterfacer.GetDesktopIDispatchAndAddRef(scopeID);
                    }
                    else
                    {
                        iret = PluginLanguageServicesInvoker.AsciiInterfacer.GetDesktopIDispatchAndAddRef(scopeID);
                    }
                };

                // On failure the name of this method goes into the desktop error log and -1 is
                // returned, even if the action ran part way.
                if (!Melmedex.Prireza.CoreCOMScripting.Communication.CommandWndThreadHandler.ExecuteFunction(act))
                {
                    NGDesktop.AddErrorMessage("Error in GetDesktopIDispatchID");
                    return -1;
                }

                return iret;
            }

            /// <summary>
            /// Same pattern as GetDesktopIDispatchID, but it calls GetApplicationIDispatchAndAddRef
            /// and logs its own method name on failure.
            /// </summary>
            public static int GetApplicationIDispatchID(int scopeID)
            {
                int iret = -1;
                Action act = () =>
                {
                    if (MarshalUtil.SupportUnicode)
                    {
                        iret = PluginLanguageServicesInvoker.UnicodeInterfacer.GetApplicationIDispatchAndAddRef(scopeID);
                    }
                    else
                    {
                        iret = PluginLanguageServicesInvoker.AsciiInterfacer.GetApplicationIDispatchAndAddRef(scopeID);
                    }
                };

                if (!Melmedex.Prireza.CoreCOMScripting.Communication.CommandWndThreadHandler.ExecuteFunction(act))
                {
                    NGDesktop.AddErrorMessage("Error in GetApplicationIDispatchID");
                    return -1;
                }

                return iret;
            }

            /// <summary>
            /// Two failure cases give different strings. When the dispatch fails the result is ""
            /// and an error is logged. When the native call reports false, _getApplicationName
            /// returns "unnamed" and nothing is logged.
            /// </summary>
            public static string GetApplicationName()
            {
                // Starts empty so a failed dispatch, or an action that never runs, leaves "" as
                // the result.
                string resString = "";
                Action act = () =>
                {
                    resString = _getApplicationName();
                };

                if (!Melmedex.Prireza.CoreCOMScripting.Communication.CommandWndThreadHandler.ExecuteFunction(act))
                {
                    NGDesktop.AddErrorMessage("Error in GetApplicationName");
                    return "";
                }

                return resString;
            }

            /// <summary>
            /// Hands scriptCmd, scriptArguments and scriptType unchanged to the native
            /// RunScriptCmd. It returns the native bool, or false when the dispatch fails, so a
            /// false result does not by itself say which step failed.
            /// </summary>
            public static bool RunScriptCmd(string scriptCmd, string scriptArguments, int scriptType)
            {
                // Preset to false, which is also the value the method returns on dispatch failure.
                bool bret = false;
                Action act = () =>
                {
                    if (MarshalUtil.SupportUnicode)
                    {
                        bret = PluginLanguageServicesInvoker.UnicodeInterfacer.RunScriptCmd(scriptCmd, scriptArguments, scriptType);
                    }
                    else
                    {
                        bret = PluginLanguageServicesInvoker.AsciiInterfacer.RunScriptCmd(scriptCmd, scriptArguments, scriptType);
                    }
                };

                if (!Melmedex.Prireza.CoreCOMScripting.Communication.CommandWndThreadHandler.ExecuteFunction(act))
                {
                    NGDesktop.AddErrorMessage("Error in RunScriptCmd");
                    return false;
                }

                return bret;
            }

            /// <summary>
            /// Same flow as RunScriptCmd, using a script file path instead of command text and
            /// taking no scriptType.
            /// </summary>
            public static bool RunScriptFile(string scriptFile, string scriptArguments)
            {
                bool bret = false;
                Action act = () =>
                {
                    if (MarshalUtil.SupportUnicode)
                    {
                        bret = PluginLanguageServicesInvoker.UnicodeInterfacer.RunScriptFile(scriptFile, scriptArguments);
                    }
                    else
                    {
                        bret = PluginLanguageServicesInvoker.AsciiInterfacer.RunScriptFile(scriptFile, scriptArguments);
                    }
                };

                if (!Melmedex.Prireza.CoreCOMScripting.Communication.CommandWndThreadHandler.ExecuteFunction(act))
                {
                    NGDesktop.AddErrorMessage("Error in RunScriptFile");
                    return false;
                }

                return bret;
            }

            /// <summary>
            /// The public name differs from the native export: keywords goes to
            /// InitiateScriptHelpSearch as its searchString.
            /// </summary>
            public static bool ShowScriptHelpAt(string keywords)
            {
                bool bret = false;
                Action act = () =>
                {
                    if (MarshalUtil.SupportUnicode)
                    {
                        bret = PluginLanguageServicesInvoker.UnicodeInterfacer.InitiateScriptHelpSearch(keywords);
                    }
                    else
                    {
                        bret = PluginLanguageServicesInvoker.AsciiInterfacer.InitiateScriptHelpSearch(keywords);
                    }
                };

                if (!Melmedex.Prireza.CoreCOMScripting.Communication.CommandWndThreadHandler.ExecuteFunction(act))
                {
                    NGDesktop.AddErrorMessage("Error in ShowScriptHelpAt");
                    return false;
                }

                return bret;
            }

            /// <summary>
            /// Runs inside the action built by GetApplicationName. The native call reports success
            /// with its return value and delivers the name by calling capturer.SetString.
            /// </summary>
            private static string _getApplicationName()
            {
                // A new capturer per call keeps the string from one call out of any other call.
                ReturnValueCapturer capturer = new ReturnValueCapturer();
                if (MarshalUtil.SupportUnicode)
                {
                    // SetString is converted here to MarshalUtil.SetUnicodeStringReturnValue and
                    // below to SetAsciiStringReturnValue, so its signature has to fit both
                    // delegate types.
                    if (!PluginLanguageServicesInvoker.UnicodeInterfacer.cApi_GetApplicationName(capturer.SetString)) 
                        return "unnamed";
                }
                else
                {
                    if (!PluginLanguageServicesInvoker.AsciiInterfacer.cApi_GetApplicationName(capturer.SetString)) 
                        return "unnamed";
                }

                // Reached only when the native call returned true; the value is whatever SetString
                // stored during that call.
                return capturer.StringReturnValue;
            }
        }

        /// <summary>
        /// UTF-16 bindings. CharSet.Unicode together with LPWStr passes every string as a
        /// null-terminated wide-character pointer.
        /// </summary>
        private class UnicodeInterfacer
        {
            /// <summary>
            /// The I1 return marshalling reads the native result as a single byte, zero meaning
            /// false, instead of the default four-byte BOOL; the native function has to return a
            /// one-byte boolean to match.
            /// </summary>
            [DllImport("desktop", CallingConvention = CallingConvention.Cdecl, CharSet = CharSet.Unicode)]
            [return: MarshalAsAttribute(UnmanagedType.I1)]
            public static extern bool RunScriptCmd([MarshalAsAttribute(UnmanagedType.LPWStr)] string scriptCmd, [MarshalAsAttribute(UnmanagedType.LPWStr)] string scriptArguments, int scriptType);

            [DllImport("desktop", CallingConvention = CallingConvention.Cdecl, CharSet = CharSet.Unicode)]
            [return: MarshalAsAttribute(UnmanagedType.I1)]
            public static extern bool RunScriptFile([MarshalAsAttribute(UnmanagedType.LPWStr)] string scriptFile, [MarshalAsAttribute(UnmanagedType.LPWStr)] string scriptArguments);

            [DllImport("desktop", CallingConvention = CallingConvention.Cdecl, CharSet = CharSet.Unicode)]
            [return: MarshalAsAttribute(UnmanagedType.I1)]
            public static extern bool RunDesktopCommand([MarshalAsAttribute(UnmanagedType.LPWStr)] string desktopCmd, int scriptType);

            [DllImport("desktop", CallingConvention = CallingConvention.Cdecl, CharSet = CharSet.Unicode)]
            [return: MarshalAsAttribute(UnmanagedType.I1)]
            public static extern bool RunProjectCommand([MarshalAsAttribute(UnmanagedType.LPWStr)] string projectCmd, int scriptType, [MarshalAsAttribute(UnmanagedType.LPWStr)] string projectName);

            [DllImport("desktop", CallingConvention = CallingConvention.Cdecl, CharSet = CharSet.Unicode)]
            [return: MarshalAsAttribute(UnmanagedType.I1)]
            public static extern bool RunDesignCommand([MarshalAsAttribute(UnmanagedType.LPWStr)] string designCmd, int scriptType, [MarshalAsAttribute(UnmanagedType.LPWStr)] string designName, [MarshalAsAttribute(UnmanagedType.LPWStr)] string projectName);

            [DllImport("desktop", CallingConvention = CallingConvention.Cdecl, CharSet = CharSet.Unicode)]
            [return: MarshalAsAttribute(UnmanagedType.I1)]
            public static extern bool RunDefinitionManagerCommand([MarshalAsAttribute(UnmanagedType.LPWStr)] string defMgrCmd, int scriptType, [MarshalAsAttribute(UnmanagedType.LPWStr)] string projectName);


            [DllImport("desktop", CallingConvention = CallingConvention.Cdecl, CharSet = CharSet.Unicode)]
            [return: MarshalAsAttribute(UnmanagedType.I1)]
            public static extern bool RunEditorCommand([MarshalAsAttribute(UnmanagedType.LPWStr)] string editorCmd, int scriptType, [MarshalAsAttribute(UnmanagedType.LPWStr)] string editorName, [MarshalAsAttribute(UnmanagedType.LPWStr)] string designName, [MarshalAsAttribute(UnmanagedType.LPWStr)] string projectName);

            [DllImport("desktop", CallingConvention = CallingConvention.Cdecl, CharSet = CharSet.Unicode)]
            [return: MarshalAsAttribute(UnmanagedType.I1)]
            public static extern bool RunModuleCommand([MarshalAsAttribute(UnmanagedType.LPWStr)] string moduleCmd, int scriptType, [MarshalAsAttribute(UnmanagedType.LPWStr)] string moduleName, [MarshalAsAttribute(UnmanagedType.LPWStr)] string designName, [MarshalAsAttribute(UnmanagedType.LPWStr)] string projectName);

            /// <summary>
            /// Returns a native int code instead of a bool. The properties text is delivered only
            /// through returnValueSetter, which the public GetAllProperties wires to a
            /// ReturnValueCapturer.
            /// </summary>
            [DllImport("desktop", CallingConvention = CallingConvention.Cdecl, CharSet = CharSet.Unicode)]
            public static extern int GetAllProperties(MarshalUtil.SetUnicodeStringReturnValue returnValueSetter, [MarshalAsAttribute(UnmanagedType.LPWStr)] string tabName, [MarshalAsAttribute(UnmanagedType.LPWStr)] string propServerName, [MarshalAsAttribute(UnmanagedType.LPWStr)] string editorName, [MarshalAsAttribute(UnmanagedType.LPWStr)] string designName, [MarshalAsAttribute(UnmanagedType.LPWStr)] string projectName);

            /// <summary>
            /// The integer result is handed back to managed callers as is, through
            /// GetDesktopIDispatchID.
            /// </summary>
            [DllImport("desktop", CallingConvention = CallingConvention.Cdecl, CharSet = CharSet.Unicode)]
            public static extern int GetDesktopIDispatchAndAddRef(int scopeID);

            [DllImport("desktop", CallingConvention = CallingConvention.Cdecl, CharSet = CharSet.Unicode)]
            public static extern int GetApplicationIDispatchAndAddRef(int scopeID);

            /// <summary>
            /// Takes scopeID and a progID string and returns an int, like the other IDispatch
            /// getters.
            /// </summary>
            [DllImport("desktop", CallingConvention = CallingConvention.Cdecl, CharSet = CharSet.Unicode)]
            public static extern int GetIDispatchAndAddRef(int scopeID, [MarshalAsAttribute(UnmanagedType.LPWStr)] string progID);

            /// <summary>
            /// EntryPoint maps this C# name to the native export GetApplicationName, so the managed
            /// name can carry the cApi_ prefix and the native symbol stays unchanged.
            /// </summary>
            [DllImport("desktop", EntryPoint = "GetApplicationName", CallingConvention = CallingConvention.Cdecl, CharSet = CharSet.Unicode)]
            [return: MarshalAsAttribute(UnmanagedType.I1)]
            public static extern bool cApi_GetApplicationName(MarshalUtil.SetUnicodeStringReturnValue returnValueSetter);

            /// <summary>
            /// Takes a scopeID and an iDispatchHandle and reports its result text through
            /// setInfoXML, as a callback call, not as the return value.
            /// </summary>
            [DllImport("desktop", CallingConvention = CallingConvention.Cdecl, CharSet = CharSet.Unicode)]
            [return: MarshalAsAttribute(UnmanagedType.I1)]
            public static extern bool GetIDispatchInfo(int scopeID, int iDispatchHandle, MarshalUtil.SetUnicodeStringReturnValue setInfoXML);

            /// <summary>
            /// Sends blockStr to the object given by scopeID and iDispatchHandle; the response text
            /// comes back through setResponseXML.
            /// </summary>
            [DllImport("desktop", CallingConvention = CallingConvention.Cdecl, CharSet = CharSet.Unicode)]
            [return: MarshalAsAttribute(UnmanagedType.I1)]
            public static extern bool InvokeIDispatchMethod(int scopeID, int iDispatchHandle, [MarshalAsAttribute(UnmanagedType.LPWStr)] string blockStr, MarshalUtil.SetUnicodeStringReturnValue setResponseXML);

            [DllImport("desktop", CallingConvention = CallingConvention.Cdecl, CharSet = CharSet.Unicode)]
            [return: MarshalAsAttribute(UnmanagedType.I1)]
            public static extern bool InitiateScriptHelpSearch([MarshalAsAttribute(UnmanagedType.LPWStr)] string searchString);
        }
        /// <summary>
        /// ANSI bindings for the same exports. CharSet.Ansi together with LPStr converts each
        /// string to the system's ANSI code page, so characters outside that code page cannot pass
        /// unchanged on this path.
        /// </summary>
        private class AsciiInterfacer
        {
            /// <summary>
            /// Same export as the Unicode RunScriptCmd. Only the string marshalling differs, so the
            /// encoding chosen has to match what the native library expects for
            /// MarshalUtil.SupportUnicode.
            /// </summary>
            [DllImport("desktop", CallingConvention = CallingConvention.Cdecl, CharSet = CharSet.Ansi)]
            [return: MarshalAsAttribute(UnmanagedType.I1)]
            public static extern bool RunScriptCmd([MarshalAsAttribute(UnmanagedType.LPStr)] string scriptCmd, [MarshalAsAttribute(UnmanagedType.LPStr)] string scriptArguments, int scriptType);

            [DllImport("desktop", CallingConvention = CallingConvention.Cdecl, CharSet = CharSet.Ansi)]
            [return: MarshalAsAttribute(UnmanagedType.I1)]
            public static extern bool RunScriptFile([MarshalAsAttribute(UnmanagedType.LPStr)] string scriptFile, [MarshalAsAttribute(UnmanagedType.LPStr)] string scriptArguments);

            [DllImport("desktop", CallingConvention = CallingConvention.Cdecl, CharSet = CharSet.Ansi)]
            [return: MarshalAsAttribute(UnmanagedType.I1)]
            public static extern bool RunDesktopCommand([MarshalAsAttribute(UnmanagedType.LPStr)] string desktopCmd, int scriptType);

            [DllImport("desktop", CallingConvention = CallingConvention.Cdecl, CharSet = CharSet.Ansi)]
            [return: MarshalAsAttribute(UnmanagedType.I1)]
            public static extern bool RunProjectCommand([MarshalAsAttribute(UnmanagedType.LPStr)] string projectCmd, int scriptType, [MarshalAsAttribute(UnmanagedType.LPStr)] string projectName);

            [DllImport("desktop", CallingConvention = CallingConvention.Cdecl, CharSet = CharSet.Ansi)]
            [return: MarshalAsAttribute(UnmanagedType.I1)]
            public static extern bool RunDesignCommand([MarshalAsAttribute(UnmanagedType.LPStr)] string designCmd, int scriptType, [MarshalAsAttribute(UnmanagedType.LPStr)] string designName, [MarshalAsAttribute(UnmanagedType.LPStr)] string projectName);

            [DllImport("desktop", CallingConvention = CallingConvention.Cdecl, CharSet = CharSet.Ansi)]
            [return: MarshalAsAttribute(UnmanagedType.I1)]
            public static extern bool RunDefinitionManagerCommand([MarshalAsAttribute(UnmanagedType.LPStr)] string defMgrCmd, int scriptType, [MarshalAsAttribute(UnmanagedType.LPStr)] string projectName);

            [DllImport("desktop", CallingConvention = CallingConvention.Cdecl, CharSet = CharSet.Ansi)]
            [return: MarshalAsAttribute(UnmanagedType.I1)]
            public static extern bool RunEditorCommand([MarshalAsAttribute(UnmanagedType.LPStr)] string editorCmd, int scriptType, [MarshalAsAttribute(UnmanagedType.LPStr)] string editorName, [MarshalAsAttribute(UnmanagedType.LPStr)] string designName, [MarshalAsAttribute(UnmanagedType.LPStr)] string projectName);

            [DllImport("desktop", CallingConvention = CallingConvention.Cdecl, CharSet = CharSet.Ansi)]
            [return: MarshalAsAttribute(UnmanagedType.I1)]
            public static extern bool RunModuleCommand([MarshalAsAttribute(UnmanagedType.LPStr)] string moduleCmd, int scriptType, [MarshalAsAttribute(UnmanagedType.LPStr)] string moduleName, [MarshalAsAttribute(UnmanagedType.LPStr)] string designName, [MarshalAsAttribute(UnmanagedType.LPStr)] string projectName);

            [DllImport("desktop", CallingConvention = CallingConvention.Cdecl, CharSet = CharSet.Ansi)]
            public static extern int GetAllProperties(MarshalUtil.SetAsciiStringReturnValue returnValueSetter, [MarshalAsAttribute(UnmanagedType.LPStr)] string tabName, [MarshalAsAttribute(UnmanagedType.LPStr)] string propServerName, [MarshalAsAttribute(UnmanagedType.LPStr)] string editorName, [MarshalAsAttribute(UnmanagedType.LPStr)] string designName, [MarshalAsAttribute(UnmanagedType.LPStr)] string projectName);

            [DllImport("desktop", CallingConvention = CallingConvention.Cdecl, CharSet = CharSet.Ansi)]
            public static extern int GetDesktopIDispatchAndAddRef(int scopeID);

            [DllImport("desktop", CallingConvention = CallingConvention.Cdecl, CharSet = CharSet.Ansi)]
            public static extern int GetApplicationIDispatchAndAddRef(int scopeID);

            [DllImport("desktop", CallingConvention = CallingConvention.Cdecl, CharSet = CharSet.Ansi)]
            public static extern int GetIDispatchAndAddRef(int scopeID, [MarshalAsAttribute(UnmanagedType.LPStr)] string progID);

            /// <summary>
            /// Uses the same EntryPoint mapping as the Unicode binding, paired with the ANSI
            /// callback delegate type.
            /// </summary>
            [DllImport("desktop", EntryPoint = "GetApplicationName", CallingConvention = CallingConvention.Cdecl, CharSet = CharSet.Ansi)]
            [return: MarshalAsAttribute(UnmanagedType.I1)]
            public static extern bool cApi_GetApplicationName(MarshalUtil.SetAsciiStringReturnValue returnValueSetter);

            [DllImport("desktop", CallingConvention = CallingConvention.Cdecl, CharSet = CharSet.Ansi)]
            [return: MarshalAsAttribute(UnmanagedType.I1)]
            public static extern bool GetIDispatchInfo(int scopeID, int iDispatchHandle, MarshalUtil.SetAsciiStringReturnValue setInfoXML);

            [DllImport("desktop", CallingConvention = CallingConvention.Cdecl, CharSet = CharSet.Ansi)]
            [return: MarshalAsAttribute(UnmanagedType.I1)]
            public static extern bool InvokeIDispatchMethod(int scopeID, int iDispatchHandle, [MarshalAsAttribute(UnmanagedType.LPStr)] string blockStr, MarshalUtil.SetAsciiStringReturnValue setResponseXML);

            [DllImport("desktop", CallingConvention = CallingConvention.Cdecl, CharSet = CharSet.Ansi)]
            [return: MarshalAsAttribute(UnmanagedType.I1)]
            public static extern bool InitiateScriptHelpSearch([MarshalAsAttribute(UnmanagedType.LPStr)] string searchString);
        }

        /// <summary>
        /// Delegates to MainThreadInvoker, which adds the ExecuteFunction dispatch and the error
        /// logging.
        /// </summary>
        public static int GetDesktopIDispatchID(int scopeID)
        {
            return MainThreadInvoker.GetDesktopIDispatchID(scopeID);
        }

        public static int GetApplicationIDispatchID(int scopeID)
        {
            return MainThreadInvoker.GetApplicationIDispatchID(scopeID);
        }

        /// <summary>
        /// Returns "" if the dispatch fails and "unnamed" if the native side reports failure.
        /// </summary>
        public static string GetApplicationName()
        {
            return MainThreadInvoker.GetApplicationName();
        }

        /// <summary>
        /// Returns false both when the dispatch fails and when the native command returns false.
        /// </summary>
        public static bool RunScriptCmd(string scriptCmd, string scriptArguments, int scriptType)
        {
            return MainThreadInvoker.RunScriptCmd(scriptCmd, scriptArguments, scriptType);
        }
         
        public static bool RunScriptFile(string scriptFile, string scriptArguments)
        {
            return MainThreadInvoker.RunScriptFile(scriptFile, scriptArguments);
        }

        /// <summary>
        /// Runs a script help search for keywords through the same dispatch path as the other
        /// script calls.
        /// </summary>
        public static bool ShowScriptHelpAt(string keywords)
        {
            return MainThreadInvoker.ShowScriptHelpAt(keywords);
        }

        /// <summary>
        /// Calls native code directly on the current thread, with no ExecuteFunction dispatch and
        /// no error logging. desktopCmd and scriptType go through unchanged.
        /// </summary>
        public static bool RunDesktopCommand(string desktopCmd, int scriptType)
        {
            if (MarshalUtil.SupportUnicode) 
                return UnicodeInterfacer.RunDesktopCommand(desktopCmd, scriptType);
            else 
                return AsciiInterfacer.RunDesktopCommand(desktopCmd, scriptType);
        }

        /// <summary>
        /// Only this Run*Command method replaces a null name before the call.
        /// </summary>
        public static bool RunProjectCommand(string projectCmd, int scriptType, string projectName)
        {
            // A null string would be marshalled as a null pointer. Putting "" here passes a
            // pointer to an empty string instead.
            if (projectName == null)
                projectName = "";

            if (MarshalUtil.SupportUnicode) 
                return UnicodeInterfacer.RunProjectCommand(projectCmd, scriptType, projectName);
            else
                return AsciiInterfacer.RunProjectCommand(projectCmd, scriptType, projectName);
        }

        /// <summary>
        /// Called directly like RunDesktopCommand. designName and projectName go to native code as
        /// given, so a null becomes a null pointer.
        /// </summary>
        public static bool RunDesignCommand(string designCmd, int scriptType, string designName, string projectName)
        {
            if (MarshalUtil.SupportUnicode) 
                return UnicodeInterfacer.RunDesignCommand(designCmd, scriptType, designName, projectName);
            else
                return AsciiInterfacer.RunDesignCommand(designCmd, scriptType, designName, projectName);
        }

        /// <summary>
        /// Direct call with the same argument handling as RunDesignCommand, scoped by projectName
        /// only.
        /// </summary>
        public static bool RunDefinitionManagerCommand(string defMgrCmd, int scriptType, string projectName)
        {
            if (MarshalUtil.SupportUnicode) 
                return UnicodeInterfacer.RunDefinitionManagerCommand(defMgrCmd, scriptType, projectName);
            else 
                return AsciiInterfacer.RunDefinitionManagerCommand(defMgrCmd, scriptType, projectName);
        }

        /// <summary>
        /// Direct call that passes all three names unchanged, null included.
        /// </summary>
        public static bool RunEditorCommand(string editorCmd, int scriptType, string editorName, string designName, string projectName)
        {
            if (MarshalUtil.SupportUnicode) 
                return UnicodeInterfacer.RunEditorCommand(editorCmd, scriptType, editorName, designName, projectName);
            else 
                return AsciiInterfacer.RunEditorCommand(editorCmd, scriptType, editorName, designName, projectName);
        }

        /// <summary>
        /// Direct call shaped like RunEditorCommand, with moduleName in place of editorName.
        /// </summary>
        public static bool RunModuleCommand(string moduleCmd, int scriptType, string moduleName, string designName, string projectName)
        {
            if (MarshalUtil.SupportUnicode) 
                return UnicodeInterfacer.RunModuleCommand(moduleCmd, scriptType, moduleName, designName, projectName);
            else 
                return AsciiInterfacer.RunModuleCommand(moduleCmd, scriptType, moduleName, designName, projectName);
        }

        /// <summary>
        /// Returns the native int code and delivers the properties text through propsXML. It does
        /// not go through ExecuteFunction and does not log.
        /// </summary>
        public static int GetAllProperties(out string propsXML, string tabName, string propServerName, string editorName, string designName, string projectName)
        {
            // The native call fills this capturer by calling SetString, which is converted to
            // whichever delegate type the chosen binding expects.
            ReturnValueCapturer capturer = new ReturnValueCapturer();
            int ret = 0;
            if (MarshalUtil.SupportUnicode) 
                ret = UnicodeInterfacer.GetAllProperties(capturer.SetString, tabName, propServerName, editorName, designName, projectName);
            else 
                ret = AsciiInterfacer.GetAllProperties(capturer.SetString, tabName, propServerName, editorName, designName, projectName);

            // propsXML is assigned whatever ret is. If the native side never called SetString, its
            // value is whatever ReturnValueCapturer holds by default.
            propsXML = capturer.StringReturnValue;
            return ret;
        }
    }
}
