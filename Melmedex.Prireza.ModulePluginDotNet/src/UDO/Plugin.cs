/*
 * Connects user-defined output extension scripts to the native "ModulePlugin" library, which calls
 * into managed code through function pointers. SetupProxyBridge checks MarshalUtil.SupportUnicode
 * and uses one of two nested helpers; each wraps the same static *FuncImpl methods in delegates
 * with wide or narrow string marshaling and registers them under the current AppDomain id. When
 * native code calls back, each implementation looks up the script by file path through
 * PluginExtensionRegistrar, calls the matching script method, and writes the result as a block
 * string or XML to a native destination token. Exceptions become error messages and a false
 * return, and CustomizeEngineForExtensionScriptExecution adds "Lib" folders to the script's Python
 * search path.
 */
using System;
using System.IO;
using System.Collections.Generic;
using Melmedex.Prireza.CoreDotNet.Util;
using System.Runtime.InteropServices;
using Melmedex.Prireza.PluginCoreDotNet;
using Melmedex.Prireza.PluginCoreDotNet.Attributes;
using Melmedex.Prireza.PluginCoreDotNet.Util;
using Melmedex.Prireza.ModulePluginDotNet.UDO.API.Interfaces;
using Melmedex.Prireza.ModulePluginDotNet.UDO.API.Data;
using Melmedex.Prireza.ModulePluginDotNet.Common.API;
using Melmedex.Prireza.ModulePluginDotNet.Common.Impl;
using Melmedex.Prireza.ModulePluginDotNet.UDO.IO;
using Melmedex.Prireza.ModulePluginDotNet.UDO.Util;
using Melmedex.Prireza.PluginCoreDotNet.Scripting;

namespace Melmedex.Prireza.ModulePluginDotNet.UDO
{
    [Plugin]
    public class Plugin : AbstractBasePlugin
    {
        /// <summary>
        /// Both helpers are created when Plugin's statics initialize, but SetupProxyBridge asks
        /// only one of them to register its callbacks.
        /// </summary>
        private static PluginHelperUnicode g_helperUnicode = new PluginHelperUnicode();
        private static PluginHelperAscii g_helperAscii = new PluginHelperAscii();

        #region API method implementation helper methods

        /// <summary>
        /// Registers the callbacks with strings marshaled as UTF-16 (LPWStr). It is used when
        /// MarshalUtil.SupportUnicode is true.
        /// </summary>
        class PluginHelperUnicode
        {
            #region Unicode Interface

            /// <summary>
            /// The callbacks use the Cdecl convention to match the native caller. The bool result
            /// is marshaled as a single byte (U1) rather than the default four-byte Win32 BOOL.
            /// </summary>
            [UnmanagedFunctionPointer(CallingConvention.Cdecl)]
            [return: MarshalAs(UnmanagedType.U1)]
            private delegate bool GetUDSNameFunc([MarshalAs(UnmanagedType.LPWStr)] string extensionFilePath, UInt64 destToken);

            [UnmanagedFunctionPointer(CallingConvention.Cdecl)]
            [return: MarshalAs(UnmanagedType.U1)]
            private delegate bool GetUDSDescriptionFunc([MarshalAs(UnmanagedType.LPWStr)] string extensionFilePath, UInt64 destToken);

            /// <summary>
            /// The command context, input data, output data and progress monitor cross the boundary
            /// as raw 64-bit values. ComputeFuncImpl wraps them in managed proxies.
            /// </summary>
            [UnmanagedFunctionPointer(CallingConvention.Cdecl)]
            [return: MarshalAs(UnmanagedType.U1)]
            private delegate bool ComputeFunc([MarshalAs(UnmanagedType.LPWStr)] string extensionFilePath, UInt64 cmdCtxtDispatchPtr,
                UInt64 inDataPtr, UInt64 outDataPtr, [MarshalAs(UnmanagedType.LPWStr)] string propListXML, UInt64 progressMonitor);

            [UnmanagedFunctionPointer(CallingConvention.Cdecl)]
            [return: MarshalAs(UnmanagedType.U1)]
            private delegate bool GetCategoryNamesFunc([MarshalAs(UnmanagedType.LPWStr)] string extensionFilePath, UInt64 destToken,
                [MarshalAs(UnmanagedType.LPWStr)] string contextName);

            [UnmanagedFunctionPointer(CallingConvention.Cdecl)]
            [return: MarshalAs(UnmanagedType.U1)]
            private delegate bool GetContextNamesFunc([MarshalAs(UnmanagedType.LPWStr)] string extensionFilePath, UInt64 destToken);

            /// <summary>
            /// The third argument is the destination token that GetDynamicProbesFuncImpl receives
            /// as destToken.
            /// </summary>
            [UnmanagedFunctionPointer(CallingConvention.Cdecl)]
            [return: MarshalAs(UnmanagedType.U1)]
            private delegate bool GetDynamicProbesFunc([MarshalAs(UnmanagedType.LPWStr)] string extensionFilePath, UInt64 cmdCtxtDispatchPtr, UInt64 blockStringPointer);

