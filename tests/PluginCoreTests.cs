/*
 * Tests the plug-in core and the scheduler plug-in by sending text commands to a Host and checking
 * the replies and the messages it collects. Each test starts from QuietHost, which silences
 * printing and empties the message, output and project lists, so assertions on Messages see only
 * what that test caused. Example and TempFile supply the script paths: the examples folder beside
 * the executable's folder, or files written into one shared temp folder. The app-domain test
 * starts the host program as a separate process under mono and checks what it prints.
 */
using System;
using System.IO;
using System.Linq;
using Melmedex.Prireza.PluginCoreDotNet.Scripting;
using NUnit.Framework;
using PrirezaHost;

namespace Prireza.Tests
{
    /// <summary>
    /// The plug-in core and the scheduler plug-in, driven through the stand-in host as the real host drives them.
    /// </summary>
    [TestFixture]
    public class PluginCoreTests
    {
        /// <summary>
        /// Assembly file name given to load-plugin, load-ext and run-script to pick the scheduler
        /// plug-in; it is joined into those commands with single spaces.
        /// </summary>
        public const string Scheduler = "Melmedex.Prireza.SchedulerPluginDotNet.dll";
        /// <summary>
        /// Replaced in SetUp before every test, so no test sees another test's messages or outputs.
        /// </summary>
        private Host _host;

        public static string Example(string name)
        {
            // Goes one folder up from the executable's folder into examples, and GetFullPath
            // resolves the "..". For example, ExeDir /a/bin and name x.py give /a/examples/x.py.
            // Later assertions compare this absolute text with paths the plug-ins write out.
            return Path.GetFullPath(Path.Combine(Host.ExeDir, "..", "examples", name));
        }

        /// <summary>The started host, printing nothing, in its default domain, with no messages, outputs or projects left.</summary>
        public static Host QuietHost()
        {
            // Every other line of this method resets state on the started host, so a test begins
            // with known settings.
            Host host = Host.Start();
            // Discards whatever the host prints; Run still returns each reply as a string.
            host.Out = TextWriter.Null;
            // Makes commands act in the default domain, whichever domain was current before.
            host.Domain = host.DefaultDomain;
            // Tests assert that Messages and Outputs hold exactly what they themselves caused, so
            // both lists must start empty.
            host.Messages.Clear();
            host.Outputs.Clear();
            host.Application.Desktop.Projects.Clear();
            return host;
        }

        /// <summary>Writes a temporary file and returns its path.</summary>
        public static string TempFile(string name, string text)
        {
            // All temp files share this one folder, and CreateDirectory does nothing if it already
            // exists.
            string dir = Path.Combine(Path.GetTempPath(), "prireza-tests");
            Directory.CreateDirectory(dir);
            string path = Path.Combine(dir, name);
            // Overwrites any earlier file of the same name, so a test always reads the text it
            // wrote.
            File.WriteAllText(path, text);
            return path;
        }

        [SetUp]
        public void SetUp()
        {
            _host = PluginCoreTests.QuietHost();
        }

        [Test]
        public void StartAndNewEnginesPostNoError()
        {
            // Passes null to the constructor; the only check is that creating an engine posts no
            // message.
            new PythonScriptingEngine(null);
            Assert.That(_host.Messages, Is.Empty);
        }

        [Test]
        public void PythonSchedulerExtensionAnswersEveryCallback()
        {
            string ext = Example("scheduler_extension.py");
            Assert.That(_host.Run("load-plugin " + Scheduler), Is.EqualTo("load-plugin: true"));
            Assert.That(_host.Run("load-ext " + ext + " " + Scheduler), Does.Contain("description \"Example scheduler"));
            // The job-id reply must echo this variable, so it has to be set before that command
            // runs.
            Environment.SetEnvironmentVariable("PRIREZA_JOB_ID", "job-7");
            Assert.That(_host.Run("scheduler display-name " + ext), Is.EqualTo("scheduler: display-name true \"Example local scheduler\""));
            Assert.That(_host.Run("scheduler job-id " + ext), Does.EndWith("true \"job-7\""));
            // The reply must equal Path.GetTempPath() exactly, including its trailing separator.
            Assert.That(_host.Run("scheduler temp-dir " + ext), Does.EndWith("true \"" + Path.GetTempPath() + "\""));
            Assert.That(_host.Run("scheduler sigterm-message " + ext), Does.Contain("stopped by the example scheduler"));
            // The machine list ends in a colon and the processor count, for example ":8" on an
            // eight-core machine.
            Assert.That(_host.Run("scheduler machine-list " + ext), Does.EndWith(":" + Environment.ProcessorCount + "\""));
            Assert.That(_host.Run("scheduler launched " + ext), Does.EndWith("launched true 1"));
            Assert.That(_host.Run("scheduler use-rsm " + ext), Does.EndWith("use-rsm true 0"));
            // The quotes keep "exit 3" together as one argument for the shell. The child exits
            // with code 3, and the reply carries that exit code.
            Assert.That(_host.Run("scheduler launch-process " + ext + " localhost /bin/sh -c \"exit 3\""), Does.EndWith("launch-process true 3"));
            Assert.That(_host.Messages, Is.Empty);
        }

