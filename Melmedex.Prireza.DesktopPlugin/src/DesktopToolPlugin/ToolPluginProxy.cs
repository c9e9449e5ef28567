/*
 * Lets the native host library call back into managed code to run a registered tool plugin with
 * one string argument. SetupProxyBridge registers ExecuteFuncImpl with the host under the current
 * AppDomain id, going through Interfacer. Interfacer wraps the callback in a Cdecl delegate that
 * marshals strings as either wide or narrow characters. When the host invokes the callback, the
 * plugin is looked up by its extension path and executed. Every failure is reported through
 * NGDesktop.AddErrorMessage and returned as false, so no exception crosses back into native code.
 */
using System.Runtime.InteropServices;
using Melmedex.Prireza.PluginCoreDotNet;
using Melmedex.Prireza.PluginCoreDotNet.Util;
using Melmedex.Prireza.CoreDotNet.Util;

namespace Melmedex.Prireza.DesktopPlugin.DesktopToolPlugin
{
    internal class ToolPluginProxy
    {
        /// <summary>
        /// Must run before the host can execute any tool plugin; on failure the error is reported
        /// and false is returned instead of throwing.
        /// </summary>
        public static bool SetupProxyBridge()
        {
            try
            {
                Interfacer.RegisterExecuteFunction(System.AppDomain.CurrentDomain.Id, ExecuteFuncImpl);
                return true;
            }
            catch (System.Exception e)
            {
                NGDesktop.AddErrorMessage(e, "While setting up bridgeAPI for ToolPlugin");
                return false;
            }
        }

        /// <summary>
        /// Host-facing callback: returns what Execute returns. Any exception, whether from the plugin
        /// lookup or from Execute itself, is caught, reported with the path and argument, and turned
        /// into false.
        /// </summary>
        private static bool ExecuteFuncImpl(string extensionPath, string arg)
        {
            try
            {
                IToolPlugin toolPlugin = PluginExtensionRegistrar.Instance.GetPluginExtensionThrow<IToolPlugin>(extensionPath);
                return toolPlugin.Execute(arg);
            }
            catch (System.Exception e)
            {
                NGDesktop.AddErrorMessage(e, "While invoking Execute method for extension " + extensionPath + " with args=" + arg);

                return false;
            }
        }

        /// <summary>Interfacing code with unmanaged side </summary>
        private class Interfacer
        {
            /// <summary>
            /// Managed signature shared by both marshaling variants, so callers need not know which
            /// string encoding the host expects.
            /// </summary>
            public delegate bool ExecuteFunc(string extensionFile, string argument);

            private class AsciiInterfacer
            {
                [UnmanagedFunctionPointer(CallingConvention.Cdecl)]
                [return: MarshalAs(UnmanagedType.U1)]
                public delegate bool ExecuteFunc([MarshalAs(UnmanagedType.LPStr)] string extensionFile, [MarshalAs(UnmanagedType.LPStr)] string argument);

                [DllImport("desktop")]
                public static extern void RegisterExecuteFunction(int appDomainID, ExecuteFunc func);
            }

            private class UnicodeInterfacer
            {
                [UnmanagedFunctionPointer(CallingConvention.Cdecl)]
                [return: MarshalAs(UnmanagedType.U1)]
                public delegate bool ExecuteFunc([MarshalAs(UnmanagedType.LPWStr)] string extensionFile, [MarshalAs(UnmanagedType.LPWStr)] string argument);

                [DllImport("desktop")]
                public static extern void RegisterExecuteFunction(int appDomainID, ExecuteFunc func);
            }

            /// <summary>
            /// Holds every delegate handed to native code; without this reference the garbage
            /// collector could reclaim a delegate while the host still holds its function pointer.
            /// </summary>
            private static System.Collections.Generic.List<object> references = new System.Collections.Generic.List<object>();

            public static void RegisterExecuteFunction(int appDomainID, ExecuteFunc func)
            {
                object funcRef = null;
                // Picks the wide-string (LPWStr) or narrow-string (LPStr) variant so both string
                // arguments arrive in the encoding the host supports.
                if (MarshalUtil.SupportUnicode)
                {
                    var f = new UnicodeInterfacer.ExecuteFunc(func);
                    UnicodeInterfacer.RegisterExecuteFunction(appDomainID, f);
                    funcRef = f;
                }
                else
                {
                    var f = new AsciiInterfacer.ExecuteFunc(func);
                    AsciiInterfacer.RegisterExecuteFunction(appDomainID, f);
                    funcRef = f;
                }

                // Kept for the life of the process; nothing is ever removed, so registering
                // repeatedly grows the list.
                references.Add(funcRef);
            }
        }
    }
}
