/*
 * Declares the progress contract that document generation reports through: task and subtask names,
 * a percentage, an abort poll and a pass/fail end.
 */
using System;
using Melmedex.Prireza.DocGeneratorPluginDotNet.DocGenerator.API;

namespace Melmedex.Prireza.DocGeneratorPluginDotNet.DocGenerator.API.Interfaces
{
    public abstract class IProgressMonitor
    {
        public abstract void SetTaskName(String taskName);

        public abstract void SetSubTaskName(String subTaskName);

        public abstract void BeginTask(String name);

        public abstract void SetTaskProgressPercentage(int progressPercent);

        public abstract bool CheckForAbort();

        public abstract void EndTask(bool passFail);
    }
}