        [Test]
        public void MissingExtensionOrUnloadedOneGivesErrorAndFalse()
        {
            Assert.That(_host.Run("load-ext /no/such/extension.py " + Scheduler), Is.EqualTo("load-ext: false"));
            Assert.That(_host.Messages, Has.Some.StartsWith("[error]").And.Contains("/no/such/extension.py"));
            // Clearing here means the next assertion finds the registry message and not the
            // earlier load error.
            _host.Messages.Clear();
            // Asking about an extension that never loaded answers false and posts an error; it
            // does not throw.
            Assert.That(_host.Run("scheduler job-id /no/such/extension.py"), Does.Contain("job-id false"));
            Assert.That(_host.Messages, Has.Some.Contains("Could not find any plugin registered"));
        }

        [Test]
        public void DotNetSchedulerExtensionIsLoadedFromItsAssembly()
        {
            string ext = Path.Combine(Host.ExeDir, "ExampleSchedulerExtension.dll");
            Assert.That(_host.Run("load-ext " + ext + " " + Scheduler), Is.EqualTo("load-ext: true description \".NET example scheduler\""));
            Assert.That(_host.Run("scheduler use-rsm " + ext), Does.EndWith("use-rsm true 1"));
        }

        [Test]
        public void ScriptSeesItsArgumentAndTheHostUnits()
        {
            // The script reads the global ScriptArgument and reports its parse result and unit
            // conversions as one info message.
            string script = TempFile("units.py",
                "from Melmedex.Prireza.PluginCoreDotNet.Util import NGCoreApi, NGDesktop\n" +
                "ok, value, unit = NGCoreApi.ParseNumberAsDouble(ScriptArgument, 0.0)\n" +
                "NGDesktop.AddInfoMessage('%s %g %s %g %g' % (ok, value, unit, NGCoreApi.ToSI(unit, value), NGCoreApi.FromSI('GHz', 2.5e9)))\n");
            // The argument 2.5mm parses to value 2.5 and unit mm. ToSI turns it into 0.0025, and
            // FromSI('GHz', 2.5e9) gives 2.5. The %g format prints each number in its shortest
            // form.
            Assert.That(_host.Run("run-script " + script + " " + Scheduler + " 2.5mm"), Is.EqualTo("run-script: true"));
            Assert.That(_host.Messages, Is.EqualTo(new[] { "[info] True 2.5 mm 0.0025 2.5" }));
            // An empty quoted plug-in name still runs the script, which adds a second message.
            Assert.That(_host.Run("run-script " + script + " \"\" 2.5mm"), Is.EqualTo("run-script: true"), "no plug-in assembly");
            Assert.That(_host.Messages, Has.Count.EqualTo(2));
        }

        [Test]
        public void ScriptWithSyntaxErrorNamesFileAndLine()
        {
            // The "if x" line has no colon, so Python reports the syntax error on the script's
            // second line.
            string script = TempFile("broken.py", "x = 1\nif x\n    pass\n");
            Assert.That(_host.Run("run-script " + script + " " + Scheduler), Is.EqualTo("run-script: false"));
            Assert.That(_host.Messages.Single(), Does.StartWith("[error]").And.Contains("broken.py\", line 2").And.Contains("SyntaxError"));
        }

        /// <summary>Runs the stand-in host program with action lines, as a user does; returns what it printed.</summary>
        public static string RunHostProgram(params string[] actions)
        {
            // Each action is wrapped in single quotes so it reaches the host program as one
            // argument even when it contains spaces.
            System.Diagnostics.ProcessStartInfo info = new System.Diagnostics.ProcessStartInfo("mono",
                "\"" + Path.Combine(Host.ExeDir, "PrirezaHost.exe") + "\" " + string.Join(" ", actions.Select(a => "'" + a + "'")));
            info.UseShellExecute = false;
            info.RedirectStandardOutput = true;
            info.RedirectStandardError = true;
            using (System.Diagnostics.Process p = System.Diagnostics.Process.Start(info))
            {
                // Stderr is read asynchronously and thrown away. This keeps a full stderr pipe
                // from blocking the child while stdout is read to its end.
                p.ErrorDataReceived += (s, e) => { };
                p.BeginErrorReadLine();
                string output = p.StandardOutput.ReadToEnd();
                p.WaitForExit();
                // Carriage returns are removed so the expected text can use plain \n on any
                // platform.
                return output.Replace("\r", "");
            }
        }

        [Test]
        public void PluginIsLoadedIntoANewAppDomainWhichIsThenUnloaded()
        {
            string ext = Example("scheduler_extension.py");
            // The plug-in and extension are loaded after create-domain, so unload-domain drops
            // them both. The plug-in loaded again afterwards has no extension registered, so
            // display-name fails. The final "unload-domain 1" then answers false.
            string output = RunHostProgram("create-domain second", "load-plugin " + Scheduler, "load-ext " + ext + " " + Scheduler,
                "scheduler display-name " + ext, "unload-domain", "load-plugin " + Scheduler, "scheduler display-name " + ext, "unload-domain 1");
            Assert.That(output, Does.Contain("create-domain: 1\nload-plugin: true\nload-ext: true"));
            Assert.That(output, Does.Contain("scheduler: display-name true \"Example local scheduler\"\nunload-domain: true\n"));
            Assert.That(output, Does.Contain("[error] Could not find any plugin registered"));
            Assert.That(output, Does.EndWith("unload-domain: false\n"));
        }
    }
}
