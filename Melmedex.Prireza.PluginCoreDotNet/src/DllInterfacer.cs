using System;
using System.Collections.Generic;
using System.Runtime.InteropServices;

using Melmedex.Prireza.CoreDotNet.Util;

namespace Melmedex.Prireza.PluginCoreDotNet
{
	/// <summary>
	/// This class drives C++ ==> C# data transfer between the plugin core and the plugin evaluator framework.
	/// Both the plugin core DLL and the plugin evaluator framework are managed DLL's implemented in C# and must
	/// transfer information using unmanaged function calls.  Because the two DLL's share no internal core DLL code,
	/// they must also share function addresses using an intermediate, unmanaged C++ DLL that can "see" both contexts.
	/// </summary>
	/// <remarks>
	/// This class in the plugin evaluator registers delegates within the core DLL that can then be called from the plugin
	/// evaluator directly using those registered delegates.  This is done through the PluginCore C++ unmanaged DLL. Calling
	/// a registration function in the PluginCore DLL with a managed function callback causes the managed delegate function
	/// pointer to be copied to an unmanaged memory location within the PluginCore DLL.  The PluginCore DLL retains this
	/// information for later use.  The DLL interface also handles remarshalling
	/// parameters across the DLL boundary, as Unicode or ASCII strings depending on the marshalling support.
	/// </remarks>
	internal class DllInterfacer
	{
		
		/// <summary>
		/// Calls through to the unmanaged DLL interface to register a function in that DLL that creates a new <see cref="AppDomain"/> on demand.
        /// All plugin proxy bridge operations must be performed in a different <see cref="AppDomain"/> from the main C# engine <see cref="AppDomain">application domain</see>
        /// in order to provide the needed encapsulation.
        /// </summary>
        /// <param name="func">Function callback</param>
        /// <param name="wrappedDelegates">Output: delegate wrappings</param>
        /// <remarks>
        /// The main internal core DLL code replaces its
        /// own default mechanism for creating an engine <see cref="AppDomain"/> to the mechanism implemented
        /// here when this registration function is called.
        /// </remarks>
        public static void RegisterCreateNewAppDomainFunction(CreateAndInitNewAppDomainFunctor func, List<Object> wrappedDelegates)
        {
            if (MarshalUtil.SupportUnicode)
            {
                DllInterfacerUnicode.CreateAndInitNewAppDomainFunctor delegWrapper = new DllInterfacerUnicode.CreateAndInitNewAppDomainFunctor(func);
                DllInterfacerUnicode.RegisterCreateNewAppDomainFunction(delegWrapper);
                wrappedDelegates.Add(delegWrapper);
            }
            else
            {
                DllInterfacerAscii.CreateAndInitNewAppDomainFunctor delegWrapper = new DllInterfacerAscii.CreateAndInitNewAppDomainFunctor(func);
                DllInterfacerAscii.RegisterCreateNewAppDomainFunction(delegWrapper);
                wrappedDelegates.Add(delegWrapper);
            }
        }

		/// <summary>
		/// Calls through to the unmanaged DLL interface to register a function in that DLL that tears down an existing <see cref="AppDomain"/> on demand.
        /// All plugin proxy bridge operations must be performed in a different <see cref="AppDomain"/> from the main C# engine <see cref="AppDomain">application domain</see>
        /// in order to provide the needed encapsulation.
        /// </summary>
        /// <param name="func">Function callback</param>
        /// <param name="wrappedDelegates">Output: delegate wrappings</param>
        /// <remarks>
        /// The main internal core DLL code replaces its
        /// own default mechanism for tearing down a <see cref="AppDomain"/> to the mechanism implemented
        /// here when this registration function is called.
        /// </remarks>
        public static void RegisterUnloadAppDomainFunction(UnloadAppDomainFunctor func, List<Object> wrappedDelegates)
        {
            if (MarshalUtil.SupportUnicode)
            {
                DllInterfacerUnicode.UnloadAppDomainFunctor delegWrapper = new DllInterfacerUnicode.UnloadAppDomainFunctor(func);
                DllInterfacerUnicode.RegisterUnloadAppDomainFunction(delegWrapper);
                wrappedDelegates.Add(delegWrapper);
            }
            else
            {
                DllInterfacerAscii.UnloadAppDomainFunctor delegWrapper = new DllInterfacerAscii.UnloadAppDomainFunctor(func);
                DllInterfacerAscii.RegisterUnloadAppDomainFunction(delegWrapper);
                wrappedDelegates.Add(delegWrapper);
            }
        }

