/*
 * Bridges a native scheduler plugin library to managed scheduler extensions. On setup, Plugin
 * picks one of two helpers based on MarshalUtil.SupportUnicode, and that helper registers eight
 * cdecl callbacks with the native DLL, each tagged with the current AppDomain id. When native code
 * calls back, a static *FuncImpl method looks up the ISchedulerPluginExtension registered for the
 * given extension file path and calls the matching abstract method. It passes the result back
 * through a ref int or by handing a string to DllInterfacer.SetStringByToken with the caller's
 * token. Each callback returns true on success, or logs the exception through
 * NGDesktop.AddErrorMessage and returns false, so managed exceptions are not thrown back into
 * native code.
 */
using System;
using System.Runtime.InteropServices;
using Melmedex.Prireza.CoreDotNet.Util;
using Melmedex.Prireza.PluginCoreDotNet;
using Melmedex.Prireza.PluginCoreDotNet.Attributes;
using Melmedex.Prireza.PluginCoreDotNet.Interfaces;
using Melmedex.Prireza.PluginCoreDotNet.Util;

namespace Melmedex.Prireza.SchedulerPluginDotNet
{
    // Interface that dependent plugin has to implement
    public abstract class ISchedulerPluginExtension : IPluginExtension
    {
        /// <summary>
        /// Reached through IsLaunchedInYourEnvironmentFuncImpl, which converts the result to an int
        /// for native code: true becomes 1 and false becomes 0.
        /// </summary>
        public abstract bool IsProductLaunchedInYourEnvironment    ();
        /// <summary>
        /// The returned string goes to native code through DllInterfacer.SetStringByToken, using
        /// the token the native caller supplied.
        /// </summary>
        public abstract string GetSchedulerDisplayName             ();
        /// <summary>
        /// Delivered to native code the same way as the display name, by token rather than by
        /// return value.
        /// </summary>
        public abstract string GetThisJobID                        ();
        public abstract string GetTempDirectory                    ();
        /// <summary>
        /// Reached through GetMessageStringForSigTermFuncImpl; the string is written to the
        /// caller's token and is never inspected on the managed side.
        /// </summary>
        public abstract string GetMessageStringForSigTerm          ();
        /// <summary>
        /// Reached through GetUseRSMForEngineLaunchFuncImpl, which reports true as 1 and false as 0
        /// in the native caller's int.
        /// </summary>
        public abstract bool   GetUseRSMForEngineLaunch            ();
        /// <summary>
        /// The native callback for this method is registered under the shorter name
        /// MachineListForDistribution, so a search by that name finds
        /// GetMachineListForDistributionFuncImpl rather than this method.
        /// </summary>
        public abstract string GetMachineListAvailableForDistribution();
        /// <summary>
        /// Its int result is copied unchanged into the native caller's retVal. Any value, including
        /// zero or a negative number, is passed through as is, because the callback's bool only
        /// says whether the call finished without an exception.
        /// </summary>
        public abstract int    LaunchProcess(string hostName, string exePathName, string arg1, string arg2);
    }

    /// <summary>
    /// Plugin holds one helper per string encoding, plus the static callback implementations. The
    /// delegates of both helpers point to these same implementations, so changing a behaviour in a
    /// *FuncImpl method affects both encodings.
    /// </summary>
    [PluginAttribute]
    public class Plugin : AbstractBasePlugin
    {
        //######################################### reg plugin start
        public override bool SetupProxyBridge()
        {
            try
            {
                // Only one helper registers per call. Under Unicode, native code passes strings as
                // UTF-16 (LPWStr); otherwise it passes narrow ANSI strings (LPStr). The chosen
                // helper's own catch handles errors that occur during registration.
                return (MarshalUtil.SupportUnicode) ? g_helperUnicode.SetupProxyBridge() : g_helperAscii.SetupProxyBridge();
            }
            catch (System.Exception e)
            {
                // This catch only covers exceptions raised outside the helper's own handler, such
                // as an exception from reading MarshalUtil.SupportUnicode. Like the helper, it
                // logs the exception and reports failure as false.
                NGDesktop.AddErrorMessage(e, "Melmedex.Prireza.SchedulerPluginDotNet.Plugin.SetupProxyBridge");
                return false;
            }
        }
        /// <summary>
        /// Returns the same constant on every call. Any code that matches on this name must change
        /// together with it.
        /// </summary>
        public override string GetExtensionScriptClassName() { return "SchedulerExtension"; }

