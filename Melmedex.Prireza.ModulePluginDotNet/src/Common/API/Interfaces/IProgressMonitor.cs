namespace Melmedex.Prireza.ModulePluginDotNet.Common.API.Interfaces
{
    /// <summary>
    /// Allows the module to communicate progress to the user.
    /// </summary>
    public abstract class IProgressMonitor    
    {
        /// <summary>
        /// Sets the current primary task name (its full assumed this includes all subtasks).
        /// </summary>
        /// <param name="taskName">The new primary task.</param>
        /// <remarks>This function also clears the subtask name, please call SetSubTaskName again (even if its to an empty string) if you require a subtask.</remarks>
        public abstract void SetTaskName(string taskName);

        /// <summary>
        /// Sets the current subtask name.
        /// </summary>
        /// <param name="subTaskName">The new or empty string for no subTask.</param>
        public abstract void SetSubTaskName(string subTaskName);

        /// <summary>
        /// Commands the progress indicator that a potentially long running task has begun.
        /// Must be paired with a matched call to EndTask with pass/fail value
        /// </summary>
        /// <param name="name">The name of the task.</param>
        public abstract void BeginTask(string name);

        /// <summary>
        /// Sets the progress percentage of the current task/subtask.
        /// </summary>
        /// <param name="progressPercent">The new progress percentage(s), between 0 and 100.</param>
        public abstract void SetTaskProgressPercentage(int progressPercent);

        /// <summary>
        /// Fetches the confirmation of interruption of the current task by the user.
        /// </summary>
        /// <returns>True if the user wishes to interrupt the task, false if not.</returns>
        public abstract bool CheckForAbort();

        /// <summary>
        /// Commands the progress indicator that a potentially long running task has ended.
        /// </summary>
        /// <param name="passFail">True if the task passed, false if it failed.</param>
        public abstract void EndTask(bool passFail);
    }
}