        /// <summary>
        /// Calls through to the unmanaged DLL interface to register a function in that DLL that loads proxied plugins into a
        /// domain on demand.
        /// </summary>
        /// <param name="domainID">AppDomain ID</param>
        /// <param name="func">Function callback</param>
        /// <param name="wrappedDelegates">Output: delegate wrappings</param>
        public static void RegisterLoadProxiedPluginsInAppDomainFunction(Int32 domainID, LoadPluginExtensionsFunctor func, List<Object> wrappedDelegates)
        {
            if (MarshalUtil.SupportUnicode)
            {
                DllInterfacerUnicode.LoadProxiedPluginsFunctor delegWrapper = new DllInterfacerUnicode.LoadProxiedPluginsFunctor(func);
                DllInterfacerUnicode.RegisterLoadPluginExtensionsInAppDomainFunction(domainID, delegWrapper);
                wrappedDelegates.Add(delegWrapper);
            }
            else
            {
                DllInterfacerAscii.LoadProxiedPluginsFunctor delegWrapper = new DllInterfacerAscii.LoadProxiedPluginsFunctor(func);
                DllInterfacerAscii.RegisterLoadPluginExtensionsInAppDomainFunction(domainID, delegWrapper);
                wrappedDelegates.Add(delegWrapper);
            }
        }

		/// <summary>
		/// Calls through to the unmanaged DLL interface to register a function in that DLL that loads a proxied plugin into a domain on demand.
        /// </summary>
        /// <param name="appDomainID">AppDomain ID</param>
        /// <param name="func">Function callback</param>
        /// <param name="wrappedDelegates">Output: delegate wrappings</param>
        public static void RegisterLoadPluginInAppDomainFunction(Int32 appDomainID, LoadPluginFunctor func, List<Object> wrappedDelegates)
        {
            if (MarshalUtil.SupportUnicode)
            {
                DllInterfacerUnicode.LoadDirectPluginFunctor delegWrapper = new DllInterfacerUnicode.LoadDirectPluginFunctor(func);
                DllInterfacerUnicode.RegisterLoadPluginInAppDomainFunction(appDomainID, delegWrapper);
                wrappedDelegates.Add(delegWrapper);
            }
            else
            {
                DllInterfacerAscii.LoadDirectPluginFunctor delegWrapper = new DllInterfacerAscii.LoadDirectPluginFunctor(func);
                DllInterfacerAscii.RegisterLoadPluginInAppDomainFunction(appDomainID, delegWrapper);
                wrappedDelegates.Add(delegWrapper);
            }
		}

        /// <summary>
        /// Calls through to the unmanaged DLL interface to register a function in that DLL that executes a specified script file on
        /// demand using the script execution methods on the specified domain.
        /// </summary>
        /// <param name="domainID">AppDomain ID</param>
        /// <param name="func">Function callback</param>
        /// <param name="wrappedDelegates">Output: delegate wrappings</param>
        public static void RegisterRunScriptInAppDomainFunction(Int32 domainID, RunExtensionScriptFunctor func, List<Object> wrappedDelegates)
        {
            if (MarshalUtil.SupportUnicode)
            {
                DllInterfacerUnicode.RunScriptFunctor delegWrapper = new DllInterfacerUnicode.RunScriptFunctor(func);
                DllInterfacerUnicode.RegisterRunScriptInAppDomainFunction(domainID, delegWrapper);
                wrappedDelegates.Add(delegWrapper);
            }
            else
            {
                DllInterfacerAscii.RunScriptFunctor delegWrapper = new DllInterfacerAscii.RunScriptFunctor(func);
                DllInterfacerAscii.RegisterRunScriptInAppDomainFunction(domainID, delegWrapper);
                wrappedDelegates.Add(delegWrapper);
            }
        }