        /// <summary>
        /// Both helpers are created when the Plugin type is initialised, even though
        /// SetupProxyBridge uses only one of them. The helpers hold no instance state, because
        /// their delegates live in static fields.
        /// </summary>
        private static PluginHelperUnicode g_helperUnicode  = new PluginHelperUnicode();
        private static PluginHelperAscii   g_helperAscii    = new PluginHelperAscii();

        /// <summary>
        /// Declares the imports and callback delegate types in which every string parameter is
        /// marshalled as LPWStr, a null-terminated UTF-16 string.
        /// </summary>
        class PluginHelperUnicode
        {
            /// <summary>
            /// Each Register* import passes the AppDomain id as a 32-bit int (I4) and converts the
            /// delegate into a native function pointer (FunctionPtr) that the DLL can call later.
            /// </summary>
            [DllImport("PrirezaCOMSchedulerPluginDll")]
            static extern void RegisterIsLaunchedInYourEnvironmentFunction([MarshalAs(UnmanagedType.I4)]     int appDomainID, [MarshalAs(UnmanagedType.FunctionPtr)] IsLaunchedInYourEnvironmentFunc func);
            [DllImport("PrirezaCOMSchedulerPluginDll")]
            static extern void RegisterGetSchedulerDisplayNameFunction([MarshalAs(UnmanagedType.I4)]        int appDomainID, [MarshalAs(UnmanagedType.FunctionPtr)] GetSchedulerDisplayNameFunc func);
            [DllImport("PrirezaCOMSchedulerPluginDll")]
            static extern void RegisterGetThisJobIDFunction([MarshalAs(UnmanagedType.I4)]                  int appDomainID, [MarshalAs(UnmanagedType.FunctionPtr)] GetThisJobIDFunc func);
            [DllImport("PrirezaCOMSchedulerPluginDll")]
            static extern void RegisterGetTempDirectoryFunction([MarshalAs(UnmanagedType.I4)]              int appDomainID, [MarshalAs(UnmanagedType.FunctionPtr)] GetTempDirectoryFunc func);
            [DllImport("PrirezaCOMSchedulerPluginDll")]
            static extern void RegisterGetMessageStringForSigTermFunction([MarshalAs(UnmanagedType.I4)]    int appDomainID, [MarshalAs(UnmanagedType.FunctionPtr)] GetMessageStringForSigTermFunc func);
            [DllImport("PrirezaCOMSchedulerPluginDll")]
            static extern void RegisterGetUseRSMForEngineLaunchFunction([MarshalAs(UnmanagedType.I4)]      int appDomainID, [MarshalAs(UnmanagedType.FunctionPtr)] GetUseRSMForEngineLaunchFunc func);
            [DllImport("PrirezaCOMSchedulerPluginDll")]
            static extern void RegisterGetMachineListForDistributionFunction([MarshalAs(UnmanagedType.I4)] int appDomainID, [MarshalAs(UnmanagedType.FunctionPtr)] GetMachineListForDistributionFunc func);
            [DllImport("PrirezaCOMSchedulerPluginDll")]
            static extern void RegisterLaunchProcessFunction([MarshalAs(UnmanagedType.I4)]                 int appDomainID, [MarshalAs(UnmanagedType.FunctionPtr)] LaunchProcessFunc func);