            /// <summary>
            /// Carries two destination tokens, one for the parameter XML and one for the dynamic
            /// probe selection XML.
            /// </summary>
            [UnmanagedFunctionPointer(CallingConvention.Cdecl)]
            [return: MarshalAs(UnmanagedType.U1)]
            private delegate bool GetInputUDSParamsFunc([MarshalAs(UnmanagedType.LPWStr)] string extensionFilePath, UInt64 cmdCtxtDispatchPtr,
                UInt64 blockStringPointer1, UInt64 blockStringPointer2);

            /// <summary>
            /// The second argument is used as a destination token and the third as the quantity
            /// name in GetQuantityInfoFuncImpl, whatever the parameter names say here.
            /// </summary>
            [UnmanagedFunctionPointer(CallingConvention.Cdecl)]
            [return: MarshalAs(UnmanagedType.U1)]
            private delegate bool GetQuantityInfoFunc([MarshalAs(UnmanagedType.LPWStr)] string extensionFilePath, UInt64 blockStringPointer,
                [MarshalAs(UnmanagedType.LPWStr)] string categoryName, [MarshalAs(UnmanagedType.LPWStr)] string contextName);

            [UnmanagedFunctionPointer(CallingConvention.Cdecl)]
            [return: MarshalAs(UnmanagedType.U1)]
            private delegate bool GetQuantityNamesFunc([MarshalAs(UnmanagedType.LPWStr)] string extensionFilePath, UInt64 destToken,
                [MarshalAs(UnmanagedType.LPWStr)] string categoryName, [MarshalAs(UnmanagedType.LPWStr)] string contextName);

            [UnmanagedFunctionPointer(CallingConvention.Cdecl)]
            [return: MarshalAs(UnmanagedType.U1)]
            private delegate bool GetUDSSweepNamesFunc([MarshalAs(UnmanagedType.LPWStr)] string extensionFilePath, UInt64 destToken, 
                [MarshalAs(UnmanagedType.LPWStr)] string contextName);

            /// <summary>
            /// isValid is passed by reference as one byte, so the native caller reads back the
            /// script's verdict separately from the call's own success flag.
            /// </summary>
            [UnmanagedFunctionPointer(CallingConvention.Cdecl)]
            [return: MarshalAs(UnmanagedType.U1)]
            private delegate bool ValidateFunc([MarshalAs(UnmanagedType.LPWStr)] string extensionFilePath, UInt64 cmdCtxtDispatchPtr,
                [MarshalAs(UnmanagedType.U1)] ref bool isValid, UInt64 errorMessagesIfNotValidString,
                [MarshalAs(UnmanagedType.LPWStr)] string udsParamXML, [MarshalAs(UnmanagedType.LPWStr)] string userSelectionForDynamicProbesXML);

            #endregion

            /// <summary>
            /// The delegates are kept in static fields so they stay reachable for the life of the
            /// AppDomain. If the garbage collector reclaimed one, the function pointer held by
            /// native code would dangle. Each field binds to a static implementation on Plugin.
            /// </summary>
            private static GetUDSNameFunc g_getUDSNameDelegate = new GetUDSNameFunc(Plugin.GetUDSNameFuncImpl);
            private static GetUDSDescriptionFunc g_getUDSDescriptionDelegate = new GetUDSDescriptionFunc(Plugin.GetUDSDescriptionFuncImpl);
            private static GetContextNamesFunc g_getContextNamesDelegate = new GetContextNamesFunc(Plugin.GetContextNamesFuncImpl);
            private static GetUDSSweepNamesFunc g_getUDSSweepNamesDelegate = new GetUDSSweepNamesFunc(Plugin.GetUDSSweepNamesFuncImpl);
            private static GetCategoryNamesFunc g_getCategoryNamesDelegate = new GetCategoryNamesFunc(Plugin.GetCategoryNamesFuncImpl);
            private static ComputeFunc g_computeDelegate = new ComputeFunc(Plugin.ComputeFuncImpl);
            private static ValidateFunc g_validateDelegate = new ValidateFunc(Plugin.ValidateFuncImpl);
            private static GetInputUDSParamsFunc g_getInputUDSParamsDelegate = new GetInputUDSParamsFunc(Plugin.GetInputUDSParamsFuncImpl);
            private static GetDynamicProbesFunc g_getDynamicProbesDelegate = new GetDynamicProbesFunc(Plugin.GetDynamicProbesFuncImpl);
            private static GetQuantityNamesFunc g_getQuantityNamesDelegate = new GetQuantityNamesFunc(Plugin.GetQuantityNamesFuncImpl);
            private static GetQuantityInfoFunc g_getQuantityInfoDelegate = new GetQuantityInfoFunc(Plugin.GetQuantityInfoFuncImpl);

            /// <summary>
            /// Each registration entry point is resolved from the native library "ModulePlugin" on
            /// first call. If the library or the entry point cannot be found, the P/Invoke throws,
            /// and SetupProxyBridge catches it.
            /// </summary>
            [DllImport("ModulePlugin")]
            private static extern void RegisterGetUDSNameFunction(int appDomainID, GetUDSNameFunc func);