        /// <summary>
        /// Calls through to the unmanaged DLL interface to register a function in that DLL that executes the specified script text on
        /// demand and returns the value of the specified variable name.
        /// </summary>
        /// <param name="domainID">AppDomain ID</param>
        /// <param name="func">Function callback</param>
        /// <param name="wrappedDelegates">Output: delegate wrappings</param>
        public static void RegisterRunScriptTextInAppDomainFunction(Int32 domainID, RunExtensionScriptTextFunctor func, List<Object> wrappedDelegates)
        {
            if (MarshalUtil.SupportUnicode)
            {
                DllInterfacerUnicode.RunScriptTextFunctor delegWrapper = new DllInterfacerUnicode.RunScriptTextFunctor(func);
                DllInterfacerUnicode.RegisterRunScriptTextInAppDomainFunction(domainID, delegWrapper);
                wrappedDelegates.Add(delegWrapper);
            }
            else
            {
                DllInterfacerAscii.RunScriptTextFunctor delegWrapper = new DllInterfacerAscii.RunScriptTextFunctor(func);
                DllInterfacerAscii.RegisterRunScriptTextInAppDomainFunction(domainID, delegWrapper);
                wrappedDelegates.Add(delegWrapper);
            }
        }

        /// <summary>
        /// Calls through to the unmanaged DLL interface to set strings on demand directly inside a C++ std::string.
        /// </summary>
        /// <param name="destToken">Unspecified "token" argument that is whatever is passed to us through the C++ function call</param>
        /// <param name="src">String value; null is passed on as an empty string</param>
        public static void SetStringByToken(UInt64 destToken, String src)
        {
            if ( src == null ) { src = ""; }
            if ( MarshalUtil.SupportUnicode )
            {
                DllInterfacerUnicode.SetStringByToken(destToken, src);
            }
            else
            {
                DllInterfacerAscii.SetStringByToken(destToken, src);
            }
        }
		
		private class DllInterfacerUnicode
		{
			// Declares a wrapper for a managed function that matches the unmanaged function signature
			// previously registered in the unmanaged DLL.  This is what creates the function pointer
			// that is registered and stored in the plugin core DLL.
			[ UnmanagedFunctionPointer( CallingConvention.Cdecl ) ]
			public delegate Int32 CreateAndInitNewAppDomainFunctor( [MarshalAs(UnmanagedType.LPWStr)] String appDomainName );

			// Declares a wrapper for a managed function that matches the unmanaged function signature
			// previously registered in the unmanaged DLL.  This is what creates the function pointer
			// that is registered and stored in the plugin core DLL.
			[ UnmanagedFunctionPointer( CallingConvention.Cdecl ) ]
			[ return: MarshalAs( UnmanagedType.U1 ) ]
			public delegate Boolean UnloadAppDomainFunctor( Int32 appDomainID );

            // Declares a wrapper for a managed function that matches the unmanaged function signature
            // previously registered in the unmanaged DLL.  This is what creates the function pointer
            // that is registered and stored in the plugin core DLL.
            [UnmanagedFunctionPointer(CallingConvention.Cdecl)]
            [return: MarshalAs(UnmanagedType.U1)]
            public delegate Boolean LoadProxiedPluginsFunctor( [MarshalAs(UnmanagedType.LPWStr)] String assemblyOrScriptPath,
                                                               [MarshalAs(UnmanagedType.LPWStr)] String interfacerAssemblyPath,
                                                               UInt64 retStringPtr );
			
			// Declares a wrapper for a managed function that matches the unmanaged function signature
			// previously registered in the unmanaged DLL.  This is what creates the function pointer
			// that is registered and stored in the plugin core DLL.
			[ UnmanagedFunctionPointer( CallingConvention.Cdecl ) ]
			[ return: MarshalAs( UnmanagedType.U1 ) ]
			public delegate Boolean LoadDirectPluginFunctor( [MarshalAs(UnmanagedType.LPWStr)] String directPluginAssemblyPath);

            // Declares a wrapper for a managed function that matches the unmanaged function signature
            // previously registered in the unmanaged DLL.  This is what creates the function pointer
            // that is registered and stored in the plugin core DLL.
            [UnmanagedFunctionPointer(CallingConvention.Cdecl)]
            [return: MarshalAs(UnmanagedType.U1)]
            public delegate Boolean RunScriptFunctor( [MarshalAs(UnmanagedType.LPWStr)] String scriptPath,
                                                      [MarshalAs(UnmanagedType.LPWStr)] String bridgeAssemblyPath,
                                                      [MarshalAs(UnmanagedType.LPWStr)] String scriptArg );