            /// <summary>
            /// Registers all eight callbacks in a fixed sequence. It returns true only if every
            /// registration call returns without throwing.
            /// </summary>
            public bool SetupProxyBridge()
            {
                try
                {
                    // The id of the domain that owns the delegates travels with every
                    // registration, so each callback pointer is paired with the domain it belongs
                    // to.
                    int CurrentAppDomainID = AppDomain.CurrentDomain.Id;
                    // If a registration throws, for example DllNotFoundException or
                    // EntryPointNotFoundException, the registrations already made stay in place.
                    // The later ones are skipped, and the method returns false.
                    RegisterIsLaunchedInYourEnvironmentFunction(CurrentAppDomainID, g_isLaunchedInYourEnvironmentDelegate);
                    RegisterGetSchedulerDisplayNameFunction(CurrentAppDomainID, g_getSchedulerDisplayNameDelegate);
                    RegisterGetThisJobIDFunction(CurrentAppDomainID, g_getThisJobIDDelegate);
                    RegisterGetTempDirectoryFunction(CurrentAppDomainID, g_getTempDirectoryDelegate);
                    RegisterGetMessageStringForSigTermFunction(CurrentAppDomainID, g_getMessageStringForSigTermDelegate);
                    RegisterGetUseRSMForEngineLaunchFunction(CurrentAppDomainID, g_getUseRSMForEngineLaunchDelegate);
                    RegisterGetMachineListForDistributionFunction(CurrentAppDomainID, g_getMachineListForDistributionDelegate);
                    RegisterLaunchProcessFunction(CurrentAppDomainID, g_launchProcessDelegate);
                    return true;
                }
                catch (System.Exception e)
                {
                    // The context string names the Unicode helper, which lets a logged failure be
                    // told apart from one in the ANSI helper.
                    NGDesktop.AddErrorMessage(e, "Melmedex.Prireza.SchedulerPluginDotNet.Plugin.PluginHelperUnicode.SetupProxyBridge");
                    return false;
                }
            }
        
            /// <summary>
            /// These delegates are kept in static fields so that the garbage collector cannot
            /// reclaim them while the native DLL still holds their function pointers. A delegate
            /// created inline at the registration call could be collected after the call, leaving
            /// native code with a dangling pointer. Each delegate wraps the matching static Plugin
            /// implementation.
            /// </summary>
            static IsLaunchedInYourEnvironmentFunc      g_isLaunchedInYourEnvironmentDelegate   = new IsLaunchedInYourEnvironmentFunc   (Plugin.IsLaunchedInYourEnvironmentFuncImpl);
            static GetSchedulerDisplayNameFunc          g_getSchedulerDisplayNameDelegate       = new GetSchedulerDisplayNameFunc       (Plugin.GetSchedulerDisplayNameFuncImpl);
            static GetThisJobIDFunc                     g_getThisJobIDDelegate                  = new GetThisJobIDFunc                  (Plugin.GetThisJobIDFuncImpl);
            static GetTempDirectoryFunc                 g_getTempDirectoryDelegate              = new GetTempDirectoryFunc              (Plugin.GetTempDirectoryFuncImpl);
            static GetMessageStringForSigTermFunc       g_getMessageStringForSigTermDelegate    = new GetMessageStringForSigTermFunc    (Plugin.GetMessageStringForSigTermFuncImpl);
            static GetUseRSMForEngineLaunchFunc         g_getUseRSMForEngineLaunchDelegate      = new GetUseRSMForEngineLaunchFunc      (Plugin.GetUseRSMForEngineLaunchFuncImpl);
            static GetMachineListForDistributionFunc    g_getMachineListForDistributionDelegate = new GetMachineListForDistributionFunc (Plugin.GetMachineListForDistributionFuncImpl);
            static LaunchProcessFunc                    g_launchProcessDelegate                 = new LaunchProcessFunc                 (Plugin.LaunchProcessFuncImpl);