            [DllImport("ModulePlugin")]
            private static extern void RegisterGetUDSDescriptionFunction(int appDomainID, GetUDSDescriptionFunc func);

            [DllImport("ModulePlugin")]
            private static extern void RegisterGetContextNamesFunction(int appDomainID, GetContextNamesFunc func);

            [DllImport("ModulePlugin")]
            private static extern void RegisterGetUDSSweepNamesFunction(int appDomainID, GetUDSSweepNamesFunc func);

            [DllImport("ModulePlugin")]
            private static extern void RegisterGetCategoryNamesFunction(int appDomainID, GetCategoryNamesFunc func);

            [DllImport("ModulePlugin")]
            private static extern void RegisterGetInputUDSParamsFunction(int appDomainID, GetInputUDSParamsFunc func);

            [DllImport("ModulePlugin")]
            private static extern void RegisterGetDynamicProbesFunction(int appDomainID, GetDynamicProbesFunc func);

            [DllImport("ModulePlugin")]
            private static extern void RegisterComputeFunction(int appDomainID, ComputeFunc func);

            [DllImport("ModulePlugin")]
            private static extern void RegisterValidateFunction(int appDomainID, ValidateFunc func);

            [DllImport("ModulePlugin")]
            private static extern void RegisterGetQuantityInfoFunction(int appDomainID, GetQuantityInfoFunc func);

            [DllImport("ModulePlugin")]
            private static extern void RegisterGetQuantityNamesFunction(int appDomainID, GetQuantityNamesFunc func);

            /// <summary>
            /// Hands every callback to the native side in sequence. If one registration throws, the
            /// earlier registrations stay in place, the later ones are never made, and false is
            /// returned.
            /// </summary>
            public bool SetupProxyBridge()
            {
                try
                {
                    // Each native registration is keyed by this AppDomain's id.
                    int appDomainID = AppDomain.CurrentDomain.Id;

                    RegisterGetUDSNameFunction(appDomainID, g_getUDSNameDelegate);
                    RegisterGetUDSDescriptionFunction(appDomainID, g_getUDSDescriptionDelegate);
                    RegisterGetContextNamesFunction(appDomainID, g_getContextNamesDelegate);
                    RegisterGetUDSSweepNamesFunction(appDomainID, g_getUDSSweepNamesDelegate);
                    RegisterGetCategoryNamesFunction(appDomainID, g_getCategoryNamesDelegate);
                    RegisterComputeFunction(appDomainID, g_computeDelegate);
                    RegisterValidateFunction(appDomainID, g_validateDelegate);
                    RegisterGetInputUDSParamsFunction(appDomainID, g_getInputUDSParamsDelegate);
                    RegisterGetDynamicProbesFunction(appDomainID, g_getDynamicProbesDelegate);
                    RegisterGetQuantityInfoFunction(appDomainID, g_getQuantityInfoDelegate);
                    RegisterGetQuantityNamesFunction(appDomainID, g_getQuantityNamesDelegate);

                    return true;
                }
                catch (Exception e)
                {
                    // The failure is reported to the desktop error list, and false propagates to
                    // Plugin.SetupProxyBridge.
                    NGDesktop.AddErrorMessage(e, "Melmedex.Prireza.UDOPluginDotNet.Plugin.PluginHelperUnicode.SetupProxyBridge");
                    return false;
                }
            }
        }

        /// <summary>
        /// Mirrors PluginHelperUnicode exactly, except that strings are marshaled as ANSI (LPStr).
        /// It is used when MarshalUtil.SupportUnicode is false.
        /// </summary>
        class PluginHelperAscii
        {
            #region Ascii Interface

            [UnmanagedFunctionPointer(CallingConvention.Cdecl)]
            [return: MarshalAs(UnmanagedType.U1)]
            private delegate bool GetUDSNameFunc([MarshalAs(UnmanagedType.LPStr)] string extensionFilePath, UInt64 destToken);

            [UnmanagedFunctionPointer(CallingConvention.Cdecl)]
            [return: MarshalAs(UnmanagedType.U1)]
            private delegate bool GetUDSDescriptionFunc([MarshalAs(UnmanagedType.LPStr)] string extensionFilePath, UInt64 destToken);

            [UnmanagedFunctionPointer(CallingConvention.Cdecl)]
            [return: MarshalAs(UnmanagedType.U1)]
            private delegate bool ComputeFunc([MarshalAs(UnmanagedType.LPStr)] string extensionFilePath, UInt64 cmdCtxtDispatchPtr,
                UInt64 inDataPtr, UInt64 outDataPtr, [MarshalAs(UnmanagedType.LPStr)] string propListXML, UInt64 progressMonitor);

            [UnmanagedFunctionPointer(CallingConvention.Cdecl)]
            [return: MarshalAs(UnmanagedType.U1)]
            private delegate bool GetCategoryNamesFunc([MarshalAs(UnmanagedType.LPStr)] string extensionFilePath, UInt64 destToken,
                [MarshalAs(UnmanagedType.LPStr)] string contextName);

