/*
 * Reports a scheduler to the host that counts as present whenever the PRIREZA_JOB_ID environment
 * variable is set, and uses that variable's value as the job id. For distribution it offers only
 * the local machine, given as its name and processor count. It launches a program on this machine
 * and blocks until that program exits.
 */
using System;
using System.Diagnostics;
using System.IO;
using Melmedex.Prireza.PluginCoreDotNet.Attributes;
using Melmedex.Prireza.SchedulerPluginDotNet;

namespace Examples
{
    /// <summary>
    /// An example scheduler extension: this machine, the job id from PRIREZA_JOB_ID.
    /// </summary>
    [PluginExtension]
    public class ExampleSchedulerExtension : ISchedulerPluginExtension
    {
        public override string GetDescription() { return ".NET example scheduler"; }

        /// <summary>
        /// Only the variable's presence is checked, so an empty value still counts as launched.
        /// </summary>
        public override bool IsProductLaunchedInYourEnvironment() { return Environment.GetEnvironmentVariable("PRIREZA_JOB_ID") != null; }

        public override string GetSchedulerDisplayName() { return ".NET example scheduler"; }

        /// <summary>
        /// An unset variable gives an empty string rather than null.
        /// </summary>
        public override string GetThisJobID() { return Environment.GetEnvironmentVariable("PRIREZA_JOB_ID") ?? ""; }

        public override string GetTempDirectory() { return Path.GetTempPath(); }

        public override string GetMessageStringForSigTerm() { return "Job stopped by the .NET example scheduler"; }

        public override bool GetUseRSMForEngineLaunch() { return true; }

        /// <summary>
        /// Gives a single entry of the form name:count; for example, a 4-core machine named NODE1
        /// yields "NODE1:4".
        /// </summary>
        public override string GetMachineListAvailableForDistribution() { return Environment.MachineName + ":" + Environment.ProcessorCount; }

        public override int LaunchProcess(string hostName, string exePathName, string arg1, string arg2)
        {
            // Each argument is wrapped in double quotes, so one that contains spaces reaches the
            // program as a single argument.
            ProcessStartInfo info = new ProcessStartInfo(exePathName, "\"" + arg1 + "\" \"" + arg2 + "\"");
            info.UseShellExecute = false;
            using (Process process = Process.Start(info))
            {
                // Blocks the calling thread until the child exits, and the child's exit code
                // becomes the return value.
                process.WaitForExit();
                return process.ExitCode;
            }
        }
    }
}