            /// <summary>
            /// Every callback uses the cdecl calling convention and returns its bool as a single
            /// byte (U1). Native code therefore sees 1 for success and 0 for a caught exception,
            /// which is the only failure signal it receives.
            /// </summary>
            [UnmanagedFunctionPointer(CallingConvention.Cdecl)]
            [return: MarshalAsAttribute(UnmanagedType.U1)]
            delegate bool IsLaunchedInYourEnvironmentFunc([MarshalAs(UnmanagedType.LPWStr)] string extensionFilePath, ref int retVal);
            /// <summary>
            /// destToken is an opaque 64-bit value from native code. The managed side never
            /// interprets it and only hands it back to DllInterfacer.SetStringByToken.
            /// </summary>
            [UnmanagedFunctionPointer(CallingConvention.Cdecl)]
            [return: MarshalAsAttribute(UnmanagedType.U1)]
            delegate bool GetSchedulerDisplayNameFunc([MarshalAs(UnmanagedType.LPWStr)] string extensionFilePath, UInt64 destToken);
            [UnmanagedFunctionPointer(CallingConvention.Cdecl)]
            [return: MarshalAsAttribute(UnmanagedType.U1)]
            delegate bool GetThisJobIDFunc([MarshalAs(UnmanagedType.LPWStr)] string extensionFilePath, UInt64 destToken);
            [UnmanagedFunctionPointer(CallingConvention.Cdecl)]
            [return: MarshalAsAttribute(UnmanagedType.U1)]
            delegate bool GetTempDirectoryFunc([MarshalAs(UnmanagedType.LPWStr)] string extensionFilePath, UInt64 destToken);
            [UnmanagedFunctionPointer(CallingConvention.Cdecl)]
            [return: MarshalAsAttribute(UnmanagedType.U1)]
            delegate bool GetMessageStringForSigTermFunc([MarshalAs(UnmanagedType.LPWStr)] string extensionFilePath, UInt64 destToken);
            [UnmanagedFunctionPointer(CallingConvention.Cdecl)]
            [return: MarshalAsAttribute(UnmanagedType.U1)]
            delegate bool GetUseRSMForEngineLaunchFunc([MarshalAs(UnmanagedType.LPWStr)] string extensionFilePath, ref int retVal);
            [UnmanagedFunctionPointer(CallingConvention.Cdecl)]
            [return: MarshalAsAttribute(UnmanagedType.U1)]
            delegate bool GetMachineListForDistributionFunc([MarshalAs(UnmanagedType.LPWStr)] string extensionFilePath, UInt64 destToken);
            /// <summary>
            /// The parameter order is the extension path, then retVal, then host, executable path
            /// and two arguments. This order must match the native function pointer type exactly,
            /// because marshalling maps the arguments by position.
            /// </summary>
            [UnmanagedFunctionPointer(CallingConvention.Cdecl)]
            [return: MarshalAsAttribute(UnmanagedType.U1)]
            delegate bool LaunchProcessFunc([MarshalAs(UnmanagedType.LPWStr)] string extensionFilePath, ref int retVal, [MarshalAs(UnmanagedType.LPWStr)] string host, [MarshalAs(UnmanagedType.LPWStr)] string exePathName, [MarshalAs(UnmanagedType.LPWStr)] string arg1, [MarshalAs(UnmanagedType.LPWStr)] string arg2);
        }
        
