/*
 * Registers managed callbacks with the native desktop library so that the library can open, close,
 * query and notify the IronPython console window, and hands out Python scripting engines to the
 * plug-in base class. SetupProxyBridge passes five static delegates to the native Register
 * functions. Because those delegates are held in static fields, they are not collected while
 * native code keeps their function pointers. Launching starts a dedicated thread that runs the
 * console form's message loop. Every other console operation goes through CommandWindowHandler,
 * which guards the shared form reference and the console thread id with one lock. Temporary
 * contexts build a fresh attached engine on each request, while a single permanent context is
 * cached until the native side asks for it to be disposed.
 */
using System;
using System.Text;
using System.Threading;
using System.Xml;
using System.IO;
using System.Reflection;
using System.Runtime.InteropServices;
using System.Windows.Forms;

using Melmedex.Prireza.PluginCoreDotNet;
using Melmedex.Prireza.PluginCoreDotNet.Attributes;
using Melmedex.Prireza.PluginCoreDotNet.Scripting;
using Melmedex.Prireza.PluginCoreDotNet.Util;
using Melmedex.Prireza.DesktopPlugin.Shell.Gui;
using Melmedex.Prireza.CoreCOMScripting.Util;
using Melmedex.Prireza.CoreCOMScripting.Variant;
using Melmedex.Prireza.CoreCOMScripting.Communication;
using Melmedex.Prireza.CoreCOMScripting.COM;

using Melmedex.Prireza.DesktopPlugin.Api.Impl;
using Microsoft.Scripting.Hosting;

namespace Melmedex.Prireza.DesktopPlugin
{
    [PluginAttribute]
	public class DesktopPluginMain : AbstractBasePlugin
	{
		#region private types

		/// <summary>
		/// Cdecl delegate types for the native Register functions. Each one is bound once to a
		/// static Impl method further down.
		/// </summary>
		[UnmanagedFunctionPointer(CallingConvention.Cdecl)]
		private delegate void LaunchIronPythonConsoleFunctor();

		[UnmanagedFunctionPointer(CallingConvention.Cdecl)]
		private delegate void CloseIronPythonConsoleFunctor();

		[UnmanagedFunctionPointer(CallingConvention.Cdecl)]
		private delegate bool IsIronPythonConsoleOpenedFunctor();

		[UnmanagedFunctionPointer(CallingConvention.Cdecl)]
		private delegate void OnDeleteItemInDesktopFunctor();

		[UnmanagedFunctionPointer(CallingConvention.Cdecl)]
		private delegate void DisposePermanentScriptEngineFunctor();

		#region imports from libdesktop
		/// <summary>
		/// Each Register call hands the native library a function pointer for a delegate that has
		/// to stay alive for as long as native code may call it.
		/// </summary>
		[DllImport("desktop")]
		private static extern void RegisterLaunchIronPythonCommandWindowFunction(LaunchIronPythonConsoleFunctor funcPtr);

		[DllImport("desktop")]
		private static extern void RegisterCloseIronPythonCommandWindowFunction(CloseIronPythonConsoleFunctor funcPtr);

		[DllImport("desktop")]
		private static extern void RegisterIsCommandWindowOpenedFunction(IsIronPythonConsoleOpenedFunctor funcPtr);

		[DllImport("desktop")]
		private static extern void RegisterOnDeleteItemInDesktopFunction(OnDeleteItemInDesktopFunctor funcPtr);

		[DllImport("desktop")]
		private static extern void RegisterDisposePermanentScriptEngine(DisposePermanentScriptEngineFunctor funcPtr);
		#endregion

		/// <summary>
		/// Class CommandWindowHandler is a private helper class to handle window-processing
		/// functionality regarding the IronPython Command origination from the Desktop Core. *Only* Win32 Forms
		/// invocations are performed in this command, to avoid getting mixed up with any toolkit (WinForms vs WPF vs Qt) or thread
		/// issues.
		/// </summary>
		private class CommandWindowHandler
		{
			/// <summary>
			/// These delegate types wrap form methods so that Control.Invoke can marshal them onto
			/// the console thread.
			/// </summary>
			private delegate void DeleteItemDelegate(string itemNameOrId);

