using System;

namespace Melmedex.Prireza.ModulePluginDotNet.Common.Impl
{
    class ProgressMonitorWrapper : API.Interfaces.IProgressMonitor
    {
        private UInt64 m_handle;

        /// <summary>
        /// Assign a handle to us to work with
        /// </summary>
        /// <param name="nativeHandle">The native progress monitor handle.</param>
        public ProgressMonitorWrapper(UInt64 nativeHandle)
        {
            m_handle = nativeHandle;
        }

        /// <summary>
        /// Sets the current primary task name (its full assumed this includes all subtasks).
        /// </summary>
        /// <param name="taskName">The new primary task.</param>
        public override void SetTaskName(string taskName)
        {
            if (m_handle != 0)
            {
                CommonDllInterfacer.IProgressMonitor_SetMajorMessage(m_handle, taskName);
                // clear subtask name
                SetSubTaskName("");
            }
        }

        /// <summary>
        /// Sets the current subtask name.
        /// </summary>
        /// <param name="subTaskName">The new or empty string for no subTask.</param>
        public override void SetSubTaskName(string subTaskName)
        {
            if (m_handle != 0)
            {
                CommonDllInterfacer.IProgressMonitor_SetMinorMessage(m_handle, subTaskName);
            }
        }

        /// <summary>
        /// Commands the progress indicator that a potentially long running task has begun.
        /// </summary>
        /// <param name="name">The name of the task.</param>
        public override void BeginTask(string name)
        {
            if (m_handle != 0)
            {
                CommonDllInterfacer.IProgressMonitor_BeginTask(m_handle, name);
            }
        }

        /// <summary>
        /// Sets the progress percentage of the current task/subtask.
        /// </summary>
        /// <param name="progressPercent">The new progress percentage(s), between 0 and 100.</param>
        public override void SetTaskProgressPercentage(int progressPercent)
        {
            if (m_handle != 0)
            {
                CommonDllInterfacer.IProgressMonitor_SetProgressPercentage(m_handle, progressPercent);
            }
        }

        /// <summary>
        /// Fetches the confirmation of interruption of the current task by the user.
        /// </summary>
        /// <returns>True if the user wishes to interrupt the task, false if not or if there is no handle.</returns>
        public override bool CheckForAbort()
        {
            if (m_handle != 0)
            {
                return CommonDllInterfacer.IProgressMonitor_CheckForAbort(m_handle);
            }
            return false;
        }

        /// <summary>
        /// Commands the progress indicator that a potentially long running task has ended.
        /// </summary>
        /// <param name="passFail">True if the task passed, false if it failed.</param>
        public override void EndTask(bool passFail)
        {
            if (m_handle != 0)
            {
                CommonDllInterfacer.IProgressMonitor_EndTask(m_handle, passFail);
            }
        }
    }
}
