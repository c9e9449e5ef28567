// Stand-in host program: starts the plug-in core and performs the host actions given on the command line.
using System;
using System.Collections.Generic;
using System.IO;

namespace PrirezaHost
{
    /// <summary>
    /// mono PrirezaHost.exe "ACTION ARG ..." ... | @FILE (one action per line; # starts a comment line)
    /// </summary>
    public static class Program
    {
        public static int Main(string[] args)
        {
            List<string> lines = new List<string>();
            foreach (string arg in args)
            {
                if (arg.StartsWith("@"))
                {
                    foreach (string line in File.ReadAllLines(arg.Substring(1)))
                    {
                        if (line.Trim().Length > 0 && !line.TrimStart().StartsWith("#"))
                            lines.Add(line);
                    }
                }
                else
                    lines.Add(arg);
            }

            Host host = Host.Start();
            Console.WriteLine("host: started");
            int failures = 0;
            foreach (string line in lines)
            {
                try
                {
                    host.Run(line);
                }
                catch (Exception e)
                {
                    Console.WriteLine("host: " + line + " failed: " + e.Message);
                    failures++;
                }
            }
            // The host's main thread serves the command window as long as it is open.
            host.ServeUntilWindowCloses();
            return failures == 0 ? 0 : 1;
        }
    }
}