			private delegate void VoidDelegate();

            /// <summary>
            /// ActivateWindow() activates the IronPython window (if it already exists).
			/// </summary>
			public static void ActivateWindow()
			{
                // Only reading the form happens under the lock. Invoke runs after the lock is
                // released and blocks the caller until the console thread's message loop has run
                // Activate.
                bool bIronPyLaunched=false;
                ShellConsoleWindow consoleForm = null;

                lock (_gIrPyLaunchLock)
                {
                    // The form is read once, and activated only once its window exists.
                    consoleForm = _gIrPyConsoleForm;
                    bIronPyLaunched = (null != consoleForm) && consoleForm.IsHandleCreated;
                }
                
                if (bIronPyLaunched)
                {
                    consoleForm.Invoke(new VoidDelegate(consoleForm.Activate));
                }
			}

			/// <summary>
			/// LaunchWindow() method can *only* be used is to
			/// be in a new thread created specifically for that purpose.
			/// </summary>
			public static void LaunchWindow()
			{
			    // This first locked check makes a second launch return at once and leaves the
			    // running form and its thread untouched.
			    lock (_gIrPyLaunchLock)
                {
                    if (null != _gIrPyConsoleForm)  // don't try to launch two times - we launch on-the-fly within scripting, and also upon initialization
                        return;         // which can occur if the engine is fed with input before the main command-window invocation
                }

                ShellConsoleWindow consoleForm = null;
                try
				{
					// lock-block within try-block required because a finally-exception or guard is required
					// that is able to nullify the form
					lock (_gIrPyLaunchLock)  // lock for creation of Iron Py Application window is used to keep
											// out any CommandWndThreadHandler.CallService and CommandWndThreadHandler.CommandWndThreadID
						                    // invocation trying to communicate while we haven't implemented the communication thread
					{
					    // A launch that came at the same time may have published its form since the first check.
					    if (null != _gIrPyConsoleForm)
					        return;
					    // The console thread id is recorded under the same lock that publishes the
					    // form, so code that takes the lock sees both values or neither.
					    CommandWndThreadHandler.CommandWndThreadID = Thread.CurrentThread.ManagedThreadId;
						_gIrPyConsoleForm = consoleForm = new ShellConsoleWindow();
					}

					// Application.Run pumps this thread's message loop and returns only after the
					// form closes. The finally block therefore runs once the window is gone.
					Application.Run(consoleForm);
				}
				catch (Exception exc)
				{
					NGDesktop.AddErrorMessage(exc, "While creating IronPython Command Window");
				}
				finally
				{
					// Clears the form and the thread id, under the lock and only while they are still this
					// launch's, whether the loop ended normally or threw. After this, IsRunning reports
					// false and a later launch can start a new window.
					lock (_gIrPyLaunchLock)
					{
						if (_gIrPyConsoleForm == consoleForm)
						{
							_gIrPyConsoleForm = null;
							CommandWndThreadHandler.CommandWndThreadID = -1;
						}
					}
				}
			}

            /// <summary>
            /// Indicates that a thread-safe call to the OnDeleteItem method of the Iron Py Command window is 
            /// being submitted.
            /// </summary>
			public static void OnDeleteItem()
			{
                // The whole notification runs under the lock, so the form cannot be cleared while
                // it is in progress. The item name passed is always an empty string.
                lock (_gIrPyLaunchLock)  // lock for creation of Iron Py Application window is used to keep
                // out any CommandWndThreadHandler.CallService and CommandWndThreadHandler.CommandWndThreadID
                // invocation trying to communicate while we haven't implemented the communication thread
                {
                    if (_gIrPyConsoleForm != null)
                    {

                        try
                        {
                            // When called from any thread other than the console thread, the call
                            // is marshalled with Invoke and blocks until the form has handled it.
                            if (_gIrPyConsoleForm.InvokeRequired)
                            {
                                _gIrPyConsoleForm.Invoke(new DeleteItemDelegate(_gIrPyConsoleForm.OnDeleteItem), new object[] { "" });
                            }
                            else
                            {
                                _gIrPyConsoleForm.OnDeleteItem("");
                            }
                        }
                        catch (Exception exc)
                        {
                            NGDesktop.AddErrorMessage(exc, "While OnDeleteItem in IronPython Command Window");
                        } 
                    }
                }
			}