            // Declares a wrapper for a managed function that matches the unmanaged function signature
            // previously registered in the unmanaged DLL.  This is what creates the function pointer
            // that is registered and stored in the plugin core DLL.
            [UnmanagedFunctionPointer(CallingConvention.Cdecl)]
            [return: MarshalAs(UnmanagedType.U1)]
            public delegate Boolean RunScriptTextFunctor( [MarshalAs(UnmanagedType.LPWStr)] String bridgeAssemblyPath,
                                                          [MarshalAs(UnmanagedType.LPWStr)] String scriptText,
                                                          [MarshalAs(UnmanagedType.LPWStr)] String returnVariableName,
                                                          UInt64 retStringPtr );
			
			/* These functions are defined in an external PluginCore.dll file.
			 */

			[ DllImport( "PluginCore", EntryPoint = "RegisterCreateNewAppDomainFunction" ) ]
			public static extern void RegisterCreateNewAppDomainFunction( CreateAndInitNewAppDomainFunctor func );
			
			[ DllImport( "PluginCore", EntryPoint = "RegisterUnloadAppDomainFunction" ) ]
			public static extern void RegisterUnloadAppDomainFunction( UnloadAppDomainFunctor func );

            [DllImport("PluginCore", EntryPoint = "RegisterLoadPluginExtensionsInAppDomainFunction")]
            public static extern void RegisterLoadPluginExtensionsInAppDomainFunction(Int32 domainID, LoadProxiedPluginsFunctor func);
			
			[ DllImport( "PluginCore", EntryPoint = "RegisterLoadPluginInAppDomainFunction" ) ]
			public static extern void RegisterLoadPluginInAppDomainFunction( Int32 appDomainID, LoadDirectPluginFunctor func );

            [DllImport("PluginCore", EntryPoint = "RegisterRunScriptInAppDomainFunction")]
            public static extern void RegisterRunScriptInAppDomainFunction(Int32 domainID, RunScriptFunctor func);

            [DllImport("PluginCore", EntryPoint = "RegisterRunScriptTextInAppDomainFunction")]
            public static extern void RegisterRunScriptTextInAppDomainFunction(Int32 domainID, RunScriptTextFunctor func);

            [DllImport("PluginCore", EntryPoint = "SetStringByToken")]
            public static extern void SetStringByToken(UInt64 destToken, [MarshalAs(UnmanagedType.LPWStr)] String src);		
		}

        private class DllInterfacerAscii
        {
            // Declares a wrapper for a managed function that matches the unmanaged function signature
            // previously registered in the unmanaged DLL.  This is what creates the function pointer
            // that is registered and stored in the plugin core DLL.
            [UnmanagedFunctionPointer(CallingConvention.Cdecl)]
            public delegate Int32 CreateAndInitNewAppDomainFunctor([MarshalAs(UnmanagedType.LPStr)] String appDomainName);

            // Declares a wrapper for a managed function that matches the unmanaged function signature
            // previously registered in the unmanaged DLL.  This is what creates the function pointer
            // that is registered and stored in the plugin core DLL.
            [UnmanagedFunctionPointer(CallingConvention.Cdecl)]
            [return: MarshalAs(UnmanagedType.U1)]
            public delegate Boolean UnloadAppDomainFunctor(Int32 appDomainID);

            // Declares a wrapper for a managed function that matches the unmanaged function signature
            // previously registered in the unmanaged DLL.  This is what creates the function pointer
            // that is registered and stored in the plugin core DLL.
            [UnmanagedFunctionPointer(CallingConvention.Cdecl)]
            [return: MarshalAs( UnmanagedType.U1 ) ]
            public delegate Boolean LoadDirectPluginFunctor( [MarshalAs(UnmanagedType.LPStr)] String directPluginAssemblyPath );

            // Declares a wrapper for a managed function that matches the unmanaged function signature
            // previously registered in the unmanaged DLL.  This is what creates the function pointer
            // that is registered and stored in the plugin core DLL.
            [UnmanagedFunctionPointer(CallingConvention.Cdecl)]
        	[return: MarshalAs( UnmanagedType.U1 ) ]
            public delegate Boolean LoadProxiedPluginsFunctor( [MarshalAs(UnmanagedType.LPStr)] String assemblyOrScriptPath,
                                                               [MarshalAs(UnmanagedType.LPStr)] String interfacerAssemblyPath,
                                                               UInt64 retStringPtr );

