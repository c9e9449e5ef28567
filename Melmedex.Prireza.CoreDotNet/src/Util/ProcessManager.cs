using System;
using System.Diagnostics;
using System.IO;
using System.Text;
using System.Threading.Tasks;

namespace Melmedex.Prireza.CoreDotNet.Util
{
    /// <summary>
    /// Runs commands of the operating system.
    /// </summary>
    public class ProcessManager
    {
        /// <summary>
        /// Runs a command through the system shell, waits for it, and writes its output and then its errors
        /// into <paramref name="output"/> on the calling thread.
        /// </summary>
        public static void ExecShellCommand(string command, Stream output)
        {
            bool windows = Environment.OSVersion.Platform != PlatformID.Unix;
            ProcessStartInfo info = windows
                ? new ProcessStartInfo("cmd.exe", "/c " + command)
                : new ProcessStartInfo("/bin/sh", "-c \"" + command.Replace("\\", "\\\\").Replace("\"", "\\\"") + "\"");
            info.UseShellExecute = false;
            info.CreateNoWindow = true;
            info.RedirectStandardOutput = true;
            info.RedirectStandardError = true;
            string text;
            try
            {
                using (Process process = Process.Start(info))
                {
                    Task<string> errors = process.StandardError.ReadToEndAsync();
                    text = process.StandardOutput.ReadToEnd() + errors.Result;
                    process.WaitForExit();
                }
            }
            catch (Exception e)
            {
                text = e.Message + Environment.NewLine;
            }
            byte[] bytes = Encoding.Default.GetBytes(text);
            output.Write(bytes, 0, bytes.Length);
            output.Flush();
        }
    }
}