        /// <summary>
        /// Mirrors PluginHelperUnicode exactly, except that strings are marshalled as LPStr. Both
        /// helpers import the same entry points from the same DLL, so adding or changing a callback
        /// requires matching edits in both.
        /// </summary>
        class PluginHelperAscii
        {
            /// <summary>
            /// The import signatures are identical to the Unicode ones; only the delegate types
            /// passed in differ, because their string marshalling differs.
            /// </summary>
            [DllImport("PrirezaCOMSchedulerPluginDll")]
            static extern void RegisterIsLaunchedInYourEnvironmentFunction([MarshalAs(UnmanagedType.I4)]     int appDomainID, [MarshalAs(UnmanagedType.FunctionPtr)] IsLaunchedInYourEnvironmentFunc func);
            [DllImport("PrirezaCOMSchedulerPluginDll")]
            static extern void RegisterGetSchedulerDisplayNameFunction([MarshalAs(UnmanagedType.I4)]        int appDomainID, [MarshalAs(UnmanagedType.FunctionPtr)] GetSchedulerDisplayNameFunc func);
            [DllImport("PrirezaCOMSchedulerPluginDll")]
            static extern void RegisterGetThisJobIDFunction([MarshalAs(UnmanagedType.I4)]                  int appDomainID, [MarshalAs(UnmanagedType.FunctionPtr)] GetThisJobIDFunc func);
            [DllImport("PrirezaCOMSchedulerPluginDll")]
            static extern void RegisterGetTempDirectoryFunction([MarshalAs(UnmanagedType.I4)]              int appDomainID, [MarshalAs(UnmanagedType.FunctionPtr)] GetTempDirectoryFunc func);
            [DllImport("PrirezaCOMSchedulerPluginDll")]
            static extern void RegisterGetMessageStringForSigTermFunction([MarshalAs(UnmanagedType.I4)]    int appDomainID, [MarshalAs(UnmanagedType.FunctionPtr)] GetMessageStringForSigTermFunc func);
            [DllImport("PrirezaCOMSchedulerPluginDll")]
            static extern void RegisterGetUseRSMForEngineLaunchFunction([MarshalAs(UnmanagedType.I4)]      int appDomainID, [MarshalAs(UnmanagedType.FunctionPtr)] GetUseRSMForEngineLaunchFunc func);
            [DllImport("PrirezaCOMSchedulerPluginDll")]
            static extern void RegisterGetMachineListForDistributionFunction([MarshalAs(UnmanagedType.I4)] int appDomainID, [MarshalAs(UnmanagedType.FunctionPtr)] GetMachineListForDistributionFunc func);
            [DllImport("PrirezaCOMSchedulerPluginDll")]
            static extern void RegisterLaunchProcessFunction([MarshalAs(UnmanagedType.I4)]                 int appDomainID, [MarshalAs(UnmanagedType.FunctionPtr)] LaunchProcessFunc func);

            /// <summary>
            /// Performs the same eight registrations in the same order as the Unicode helper, and
            /// follows the same rule of true only when every call completes.
            /// </summary>
            public bool SetupProxyBridge()
            {
                try
                {
                    // The same AppDomain id tag is used as in the Unicode helper.
                    int CurrentAppDomainID = AppDomain.CurrentDomain.Id;
                    RegisterIsLaunchedInYourEnvironmentFunction(CurrentAppDomainID, g_isLaunchedInYourEnvironmentDelegate);
                    RegisterGetSchedulerDisplayNameFunction(CurrentAppDomainID, g_getSchedulerDisplayNameDelegate);
                    RegisterGetThisJobIDFunction(CurrentAppDomainID, g_getThisJobIDDelegate);
                    RegisterGetTempDirectoryFunction(CurrentAppDomainID, g_getTempDirectoryDelegate);
                    RegisterGetMessageStringForSigTermFunction(CurrentAppDomainID, g_getMessageStringForSigTermDelegate);
                    RegisterGetUseRSMForEngineLaunchFunction(CurrentAppDomainID, g_getUseRSMForEngineLaunchDelegate);
                    RegisterGetMachineListForDistributionFunction(CurrentAppDomainID, g_getMachineListForDistributionDelegate);
                    // The last registration; the method returns true only once it has completed.
                    RegisterLaunchProcessFunction(CurrentAppDomainID, g_launchProcessDelegate);
                    return true;
                }
                catch (System.Exception e)
                {
                    // The context string names the ANSI helper, so a logged registration failure
                    // shows which encoding was in use.
                    NGDesktop.AddErrorMessage(e, "Melmedex.Prireza.SchedulerPluginDotNet.Plugin.PluginHelperAscii.SetupProxyBridge");
                    return false;
                }
            }