            [UnmanagedFunctionPointer(CallingConvention.Cdecl)]
            [return: MarshalAs(UnmanagedType.U1)]
            private delegate bool GetContextNamesFunc([MarshalAs(UnmanagedType.LPStr)] string extensionFilePath, UInt64 destToken);

            [UnmanagedFunctionPointer(CallingConvention.Cdecl)]
            [return: MarshalAs(UnmanagedType.U1)]
            private delegate bool GetDynamicProbesFunc([MarshalAs(UnmanagedType.LPStr)] string extensionFilePath, UInt64 cmdCtxtDispatchPtr, UInt64 blockStringPointer);

            [UnmanagedFunctionPointer(CallingConvention.Cdecl)]
            [return: MarshalAs(UnmanagedType.U1)]
            private delegate bool GetInputUDSParamsFunc([MarshalAs(UnmanagedType.LPStr)] string extensionFilePath, UInt64 cmdCtxtDispatchPtr,
                UInt64 blockStringPointer1, UInt64 blockStringPointer2);

            [UnmanagedFunctionPointer(CallingConvention.Cdecl)]
            [return: MarshalAs(UnmanagedType.U1)]
            private delegate bool GetQuantityInfoFunc([MarshalAs(UnmanagedType.LPStr)] string extensionFilePath, UInt64 blockStringPointer,
                [MarshalAs(UnmanagedType.LPStr)] string categoryName, [MarshalAs(UnmanagedType.LPStr)] string contextName);

            [UnmanagedFunctionPointer(CallingConvention.Cdecl)]
            [return: MarshalAs(UnmanagedType.U1)]
            private delegate bool GetQuantityNamesFunc([MarshalAs(UnmanagedType.LPStr)] string extensionFilePath, UInt64 destToken,
                [MarshalAs(UnmanagedType.LPStr)] string categoryName, [MarshalAs(UnmanagedType.LPStr)] string contextName);

            [UnmanagedFunctionPointer(CallingConvention.Cdecl)]
            [return: MarshalAs(UnmanagedType.U1)]
            private delegate bool GetUDSSweepNamesFunc([MarshalAs(UnmanagedType.LPStr)] string extensionFilePath, UInt64 destToken,
                [MarshalAs(UnmanagedType.LPStr)] string contextName);

            [UnmanagedFunctionPointer(CallingConvention.Cdecl)]
            [return: MarshalAs(UnmanagedType.U1)]
            private delegate bool ValidateFunc([MarshalAs(UnmanagedType.LPStr)] string extensionFilePath, UInt64 cmdCtxtDispatchPtr,
                [MarshalAs(UnmanagedType.U1)] ref bool isValid, UInt64 errorMessagesIfNotValidString,
                [MarshalAs(UnmanagedType.LPStr)] string udsParamXML, [MarshalAs(UnmanagedType.LPStr)] string userSelectionForDynamicProbesXML);

            #endregion

            /// <summary>
            /// These are static for the same reason as in the Unicode helper: native code keeps the
            /// function pointers, so the delegates must not be collected. They bind to the same
            /// Plugin implementations.
            /// </summary>
            private static GetUDSNameFunc g_getUDSNameDelegate = new GetUDSNameFunc(Plugin.GetUDSNameFuncImpl);
            private static GetUDSDescriptionFunc g_getUDSDescriptionDelegate = new GetUDSDescriptionFunc(Plugin.GetUDSDescriptionFuncImpl);
            private static GetContextNamesFunc g_getContextNamesDelegate = new GetContextNamesFunc(Plugin.GetContextNamesFuncImpl);
            private static GetUDSSweepNamesFunc g_getUDSSweepNamesDelegate = new GetUDSSweepNamesFunc(Plugin.GetUDSSweepNamesFuncImpl);
            private static GetCategoryNamesFunc g_getCategoryNamesDelegate = new GetCategoryNamesFunc(Plugin.GetCategoryNamesFuncImpl);
            private static ComputeFunc g_computeDelegate = new ComputeFunc(Plugin.ComputeFuncImpl);
            private static ValidateFunc g_validateDelegate = new ValidateFunc(Plugin.ValidateFuncImpl);
            private static GetInputUDSParamsFunc g_getInputUDSParamsDelegate = new GetInputUDSParamsFunc(Plugin.GetInputUDSParamsFuncImpl);
            private static GetDynamicProbesFunc g_getDynamicProbesDelegate = new GetDynamicProbesFunc(Plugin.GetDynamicProbesFuncImpl);
            private static GetQuantityInfoFunc g_getQuantityInfoDelegate = new GetQuantityInfoFunc(Plugin.GetQuantityInfoFuncImpl);
            private static GetQuantityNamesFunc g_getQuantityNamesDelegate = new GetQuantityNamesFunc(Plugin.GetQuantityNamesFuncImpl);

            /// <summary>
            /// These are the same native entry points as in the Unicode helper, declared again with
            /// the ANSI delegate types so the marshaler builds narrow-string thunks.
            /// </summary>
            [DllImport("ModulePlugin")]
            private static extern void RegisterGetUDSNameFunction(int appDomainID, GetUDSNameFunc func);

