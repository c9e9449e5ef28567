/*
 * Runs a caller-supplied action either inline or by posting it through the native ModulePlugin
 * export and blocking until it finishes. Any exception is reported through UserMessager and turned
 * into a false return instead of being thrown. The thread ID recorded through CommandWndThreadID
 * decides the path; it is written and checked under one shared lock. The posted path relies on one
 * static AutoResetEvent that the posted delegate sets after running.
 */
using System;
using System.Threading;
using System.Runtime.InteropServices;

using Melmedex.Prireza.CoreDotNet.Services;

namespace Melmedex.Prireza.CoreCOMScripting.Communication
{
    public class CommandWndThreadHandler
    {
        [DllImport("ModulePlugin", EntryPoint = "ModulePlugin_PostMainWndMessage")]
        private static extern bool DoPostMessage(Action f);

        private static object _lockHandle = new object();
        /// <summary>
        /// -1 means no thread is recorded, so every call runs inline.
        /// </summary>
        private static int _cmdWndThreadId = -1;
        public static int CommandWndThreadID
        {
            set
            {
                lock (_lockHandle)
                {
                    _cmdWndThreadId = value;
                }
            }
        }

        private static AutoResetEvent event_MainThreadDone = new AutoResetEvent(false);//not signaled

        public static bool ExecuteFunction(Action theFunction)
        {
            bool bSuccess = true;
            try
            {
                if (NeedToSwitchToMainThread())
                {
                    // Captured inside the delegate and rethrown below, so the outer catch reports
                    // it and returns false.
                    Exception failure = null;
                    Action lambda = delegate()
                    {
                        try
                        {
                            theFunction();
                        }
                        catch (Exception e)
                        {
                            failure = e;
                        }
                        // Placed after the try/catch so the waiting caller is released even when
                        // theFunction throws.
                        SetEvent();
                    };

                    PostMessageAndWait(lambda);
                    if (failure != null)
                    {
                        throw failure;
                    }
                }
                else
                {
                    theFunction();
                }
            }
            catch (Exception e)
            {
                UserMessager.AddErrorMessage(e, " in ExecuteFunction");
                bSuccess = false;
            }
            return bSuccess;
        }

        static private bool NeedToSwitchToMainThread()
        {
            lock (_lockHandle)
            {
                if (_cmdWndThreadId == -1) return false;
                
                // True only when the caller's managed thread ID equals the recorded one; e.g.
                // recorded 5: a caller on thread 5 posts, a caller on thread 7 runs inline.
                return _cmdWndThreadId == Thread.CurrentThread.ManagedThreadId;
            }
        }

        static private void SetEvent()
        {
            event_MainThreadDone.Set();
        }

        static private bool PostMessageAndWait(Action f)
        {
            bool bPosted = false;
            bPosted = DoPostMessage(f);
            // Waits with no timeout until SetEvent runs; the DoPostMessage result does not affect
            // the wait.
            event_MainThreadDone.WaitOne();
            return bPosted;
        }
    }
}