            /// <summary>
            /// The ANSI delegate types differ from the Unicode ones, so these delegates are
            /// separate instances. They are still kept static for the same lifetime reason, and
            /// they call the same Plugin implementations.
            /// </summary>
            static IsLaunchedInYourEnvironmentFunc      g_isLaunchedInYourEnvironmentDelegate   = new IsLaunchedInYourEnvironmentFunc   (Plugin.IsLaunchedInYourEnvironmentFuncImpl);
            static GetSchedulerDisplayNameFunc          g_getSchedulerDisplayNameDelegate       = new GetSchedulerDisplayNameFunc       (Plugin.GetSchedulerDisplayNameFuncImpl);
            static GetThisJobIDFunc                     g_getThisJobIDDelegate                  = new GetThisJobIDFunc                  (Plugin.GetThisJobIDFuncImpl);
            static GetTempDirectoryFunc                 g_getTempDirectoryDelegate              = new GetTempDirectoryFunc              (Plugin.GetTempDirectoryFuncImpl);
            static GetMessageStringForSigTermFunc       g_getMessageStringForSigTermDelegate    = new GetMessageStringForSigTermFunc    (Plugin.GetMessageStringForSigTermFuncImpl);
            static GetUseRSMForEngineLaunchFunc         g_getUseRSMForEngineLaunchDelegate      = new GetUseRSMForEngineLaunchFunc      (Plugin.GetUseRSMForEngineLaunchFuncImpl);
            static GetMachineListForDistributionFunc    g_getMachineListForDistributionDelegate = new GetMachineListForDistributionFunc (Plugin.GetMachineListForDistributionFuncImpl);
            static LaunchProcessFunc                    g_launchProcessDelegate                 = new LaunchProcessFunc                 (Plugin.LaunchProcessFuncImpl);

            /// <summary>
            /// On entry, LPStr treats each incoming native string as a null-terminated narrow
            /// string in the system ANSI code page and converts it to a managed string.
            /// </summary>
            [UnmanagedFunctionPointer(CallingConvention.Cdecl)]
            [return: MarshalAsAttribute(UnmanagedType.U1)]
            delegate bool IsLaunchedInYourEnvironmentFunc([MarshalAs(UnmanagedType.LPStr)] string extensionFilePath, ref int retVal);
            [UnmanagedFunctionPointer(CallingConvention.Cdecl)]
            [return: MarshalAsAttribute(UnmanagedType.U1)]
            delegate bool GetSchedulerDisplayNameFunc([MarshalAs(UnmanagedType.LPStr)] string extensionFilePath, UInt64 destToken);
            [UnmanagedFunctionPointer(CallingConvention.Cdecl)]
            [return: MarshalAsAttribute(UnmanagedType.U1)]
            delegate bool GetThisJobIDFunc([MarshalAs(UnmanagedType.LPStr)] string extensionFilePath, UInt64 destToken);
            [UnmanagedFunctionPointer(CallingConvention.Cdecl)]
            [return: MarshalAsAttribute(UnmanagedType.U1)]
            delegate bool GetTempDirectoryFunc([MarshalAs(UnmanagedType.LPStr)] string extensionFilePath, UInt64 destToken);
            [UnmanagedFunctionPointer(CallingConvention.Cdecl)]
            [return: MarshalAsAttribute(UnmanagedType.U1)]
            delegate bool GetMessageStringForSigTermFunc([MarshalAs(UnmanagedType.LPStr)] string extensionFilePath, UInt64 destToken);
            [UnmanagedFunctionPointer(CallingConvention.Cdecl)]
            [return: MarshalAsAttribute(UnmanagedType.U1)]
            delegate bool GetUseRSMForEngineLaunchFunc([MarshalAs(UnmanagedType.LPStr)] string extensionFilePath, ref int retVal);
            [UnmanagedFunctionPointer(CallingConvention.Cdecl)]
            [return: MarshalAsAttribute(UnmanagedType.U1)]
            delegate bool GetMachineListForDistributionFunc([MarshalAs(UnmanagedType.LPStr)] string extensionFilePath, UInt64 destToken);
            /// <summary>
            /// Uses the same positional layout as the Unicode LaunchProcessFunc, with all five
            /// strings marshalled as LPStr.
            /// </summary>
            [UnmanagedFunctionPointer(CallingConvention.Cdecl)]
            [return: MarshalAsAttribute(UnmanagedType.U1)]
            delegate bool LaunchProcessFunc([MarshalAs(UnmanagedType.LPStr)] string extensionFilePath, ref int retVal, [MarshalAs(UnmanagedType.LPStr)] string host, [MarshalAs(UnmanagedType.LPStr)] string exePathName, [MarshalAs(UnmanagedType.LPStr)] string arg1, [MarshalAs(UnmanagedType.LPStr)] string arg2);
        }
                
