/*
 * Implements the progress contract by passing each call, with a stored native handle, to the
 * matching DllInterfacer function. A zero handle turns every method into a no-op, so generation
 * can run with no native monitor attached.
 */
using System;
using Melmedex.Prireza.DocGeneratorPluginDotNet.DocGenerator.API.Interfaces;

namespace Melmedex.Prireza.DocGeneratorPluginDotNet.DocGenerator
{
    class ProgressMonitorWrapper : IProgressMonitor
    {
        /// <summary>
        /// Native monitor handle taken from the constructor; zero means no monitor is attached.
        /// </summary>
        private ulong m_handle;

        public ProgressMonitorWrapper(ulong nativeHandle)
        {
            m_handle = nativeHandle;
        }

        public override void SetTaskName(String taskName)
        {
            if (m_handle == 0)
                return;
            DllInterfacer.IProgressMonitor_SetMajorMessage(m_handle, taskName);
            // Setting the major message also sets the minor message to an empty string, so each
            // new task starts with no subtask text.
            SetSubTaskName("");
        }

        public override void SetSubTaskName(String subTaskName)
        {
            if (m_handle == 0)
                return;
            DllInterfacer.IProgressMonitor_SetMinorMessage(m_handle, subTaskName);
        }

        public override void BeginTask(String name)
        {
            if (m_handle == 0)
                return;
            DllInterfacer.IProgressMonitor_BeginTask(m_handle, name);
        }

        public override void SetTaskProgressPercentage(int progressPercent)
        {
            if (m_handle == 0)
                return;
            DllInterfacer.IProgressMonitor_SetProgressPercentage(m_handle, progressPercent);
        }

        public override bool CheckForAbort()
        {
            // With no handle, the abort check reports false, so callers are never told to stop.
            if (m_handle == 0)
                return false;
            return DllInterfacer.IProgressMonitor_CheckForAbort(m_handle);
        }

        public override void EndTask(bool passFail)
        {
            if (m_handle == 0) return;
            DllInterfacer.IProgressMonitor_EndTask(m_handle, passFail);
        }
    }
}