            /// <summary>
            /// In case of exceptions within launch the _gIrPyConsoleForm needs to indicate that no form is running.
            /// If _gIrPyConsoleForm isn't reset, consequent invokations of ActivateWindow() will continue (to no avail).
            /// </summary>
			public static void OnException()
			{
			    // Called when the launching thread could not be started. It resets the shared form
			    // so that IsRunning reports false and the next launch tries again.
			    _gIrPyConsoleForm = null;
			}

			/// <summary>
			/// Close Window is expected to run in the thread of the caller, and calls the IronPython
			/// threads "close window" invokation.
			/// </summary>
			public static void CloseWindow()
			{
                // ReleaseComReferences runs on the calling thread before Close is marshalled to
                // the console thread. Closing the form ends Application.Run in LaunchWindow, and
                // its finally block then clears the form and the thread id.
                lock (_gIrPyLaunchLock)  // protect (interference protection) from other Win32 Form calls in the same block. The only potential deadlock reasons
                // are synchronization cycles involving multiple locks, or recursive invocation during the lock-time. This lock-block cannot do either of 
                // these two things
                {
                    if (_gIrPyConsoleForm != null)
                    {
                        try
                        {
                            if (_gIrPyConsoleForm.InvokeRequired)
                            {
                                _gIrPyConsoleForm.ReleaseComReferences();
                                _gIrPyConsoleForm.Invoke(new VoidDelegate(_gIrPyConsoleForm.Close));
                            }
                            else
                            {
                                NGDesktop.LogDebug("Error in CloseWindowThread: no invokation required");
                                _gIrPyConsoleForm.ReleaseComReferences();
                                _gIrPyConsoleForm.Close();
                            }
                        }
                        catch (Exception exc)
                        {
                            NGDesktop.AddErrorMessage(exc, "While closing IronPython Command Window");
                        } 
                    }
                }
			}

            /// <summary>
            /// provides a locked check if the window is running
            /// </summary>
            /// <returns>(running=true) || (notRunning=false)</returns>
            public static bool IsRunning()
            {
                // The window counts as running while a form reference is published. It becomes
                // true inside LaunchWindow before the message loop starts and false once the loop
                // ends.
                bool bResult = false;

                lock (_gIrPyLaunchLock)
                {
                    bResult = (null != _gIrPyConsoleForm);
                }

                return bResult;
            }
            
			/// <summary>
			/// Single lock shared by every CommandWindowHandler method that reads or writes the
			/// form or the console thread id.
			/// </summary>
			private static object _gIrPyLaunchLock = new object();

			/// <summary>
			/// _girPyConsoleForm is -only- accessible to the thread that launches the form, so if we want delegation of some method
			/// (such as OnDeleteItem) we need to submit a thread-method to be run in the threads message-processing.
			/// </summary>
			private static ShellConsoleWindow _gIrPyConsoleForm = null;
		}

		/// <summary>
		/// Creates and attaches an engine on the first Engine access and detaches it on Dispose.
		/// Each GetScriptEngineContext call returns a new instance, so no two contexts share an
		/// engine.
		/// </summary>
		private class TemporaryScriptEngineContext : IScriptingEngineContext
		{
			#region fields

			private DesktopPythonScriptingEngine _engine = null;

			#endregion // private fields