            [DllImport("ModulePlugin")]
            private static extern void RegisterGetUDSDescriptionFunction(int appDomainID, GetUDSDescriptionFunc func);

            [DllImport("ModulePlugin")]
            private static extern void RegisterGetContextNamesFunction(int appDomainID, GetContextNamesFunc func);

            [DllImport("ModulePlugin")]
            private static extern void RegisterGetUDSSweepNamesFunction(int appDomainID, GetUDSSweepNamesFunc func);

            [DllImport("ModulePlugin")]
            private static extern void RegisterGetCategoryNamesFunction(int appDomainID, GetCategoryNamesFunc func);

            [DllImport("ModulePlugin")]
            private static extern void RegisterGetInputUDSParamsFunction(int appDomainID, GetInputUDSParamsFunc func);

            [DllImport("ModulePlugin")]
            private static extern void RegisterGetDynamicProbesFunction(int appDomainID, GetDynamicProbesFunc func);

            [DllImport("ModulePlugin")]
            private static extern void RegisterComputeFunction(int appDomainID, ComputeFunc func);

            [DllImport("ModulePlugin")]
            private static extern void RegisterValidateFunction(int appDomainID, ValidateFunc func);

            [DllImport("ModulePlugin")]
            private static extern void RegisterGetQuantityInfoFunction(int appDomainID, GetQuantityInfoFunc func);

            [DllImport("ModulePlugin")]
            private static extern void RegisterGetQuantityNamesFunction(int appDomainID, GetQuantityNamesFunc func);

            /// <summary>
            /// Registers the ANSI callbacks in the same order as the Unicode helper. A failure
            /// part-way leaves the earlier registrations in place and returns false.
            /// </summary>
            public bool SetupProxyBridge()
            {
                try
                {
                    int appDomainID = AppDomain.CurrentDomain.Id;

                    RegisterGetUDSNameFunction(appDomainID, g_getUDSNameDelegate);
                    RegisterGetUDSDescriptionFunction(appDomainID, g_getUDSDescriptionDelegate);
                    RegisterGetContextNamesFunction(appDomainID, g_getContextNamesDelegate);
                    RegisterGetUDSSweepNamesFunction(appDomainID, g_getUDSSweepNamesDelegate);
                    RegisterGetCategoryNamesFunction(appDomainID, g_getCategoryNamesDelegate);
                    RegisterComputeFunction(appDomainID, g_computeDelegate);
                    RegisterValidateFunction(appDomainID, g_validateDelegate);
                    RegisterGetInputUDSParamsFunction(appDomainID, g_getInputUDSParamsDelegate);
                    RegisterGetDynamicProbesFunction(appDomainID, g_getDynamicProbesDelegate);
                    RegisterGetQuantityInfoFunction(appDomainID, g_getQuantityInfoDelegate);
                    RegisterGetQuantityNamesFunction(appDomainID, g_getQuantityNamesDelegate);

                    return true;
                }
                catch (Exception e)
                {
                    NGDesktop.AddErrorMessage(e, "Melmedex.Prireza.UDOPluginDotNet.Plugin.PluginHelperAscii.SetupProxyBridge");
                    return false;
                }
            }
        }

        #endregion

        /// <summary>
        /// Entry point for the plugin framework to connect the native bridge. It returns the chosen
        /// helper's result, or false if anything throws.
        /// </summary>
        public override bool SetupProxyBridge()
        {
            try
            {
                bool bResult = false;

                // Only one string encoding is registered per AppDomain, chosen by
                // MarshalUtil.SupportUnicode at call time.
                if (MarshalUtil.SupportUnicode)
                {
                    bResult = g_helperUnicode.SetupProxyBridge();
                }
                else
                {
                    bResult = g_helperAscii.SetupProxyBridge();
                }


                return bResult;
            }
            catch (Exception e)
            {
                // Catches exceptions raised outside the helpers' own try blocks, such as one
                // thrown while reading MarshalUtil.SupportUnicode.
                NGDesktop.AddErrorMessage(e, "Melmedex.Prireza.UDOPluginDotNet.Plugin.SetupProxyBridge");
                return false;
            }
        }

        /// <summary>
        /// Names the class an extension script must define for this plugin to load it.
        /// </summary>
        public override string GetExtensionScriptClassName()
        {
            return "UDOExtension";
        }