        //######################################### native->dotnet functions
        
        static bool IsLaunchedInYourEnvironmentFuncImpl(string extensionFilePath, ref int retVal)
        {
            // Trace: if the extension returns true, retVal becomes 1 and the method returns true.
            // If the lookup or the extension call throws, the assignment never runs, retVal keeps
            // whatever the native caller stored, and the method returns false.
            try
            {
                // Extensions are found by the file path that native code supplies. A path with no
                // registered ISchedulerPluginExtension lands in the catch below.
                ISchedulerPluginExtension schedulerPluginExtension = PluginExtensionRegistrar.Instance.GetPluginExtensionThrow<ISchedulerPluginExtension>(extensionFilePath);
                retVal = (schedulerPluginExtension.IsProductLaunchedInYourEnvironment()) ? 1 : 0;
                return true;
            }
            catch (Exception e)
            {
                NGDesktop.AddErrorMessage(e, "Melmedex.Prireza.SchedulerPluginDotNet.Plugin.IsLaunchedInYourEnvironmentFuncImpl");
                return false;
            }
        }

        /// <summary>
        /// All string-returning callbacks follow one pattern: resolve the extension, call it, then
        /// write the result to native memory identified by destToken.
        /// </summary>
        static bool GetSchedulerDisplayNameFuncImpl(string extensionFilePath, UInt64 destToken)
        {
            try
            {
                ISchedulerPluginExtension schedulerPluginExtension = PluginExtensionRegistrar.Instance.GetPluginExtensionThrow<ISchedulerPluginExtension>(extensionFilePath);
                string stringToReturn = schedulerPluginExtension.GetSchedulerDisplayName();
                // Failures here, such as an invalid token, are caught by the same handler as a
                // failed lookup. The caller then receives false, and its string may not have been
                // written.
                DllInterfacer.SetStringByToken(destToken, stringToReturn);
                return true;
            }
            catch (Exception e)
            {
                NGDesktop.AddErrorMessage(e, "Melmedex.Prireza.SchedulerPluginDotNet.Plugin.GetSchedulerDisplayNameFuncImpl");
                return false;
            }
        }

        /// <summary>
        /// Follows the same resolve, call and write-by-token path as
        /// GetSchedulerDisplayNameFuncImpl, using the extension's job id.
        /// </summary>
        static bool GetThisJobIDFuncImpl(string extensionFilePath, UInt64 destToken)
        {
            try
            {
                ISchedulerPluginExtension schedulerPluginExtension = PluginExtensionRegistrar.Instance.GetPluginExtensionThrow<ISchedulerPluginExtension>(extensionFilePath);
                string stringToReturn = schedulerPluginExtension.GetThisJobID();
                DllInterfacer.SetStringByToken(destToken, stringToReturn);
                return true;
            }
            catch (Exception e)
            {
                NGDesktop.AddErrorMessage(e, "Melmedex.Prireza.SchedulerPluginDotNet.Plugin.GetThisJobIDFuncImpl");
                return false;
            }
        }

        /// <summary>
        /// Follows the same token-writing pattern, with the extension's temp directory string.
        /// </summary>
        static bool GetTempDirectoryFuncImpl(string extensionFilePath, UInt64 destToken)
        {
            try
            {
                ISchedulerPluginExtension schedulerPluginExtension = PluginExtensionRegistrar.Instance.GetPluginExtensionThrow<ISchedulerPluginExtension>(extensionFilePath);
                string stringToReturn = schedulerPluginExtension.GetTempDirectory();
                DllInterfacer.SetStringByToken(destToken, stringToReturn);
                return true;
            }
            catch (Exception e)
            {
                NGDesktop.AddErrorMessage(e, "Melmedex.Prireza.SchedulerPluginDotNet.Plugin.GetTempDirectoryFuncImpl");
                return false;
            }
        }