			public IScriptingEngine Engine
			{
				get
				{
					// The first access creates the engine and binds the desktop globals in a new
					// COM object scope. Later accesses return the same engine.
					if (_engine == null)
					{
						_engine = new DesktopPythonScriptingEngine();
						_engine.AttachToDesktop();
					}
					return _engine;
				}
			}

			#region IDisposable Members

			/// <summary>
			/// Dispose before any Engine access does nothing. After Dispose, the next Engine access
			/// would build and attach a fresh engine.
			/// </summary>
			public void Dispose()
			{
				if (_engine != null)
				{
					_engine.DetachFromDesktop();
				}
				_engine = null;
			}

			#endregion

		}

		/// <summary>
		/// Uses the same lazy engine as the temporary context, but DesktopPluginMain caches a
		/// single instance and keeps it until DisposePermanentScriptEngineImpl runs. Globals set by
		/// one script text therefore remain visible to the next.
		/// </summary>
		private class PermanentScriptEngineContext : IPermanentScriptingEngineContext
		{
			private DesktopPythonScriptingEngine _engine = null;

			public IScriptingEngine Engine
			{
				get
				{
					if (_engine == null)
					{
						_engine = new DesktopPythonScriptingEngine();
						_engine.AttachToDesktop();
					}
					return _engine;
				}
			}

			/// <summary>
			/// Uses _engine directly, so Engine must have been read first.
			/// GetPermanentScriptEngineContext does this when it loads the assemblies. The global
			/// named by returnVariableName is read before the name is checked. Only a non-empty
			/// name produces an XML result; a null or empty name returns null.
			/// </summary>
			public String ExecuteScriptTextAndReturnMarshalledValue(string scriptText, string returnVariableName)
			{
				_engine.Execute(scriptText);
				object retValue = _engine.GetGlobal<object>(returnVariableName);

				if ((null != returnVariableName) && (returnVariableName.Length > 0))
				{
					return _marshallScriptReturnValueAsString(retValue, scriptText);
				}
				return null;
			}

            #region private helper methods

            /// <summary>
            /// Returns an empty string for a null value. Otherwise it returns an XML document whose
            /// DesktopPluginReturnValue root holds the script text, the engine's COM scope id and
            /// the value marshalled as a variant string. For example, script "x = 5" with return
            /// variable x yields PyCommandLine "x = 5" and a VariantBlockString built by
            /// FromPythonCommandArgumentAndType(5).
            /// </summary>
            private string _marshallScriptReturnValueAsString(object retValue, string scriptLine)
			{

				if (null == retValue)
				{
					return "";
				}

				StringBuilder stringBldr = new StringBuilder();

				XmlWriter xmlWriter = XmlWriter.Create(stringBldr); // stringBldr is the container to which the xml-marshalling rendering is assigned
				xmlWriter.WriteStartDocument();
				xmlWriter.WriteStartElement("DesktopPluginReturnValue");
				xmlWriter.WriteElementString("PyCommandLine", scriptLine);
				xmlWriter.WriteElementString("ScopeID", _engine.ScopeID.ToString());
				// PythonScriptingEngine marshalling of return value is for scripting language for VBScript. We can't use
				// PythonScriptingEngine.MarshalReturnValueAsString() because we want to populate our own element with this string.
				// We must that ourselves here (setting the VariantBlockString-element)!

				string bufValueMarshalling = "";
				// Python lists go through ValidateAsVariant. If that throws, the element is
				// written empty instead of failing the whole call.
				if (VariantUtil.IsPyList(retValue))
				{
					try
					{
						bufValueMarshalling = VariantUtil.ValidateAsVariant(retValue).ToString();
					}
					catch (Exception)
					{
						bufValueMarshalling = "";
					}
                }
                // The special issue with an ADispatchWrapper is where retValue is returned by a script function and the parsed value is not the
                // IDispatch pointer that is expected but a native type instead. If the value is non-IDispatch, then ADispatchWrapper.ToString() yields
                // garbage, which is why we want to replace this intermediate value with the actual native value.
                // In properly coded scripts (treating native types separately from IDispatch) there should be no influence by this code.
                else if (retValue is ADispatchWrapper)
                {
                    // The wrapper is marshalled with the type given explicitly as OBJECT rather
                    // than inferred from the value.
                    bufValueMarshalling = VariantUtil.FromPythonCommandArgument(EVartype.OBJECT, retValue).ToString();
                }
                else
				{
					bufValueMarshalling = VariantUtil.FromPythonCommandArgumentAndType(retValue).ToString();
				}

				// The element is written even when marshalling produced an empty string.
				xmlWriter.WriteElementString("VariantBlockString", bufValueMarshalling);
                
				xmlWriter.WriteEndElement();
				// Flush pushes buffered writer output into stringBldr before it is read. Without
				// it, the returned string could be incomplete.
				xmlWriter.Flush();
				return stringBldr.ToString();
			}