        /// <summary>
        /// Builds the list of folders to search, from the script's own directory upward. Each
        /// directory's "Lib" subfolder is added until a directory named "UserDefinedOutputs" is
        /// reached. For a script at X/UserDefinedOutputs/A/s.py, the list is
        /// X/UserDefinedOutputs/A/Lib and then X/UserDefinedOutputs/Lib.
        /// </summary>
        public override void CustomizeEngineForExtensionScriptExecution(IScriptingEngine scriptEngine, string scriptPath)
        {
            List<string> searchPaths = new List<string>();

            // add the "Lib" folders of the script's directory and its parents, so that it can include other scripts
            int loopCount = 0;
            try
            {
                FileInfo fileInfo = new FileInfo(scriptPath);
                DirectoryInfo info = fileInfo.Directory;

                // If no "UserDefinedOutputs" ancestor exists, the walk continues to the filesystem
                // root. It is capped at 100 directories.
                while (loopCount < 100 && info != null) // limited loop
                {
                    searchPaths.Add(Path.Combine(info.FullName, "Lib"));

                    // String.CompareTo is a culture-sensitive, case-sensitive comparison, so a
                    // folder whose name differs only in case does not stop the walk. The stopping
                    // folder's own "Lib" has already been added before the break.
                    if (info.Name.CompareTo("UserDefinedOutputs") == 0)
                        break;

                    info = info.Parent;
                    ++loopCount;
                }

            }
            catch (Exception e)
            {
                // A bad script path, for example one that FileInfo rejects, is only logged. The
                // paths collected before the exception are still registered below.
                NGDesktop.LogError(e.Message + " while scanning parent for search paths");
            }

            // --- add ironpython search paths
            foreach (string path in searchPaths)
            {
                // Paths are added nearest-first, so the script's own "Lib" folder comes before
                // those of its ancestors.
                scriptEngine.AddPythonSearchPath(path);
            }
        }

        #region Helper functions

        /// <summary>
        /// Writes the script's UDS name to the native string behind destToken. Any exception from
        /// the lookup or from the script is routed to _addUserScriptingErrorMessage and returns
        /// false; nothing is written to the token in that case.
        /// </summary>
        private static bool GetUDSNameFuncImpl(string extensionFilePath, UInt64 destToken)
        {
            try
            {
                // Looks the script up by the path the native caller supplied. The lookup runs on
                // every callback, so the extension must already be known to the registrar.
                IUDOPluginExtension script = PluginExtensionRegistrar.Instance.GetPluginExtensionThrow<IUDOPluginExtension>(extensionFilePath);
                string udsName = script.GetUDSName();
                DllInterfacer.SetStringByToken(destToken, udsName);
                return true;
            }
            catch (Exception e)
            {
                return _addUserScriptingErrorMessage(e, "GetUDSName()", extensionFilePath);
            }
        }


        /// <summary>
        /// Same pattern as GetUDSNameFuncImpl: the description string goes to destToken on success,
        /// and an exception yields false with an error message.
        /// </summary>
        private static bool GetUDSDescriptionFuncImpl(string extensionFilePath, UInt64 destToken)
        {
            try
            {
                IUDOPluginExtension script = PluginExtensionRegistrar.Instance.GetPluginExtensionThrow<IUDOPluginExtension>(extensionFilePath);
                string desc = script.GetUDSDescription();
                DllInterfacer.SetStringByToken(destToken, desc);
                return true;
            }
            catch (Exception e)
            {
                return _addUserScriptingErrorMessage(e, "GetUDSDescription()", extensionFilePath);
            }
        }

        /// <summary>
        /// Returns the script's list of context names to native code as one string.
        /// </summary>
        private static bool GetContextNamesFuncImpl(string extensionFilePath, UInt64 destToken)
        {
            try
            {
                IUDOPluginExtension script = PluginExtensionRegistrar.Instance.GetPluginExtensionThrow<IUDOPluginExtension>(extensionFilePath);
                IEnumerable<string> contextNames = script.GetContextNames();
                // Packs the whole sequence into one string, so a single token write carries the
                // entire list.
                string cBlockStr = MarshalUtil.ToCBlockString(contextNames);

                DllInterfacer.SetStringByToken(destToken, cBlockStr);
                return true;
            }
            catch (Exception e)
            {
                return _addUserScriptingErrorMessage(e, "GetContextNames()", extensionFilePath);
            }
        }

        /// <summary>
        /// Passes the native context name to the script's GetUDSSweepNames2 and returns the names
        /// as one block string. The error label uses the name without the "2" suffix.
        /// </summary>
        private static bool GetUDSSweepNamesFuncImpl(string extensionFilePath, UInt64 destToken, string contextName)
        {
            try
            {
                IUDOPluginExtension script = PluginExtensionRegistrar.Instance.GetPluginExtensionThrow<IUDOPluginExtension>(extensionFilePath);

                IEnumerable<string> udsSweepNames = script.GetUDSSweepNames2(contextName);

                string cBlockStr = MarshalUtil.ToCBlockString(udsSweepNames);

                DllInterfacer.SetStringByToken(destToken, cBlockStr);
                return true;
            }
            catch (Exception e)
            {
                return _addUserScriptingErrorMessage(e, "GetUDSSweepNames()", extensionFilePath);
            }
        }


        /// <summary>
        /// Same shape as GetUDSSweepNamesFuncImpl, but it asks the script for category names within
        /// the given context.
        /// </summary>
        private static bool GetCategoryNamesFuncImpl(string extensionFilePath, UInt64 destToken, string contextName)
        {
            try
            {
                IUDOPluginExtension script = PluginExtensionRegistrar.Instance.GetPluginExtensionThrow<IUDOPluginExtension>(extensionFilePath);
                IEnumerable<string> catNames = script.GetCategoryNames2(contextName);

                string cBlockStr = MarshalUtil.ToCBlockString(catNames);

                DllInterfacer.SetStringByToken(destToken, cBlockStr);
                return true;
            }
            catch (Exception e)
            {
                return _addUserScriptingErrorMessage(e, "GetCategoryNames()", extensionFilePath);
            }
        }