        /// <summary>
        /// Follows the same token-writing pattern. The string is passed through without any check
        /// of its content.
        /// </summary>
        static bool GetMessageStringForSigTermFuncImpl(string extensionFilePath, UInt64 destToken)
        {
            try
            {
                ISchedulerPluginExtension schedulerPluginExtension = PluginExtensionRegistrar.Instance.GetPluginExtensionThrow<ISchedulerPluginExtension>(extensionFilePath);
                string stringToReturn = schedulerPluginExtension.GetMessageStringForSigTerm();
                DllInterfacer.SetStringByToken(destToken, stringToReturn);
                return true;
            }
            catch (Exception e)
            {
                NGDesktop.AddErrorMessage(e, "Melmedex.Prireza.SchedulerPluginDotNet.Plugin.GetMessageStringForSigTermFuncImpl");
                return false;
            }
        }

        /// <summary>
        /// Converts the extension's bool to an int for native code. For example, false leads to
        /// retVal 0 and a return of true, which still counts as a successful call.
        /// </summary>
        static bool GetUseRSMForEngineLaunchFuncImpl(string extensionFilePath, ref int retVal)
        {
            try
            {
                ISchedulerPluginExtension schedulerPluginExtension = PluginExtensionRegistrar.Instance.GetPluginExtensionThrow<ISchedulerPluginExtension>(extensionFilePath);
                retVal = (schedulerPluginExtension.GetUseRSMForEngineLaunch()) ? 1 : 0;
                return true;
            }
            catch (Exception e)
            {
                NGDesktop.AddErrorMessage(e, "Melmedex.Prireza.SchedulerPluginDotNet.Plugin.GetUseRSMForEngineLaunchFuncImpl");
                return false;
            }
        }

        /// <summary>
        /// The native-facing name drops "Available", but the method it calls is
        /// GetMachineListAvailableForDistribution. The list string is forwarded without parsing.
        /// </summary>
        static bool GetMachineListForDistributionFuncImpl(string extensionFilePath, UInt64 destToken)
        {
            try
            {
                ISchedulerPluginExtension schedulerPluginExtension = PluginExtensionRegistrar.Instance.GetPluginExtensionThrow<ISchedulerPluginExtension>(extensionFilePath);
                string stringToReturn = schedulerPluginExtension.GetMachineListAvailableForDistribution();
                DllInterfacer.SetStringByToken(destToken, stringToReturn);
                return true;
            }
            catch (Exception e)
            {
                NGDesktop.AddErrorMessage(e, "Melmedex.Prireza.SchedulerPluginDotNet.Plugin.GetMachineListForDistributionFuncImpl");
                return false;
            }
        }

        /// <summary>
        /// The host, executable path and arguments arrive already converted to managed strings by
        /// whichever helper's delegate native code called.
        /// </summary>
        static bool LaunchProcessFuncImpl(string extensionFilePath, ref int retVal, string hostName, string exePathName, string arg1, string arg2)
        {
            try
            {
                ISchedulerPluginExtension schedulerPluginExtension = PluginExtensionRegistrar.Instance.GetPluginExtensionThrow<ISchedulerPluginExtension>(extensionFilePath);
                // The extension's int is copied directly into retVal. For example, a result of 3
                // reaches native code as 3 together with a return of true; if the call throws,
                // native code receives false and its own retVal is left unchanged.
                retVal = schedulerPluginExtension.LaunchProcess(hostName, exePathName, arg1, arg2);
                return true;
            }
            catch (Exception e)
            {
                NGDesktop.AddErrorMessage(e, "Melmedex.Prireza.SchedulerPluginDotNet.Plugin.PluginHelperAscii.LaunchProcessFuncImpl");
                return false;
            }
        }
    }
}