            #endregion

            #region IDisposable Members

            /// <summary>
            /// Detaching releases the COM scope and removes the globals. The cached reference in
            /// DesktopPluginMain is cleared separately, by DisposePermanentScriptEngineImpl.
            /// </summary>
            public void Dispose()
			{
				if (_engine != null)
				{
					_engine.DetachFromDesktop();
				}
				_engine = null;
			}

			#endregion
		}

		#endregion

		#region overrides

		/// <summary>
		/// The tool plug-in bridge must succeed first. The five callbacks are then registered
		/// inside one try block, so if one registration throws, the later ones stay unregistered
		/// and false is returned.
		/// </summary>
		public override bool SetupProxyBridge()
		{
			// Set the callback/delegate functions for the CommandWindow
			if (!DesktopToolPlugin.ToolPluginProxy.SetupProxyBridge())
			{
				return false;
			}

			try
			{
                RegisterLaunchIronPythonCommandWindowFunction(_gLaunchIrPyConsoleDelegate);
                RegisterCloseIronPythonCommandWindowFunction(_gCloseIrPyConsoleDelegate);
                RegisterIsCommandWindowOpenedFunction(_gIsOpenedIrPyConsoleDelegate);
                RegisterOnDeleteItemInDesktopFunction(_gOnDeleteItemInDesktopDelegate);
                RegisterDisposePermanentScriptEngine(_gDisposePermanentScriptEngineDelegate);
			}
			catch (Exception exc)
			{
				NGDesktop.AddErrorMessage(exc, "While initializing DesktopPlugin");
				return false;
			}
			return true;
		}

		/// <summary>
		/// Returns a fresh context on every call. The caller's Dispose on that context releases its
		/// COM scope.
		/// </summary>
		public override IScriptingEngineContext GetScriptEngineContext()
		{
            return new TemporaryScriptEngineContext();
		}

		/// <summary>
		/// Creates the permanent context once and reuses it. Reading Engine here creates and
		/// attaches the engine, which then loads this assembly and the calling assembly. Later
		/// calls return the same context, even to other callers, and do not load their assemblies.
		/// </summary>
		public override IPermanentScriptingEngineContext GetPermanentScriptEngineContext()
		{
			if (m_permScriptingCtxt == null)
			{
				m_permScriptingCtxt = new PermanentScriptEngineContext();
				m_permScriptingCtxt.Engine.LoadAssembly(Assembly.GetExecutingAssembly()); // this is DesktopPlugin
				m_permScriptingCtxt.Engine.LoadAssembly(Assembly.GetCallingAssembly());
			}
			return m_permScriptingCtxt;
		}

		/// <summary>
		/// A fixed class name handed to the base plug-in machinery.
		/// </summary>
		public override string GetExtensionScriptClassName()
		{
			return "ToolExtension";
		}

		#endregion

		#region static properties and methods

		/// <summary>
		/// Creates the shared console engine on first access. Unlike the context engines, it is not
		/// attached to the desktop here, so this getter binds no desktop globals.
		/// </summary>
		public static DesktopPythonScriptingEngine ConsoleScriptEngineInstance
		{
			get 
			{
				if (null == _gConsoleScriptEngine)
				{
					_gConsoleScriptEngine = new DesktopPythonScriptingEngine();
				}
			    return _gConsoleScriptEngine;
			}
			}