        /// <summary>
        /// Asks the script to fill a list of dynamic probes. The list is then serialized to XML
        /// through UDSDynamicProbeCollectionBlock and written to destToken.
        /// </summary>
        private static bool GetDynamicProbesFuncImpl(string extensionFilePath, UInt64 cmdCtxtDispatchPtr, UInt64 destToken)
        {
            try
            {
                IUDOPluginExtension script = PluginExtensionRegistrar.Instance.GetPluginExtensionThrow<IUDOPluginExtension>(extensionFilePath);

                // The script call and the serialization run inside a call context built from the
                // native command dispatch pointer. The using block disposes the context before the
                // method returns, even if the script throws.
                using (var ctxt = UDOApiCallContext.ScopeContext(cmdCtxtDispatchPtr, script))
                {
                    List<UDSDynamicProbes> dynamicProbes = new List<UDSDynamicProbes>();
                    // The script fills the caller-supplied list rather than returning a new one.
                    // An empty list is still serialized and written.
                    script.GetDynamicProbes(dynamicProbes);

                    UDSDynamicProbeCollectionBlock paramsBlock = new UDSDynamicProbeCollectionBlock(dynamicProbes);
                    string xml = paramsBlock.ToString();

                    DllInterfacer.SetStringByToken(destToken, xml);
                }

                return true;
            }
            catch (Exception e)
            {
                return _addUserScriptingErrorMessage(e, "GetDynamicProbes(...)", extensionFilePath);
            }
        }


        /// <summary>
        /// Collects the script's input probe parameters, solver settings and default dynamic probe
        /// selection. These are returned as two separate XML strings on two tokens.
        /// </summary>
        private static bool GetInputUDSParamsFuncImpl(string extensionFilePath, UInt64 cmdCtxtDispatchPtr,
            UInt64 UDSParamDestToken, UInt64 dynamicProbesSelectionToken)
        {
            try
            {
                IUDOPluginExtension script = PluginExtensionRegistrar.Instance.GetPluginExtensionThrow<IUDOPluginExtension>(extensionFilePath);
               
                using (var ctxt = UDOApiCallContext.ScopeContext(cmdCtxtDispatchPtr, script))
                {
                    List<UDSProbeParams> udsProbeParams = new List<UDSProbeParams>();
                    PropList solverSettings = new PropList();

                    List<UDSProbeParams> dynamicProbeSelection = new List<UDSProbeParams>();
                    // The script fills all three containers in place. They start empty, so
                    // anything the script leaves untouched is serialized as empty.
                    script.GetInputUDSParams(udsProbeParams, solverSettings, dynamicProbeSelection);

                    UDSParamBlock paramsBlock = new UDSParamBlock(udsProbeParams, solverSettings);
                    string xmlUDSParams = paramsBlock.ToString();

                    UDSProbeCollectionBlock probeCollectionBlock = new UDSProbeCollectionBlock(dynamicProbeSelection);
                    string xmlDynamicProbeSelection = probeCollectionBlock.ToString();

                    // Both XML strings are built before either token is written. An exception
                    // during serialization therefore leaves both destinations untouched.
                    DllInterfacer.SetStringByToken(UDSParamDestToken, xmlUDSParams);
                    DllInterfacer.SetStringByToken(dynamicProbesSelectionToken, xmlDynamicProbeSelection);
                }

                return true;
            }
            catch (Exception e)
            {
                return _addUserScriptingErrorMessage(e, "GetInputUDSParams(...)", extensionFilePath);
            }
        }

        /// <summary>
        /// Runs the script's computation on proxies around the native input and output data. It
        /// returns the script's own boolean rather than a fixed true.
        /// </summary>
        private static bool ComputeFuncImpl(string extensionFilePath, UInt64 cmdCtxtDispatchPtr, UInt64 inDataPtr,
            UInt64 outDataPtr, string propListXML, UInt64 progressMonitorPtr)
        {
            try
            {
                IUDOPluginExtension script = PluginExtensionRegistrar.Instance.GetPluginExtensionThrow<IUDOPluginExtension>(extensionFilePath);

                using (var ctxt = UDOApiCallContext.ScopeContext(cmdCtxtDispatchPtr, script))
                {
                    UDSInputDataProxy inData = new UDSInputDataProxy(inDataPtr);
                    IUDSOutputData outData = new UDSOutputDataProxy(outDataPtr);
                    // The extra information arrives as XML and is parsed into a PropList before
                    // the script sees it.
                    PropList infoExtra = xmlUtil.GetPropListFromXML(propListXML);

                    // The return happens inside the using block, so the call context is disposed
                    // only after Compute has finished.
                    return script.Compute(inData, outData, infoExtra, new ProgressMonitorWrapper(progressMonitorPtr));
                }
            }
            catch (Exception e)
            {
                return _addUserScriptingErrorMessage(e, "Compute(...)", extensionFilePath);
            }
        }