            // Declares a wrapper for a managed function that matches the unmanaged function signature
            // previously registered in the unmanaged DLL.  This is what creates the function pointer
            // that is registered and stored in the plugin core DLL.
            [UnmanagedFunctionPointer(CallingConvention.Cdecl)]
            [return: MarshalAs(UnmanagedType.U1)]
            public delegate Boolean RunScriptFunctor( [MarshalAs(UnmanagedType.LPStr)] String scriptPath,
                                                      [MarshalAs(UnmanagedType.LPStr)] String bridgeAssemblyPath,
                                                      [MarshalAs(UnmanagedType.LPStr)] String scriptArg );

            // Declares a wrapper for a managed function that matches the unmanaged function signature
            // previously registered in the unmanaged DLL.  This is what creates the function pointer
            // that is registered and stored in the plugin core DLL.
            [UnmanagedFunctionPointer(CallingConvention.Cdecl)]
            [return: MarshalAs(UnmanagedType.U1)]
            public delegate Boolean RunScriptTextFunctor([MarshalAs(UnmanagedType.LPStr)] String bridgeAssemblyPath,
                                                         [MarshalAs(UnmanagedType.LPStr)] String scriptText,
                                                         [MarshalAs(UnmanagedType.LPStr)] String returnVariableName,
                                                         UInt64 retStringPtr);

            /* These functions are defined in an external PluginCore.dll file.
			 */

            [DllImport("PluginCore", EntryPoint = "RegisterCreateNewAppDomainFunction")]
            public static extern void RegisterCreateNewAppDomainFunction(CreateAndInitNewAppDomainFunctor func);

            [DllImport("PluginCore", EntryPoint = "RegisterUnloadAppDomainFunction")]
            public static extern void RegisterUnloadAppDomainFunction(UnloadAppDomainFunctor func);

            [DllImport("PluginCore", EntryPoint = "RegisterLoadPluginExtensionsInAppDomainFunction")]
            public static extern void RegisterLoadPluginExtensionsInAppDomainFunction(Int32 domainID, LoadProxiedPluginsFunctor func);

            [DllImport("PluginCore", EntryPoint = "RegisterLoadPluginInAppDomainFunction")]
            public static extern void RegisterLoadPluginInAppDomainFunction(Int32 appDomainID, LoadDirectPluginFunctor func);

            [DllImport("PluginCore", EntryPoint = "RegisterRunScriptInAppDomainFunction")]
            public static extern void RegisterRunScriptInAppDomainFunction(Int32 domainID, RunScriptFunctor func);

            [DllImport("PluginCore", EntryPoint = "RegisterRunScriptTextInAppDomainFunction")]
            public static extern void RegisterRunScriptTextInAppDomainFunction(Int32 domainID, RunScriptTextFunctor func);

            [DllImport("PluginCore", EntryPoint = "SetStringByToken")]
            public static extern void SetStringByToken(UInt64 destToken, [MarshalAs(UnmanagedType.LPStr)] String src);
        }

        // Managed callback that creates and initializes a new AppDomain and returns its ID.
        public delegate Int32 CreateAndInitNewAppDomainFunctor(String appDomainName);

        // Managed callback that loads plugin extensions from an assembly or script path.
        public delegate Boolean LoadPluginExtensionsFunctor(String assemblyOrScriptPath, String interfacerAssemblyPath, UInt64 returnStringToken);

        // Managed callback that loads a direct plugin assembly.
        public delegate Boolean LoadPluginFunctor(String directPluginAssemblyPath);

        // Managed callback that runs an extension script file.
        public delegate Boolean RunExtensionScriptFunctor(String scriptPath, String bridgeAssemblyPath, String scriptArg);

        // Managed callback that runs extension script text and returns the value of a variable.
        public delegate Boolean RunExtensionScriptTextFunctor(String bridgeAssemblyPath, String scriptText, String returnVariableName, UInt64 returnVariableValueStringToken);

        // Managed callback that unloads an AppDomain by ID.
        public delegate Boolean UnloadAppDomainFunctor(Int32 appDomainID);
	}
}
