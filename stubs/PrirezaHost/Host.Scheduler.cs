// Stand-in host: the scheduler plug-in's callbacks (PrirezaCOMSchedulerPluginDll).
using System;
using System.Collections.Generic;
using System.Runtime.InteropServices;

namespace PrirezaHost
{
    public partial class Host
    {
        private static readonly Dictionary<string, string> _schedulerStringCallbacks = new Dictionary<string, string>
        {
            { "display-name", "RegisterGetSchedulerDisplayNameFunction" },
            { "job-id", "RegisterGetThisJobIDFunction" },
            { "temp-dir", "RegisterGetTempDirectoryFunction" },
            { "sigterm-message", "RegisterGetMessageStringForSigTermFunction" },
            { "machine-list", "RegisterGetMachineListForDistributionFunction" },
        };

        private static readonly Dictionary<string, string> _schedulerFlagCallbacks = new Dictionary<string, string>
        {
            { "launched", "RegisterIsLaunchedInYourEnvironmentFunction" },
            { "use-rsm", "RegisterGetUseRSMForEngineLaunchFunction" },
        };

        /// <summary>"scheduler CALLBACK EXTENSION [HOST EXE ARG1 ARG2]": one scheduler callback for a loaded extension.</summary>
        private void AddSchedulerActions()
        {
            _actions["scheduler"] = a =>
            {
                string what = Arg(a, 0);
                string ext = FullPath(Arg(a, 1));
                string register;
                if (_schedulerStringCallbacks.TryGetValue(what, out register))
                {
                    ulong token = NewToken();
                    bool ok = Bool1(Invoke(register, ext, token));
                    return what + " " + ok.ToString().ToLower() + " " + Quote(TakeString(token));
                }
                IntPtr ret = Marshal.AllocHGlobal(4);
                try
                {
                    Marshal.WriteInt32(ret, -1);
                    bool ok;
                    if (_schedulerFlagCallbacks.TryGetValue(what, out register))
                        ok = Bool1(Invoke(register, ext, ret));
                    else if (what == "launch-process")
                        ok = Bool1(Invoke("RegisterLaunchProcessFunction", ext, ret, Arg(a, 2), Arg(a, 3), Arg(a, 4, ""), Arg(a, 5, "")));
                    else
                        throw new ArgumentException("Unknown scheduler callback: " + what);
                    return what + " " + ok.ToString().ToLower() + " " + Marshal.ReadInt32(ret);
                }
                finally
                {
                    Marshal.FreeHGlobal(ret);
                }
            };
        }
    }
}