        /// <summary>
        /// Serializes the script's QuantityInfo for one quantity and context to XML. A null result
        /// is not treated as an error: it is only logged at debug level and returns false without
        /// adding an error message.
        /// </summary>
        private static bool GetQuantityInfoFuncImpl(string extensionFilePath, UInt64 destToken, string quantityName, string contextName)
        {
            try
            {
                IUDOPluginExtension script = PluginExtensionRegistrar.Instance.GetPluginExtensionThrow<IUDOPluginExtension>(extensionFilePath);
                QuantityInfo info = script.GetQuantityInfo2(quantityName, contextName);

                if (info == null)
                {
                    // Native code sees the same false as for an exception here, but the user sees
                    // no error entry and destToken is left unwritten.
                    NGDesktop.LogDebug("GetQuantityInfo: got null for quantity:" + quantityName + ", for context:" + contextName + "\n");
                    return false;
                }

                QuantityInfoBlock quantityInfoBlock = new QuantityInfoBlock(info);
                string xml = quantityInfoBlock.ToString();
                DllInterfacer.SetStringByToken(destToken, xml);
                return true;
            }
            catch (Exception e)
            {
                // The quantity name is included in the error label so the failing query can be
                // identified.
                return _addUserScriptingErrorMessage(e, "GetQuantityInfo(" + quantityName + ")", extensionFilePath);
            }
        }


        /// <summary>
        /// Returns the quantity names for a category and context as one block string written to
        /// destToken.
        /// </summary>
        private static bool GetQuantityNamesFuncImpl(string extensionFilePath, UInt64 destToken, string categoryName, string contextName)
        {
            try
            {
                IUDOPluginExtension script = PluginExtensionRegistrar.Instance.GetPluginExtensionThrow<IUDOPluginExtension>(extensionFilePath);

                IEnumerable<string> quantityNames = script.GetQuantityNames2(categoryName, contextName);

                string cBlockStr = MarshalUtil.ToCBlockString(quantityNames);

                DllInterfacer.SetStringByToken(destToken, cBlockStr);
                return true;
            }
            catch (Exception e)
            {
                return _addUserScriptingErrorMessage(e, "GetQuantityNames(" + categoryName + ")", extensionFilePath);
            }
        }

        /// <summary>
        /// The return value reports whether the call completed, and isValid carries the script's
        /// verdict. For example, if the script returns false with two error strings, isValid is
        /// false, both strings go to errorMessagesToken, and the method returns true. If it throws,
        /// isValid stays false and the method returns false.
        /// </summary>
        private static bool ValidateFuncImpl(string extensionFilePath, UInt64 cmdCtxtDispatchPtr,
            ref bool isValid, UInt64 errorMessagesToken, string udsParamXML, string userSelectionForDynamicProbesXML)
        {
            // isValid is cleared before anything can throw, so every failure path reports it as
            // not valid.
            isValid = false;
            try
            {
                IUDOPluginExtension script = PluginExtensionRegistrar.Instance.GetPluginExtensionThrow<IUDOPluginExtension>(extensionFilePath);
                
                using (var ctxt = UDOApiCallContext.ScopeContext(cmdCtxtDispatchPtr, script))
                {
                    // The native XML is parsed back into the same types (a List<UDSProbeParams>
                    // and a PropList) that GetInputUDSParamsFuncImpl passes to UDSParamBlock. The
                    // dynamic probe selection is parsed into its own list.
                    xmlUtil.GetUDSParamFromXml(udsParamXML, out List<UDSProbeParams> paramsFromDefinition, out PropList solverSettings);
                    xmlUtil.ProbeCollectionFromXML(userSelectionForDynamicProbesXML, out List<UDSProbeParams> dynamicProbeSelection);

                    List<string> errors = new List<string>();
                    isValid = script.Validate(errors, paramsFromDefinition, solverSettings, dynamicProbeSelection);
                    // Errors are written only when validation fails. When it passes,
                    // errorMessagesToken is not written, even if the script added messages to the
                    // list.
                    if (!isValid)
                    {
                        string errorStr = MarshalUtil.ToCBlockString(errors);
                        DllInterfacer.SetStringByToken(errorMessagesToken, errorStr);
                    }

                    return true;
                }
            }
            catch (Exception e)
            {
                return _addUserScriptingErrorMessage(e, "Validate(...)", extensionFilePath);
            }
        }
        /// <summary>
        /// Converts the exception through Utils.CreateScriptingException and posts it with a label
        /// naming the script method and file. It always returns false, so each catch block can
        /// return its result directly as the callback's failure value.
        /// </summary>
        private static bool _addUserScriptingErrorMessage(Exception e, string inScriptFunc, string scriptFile)
        {
            ScriptingException scriptingEx = Utils.CreateScriptingException(e);

            NGDesktop.AddErrorMessage(scriptingEx, "While calling \"" + inScriptFunc + "\" on UDOExtension in \"" + scriptFile + "\"");

            return false;
        }

        #endregion
    }
}
