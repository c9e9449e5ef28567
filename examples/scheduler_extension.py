# An example scheduler extension: the host asks it about the job it runs in and lets it start processes.
from System import Environment
from System.IO import Path
from System.Diagnostics import Process, ProcessStartInfo
from Melmedex.Prireza.SchedulerPluginDotNet import ISchedulerPluginExtension


class SchedulerExtension(ISchedulerPluginExtension):
    def GetDescription(self):
        return "Example scheduler: this machine, job id from PRIREZA_JOB_ID"

    def IsProductLaunchedInYourEnvironment(self):
        return Environment.GetEnvironmentVariable("PRIREZA_JOB_ID") is not None

    def GetSchedulerDisplayName(self):
        return "Example local scheduler"

    def GetThisJobID(self):
        return Environment.GetEnvironmentVariable("PRIREZA_JOB_ID") or ""

    def GetTempDirectory(self):
        return Path.GetTempPath()

    def GetMessageStringForSigTerm(self):
        return "Job stopped by the example scheduler"

    def GetUseRSMForEngineLaunch(self):
        return False

    def GetMachineListAvailableForDistribution(self):
        return Environment.MachineName + ":" + str(Environment.ProcessorCount)

    def LaunchProcess(self, hostName, exePathName, arg1, arg2):
        info = ProcessStartInfo(exePathName, " ".join('"' + a + '"' for a in (arg1, arg2) if a))
        info.UseShellExecute = False
        process = Process.Start(info)
        process.WaitForExit()
        return process.ExitCode