		#region imported methods

		// "Launch IronPython commandline window" method
		private static void LaunchIronPythonConsoleImpl()
		{
			// If the console is already open, the existing window is activated instead. Otherwise
			// a new thread runs LaunchWindow, and this call returns without waiting for the window
			// to appear.
			if (!IsIronPythonConsoleWindowOpenedImpl())
			{
				try
				{
					cmdWndThread = new Thread(CommandWindowHandler.LaunchWindow);
					cmdWndThread.Start();
				}
				catch (Exception exc)
				{
					// If the thread cannot start, both the thread field and the form are reset so
					// that the next launch starts from scratch.
					NGDesktop.AddErrorMessage(exc, "While starting thread");
					cmdWndThread = null;
					CommandWindowHandler.OnException();
				}
			}
			else
			{
				CommandWindowHandler.ActivateWindow();
			}
		}

		private static void CloseIronPythonConsoleImpl()
		{
			// Join waits for the console thread to leave Application.Run after the marshalled
			// Close. The thread id is then reset and the thread reference dropped.
			CommandWindowHandler.CloseWindow();

			if (null != cmdWndThread)
			{
				cmdWndThread.Join();

				CommandWndThreadHandler.CommandWndThreadID = -1;
				cmdWndThread = null;
			}
		}

		private static void OnDeleteItemInDesktopImpl()
		{
			CommandWindowHandler.OnDeleteItem();
		}

		/// <summary>
		/// Called from native code. After it runs, the next GetPermanentScriptEngineContext builds
		/// a new context and engine.
		/// </summary>
		private static void DisposePermanentScriptEngineImpl()
		{
			if (m_permScriptingCtxt != null)
			{
				m_permScriptingCtxt.Dispose();
				m_permScriptingCtxt = null;
			}
		}

        private static bool IsIronPythonConsoleWindowOpenedImpl()
        {
            return CommandWindowHandler.IsRunning();
        }
		// ---
		#endregion
		#endregion // static properties

		#region fields

		private static LaunchIronPythonConsoleFunctor _gLaunchIrPyConsoleDelegate = new LaunchIronPythonConsoleFunctor(LaunchIronPythonConsoleImpl);
		/// <summary>
		/// These delegate fields live for the whole process, which keeps the function pointers
		/// given to the native library valid.
		/// </summary>
		private static CloseIronPythonConsoleFunctor _gCloseIrPyConsoleDelegate = new CloseIronPythonConsoleFunctor(CloseIronPythonConsoleImpl);
		private static IsIronPythonConsoleOpenedFunctor _gIsOpenedIrPyConsoleDelegate = new IsIronPythonConsoleOpenedFunctor(IsIronPythonConsoleWindowOpenedImpl);
		private static OnDeleteItemInDesktopFunctor _gOnDeleteItemInDesktopDelegate = new OnDeleteItemInDesktopFunctor(OnDeleteItemInDesktopImpl);
		private static DisposePermanentScriptEngineFunctor _gDisposePermanentScriptEngineDelegate = new DisposePermanentScriptEngineFunctor(DisposePermanentScriptEngineImpl);

		/// <summary>
		/// Shared console engine, created lazily by ConsoleScriptEngineInstance.
		/// </summary>
		private static DesktopPythonScriptingEngine _gConsoleScriptEngine = null;
		/// <summary>
		/// Console window thread. It is set when a launch starts and reset by
		/// CloseIronPythonConsoleImpl or by a failed start.
		/// </summary>
		private static Thread cmdWndThread = null;
		/// <summary>
		/// Cached permanent context. It is null until first requested and null again after native
		/// disposal.
		/// </summary>
		private static PermanentScriptEngineContext m_permScriptingCtxt = null;
		#endregion
	}
}
