/*
 * Drives the EKM named-pipe server in two ways: as an EKMServerAccess.exe process talking to an
 * EkmEngine.exe process, and in-process through the static DefaultServer calls, with a pipe client
 * in the test acting as the engine. The in-process test opens the server, reads and writes, closes
 * it, and then checks what ReadString and WriteString return with no server. DefaultServer keeps
 * its pipe in a static field, so that field is disposed at the end and a later OpenServer can
 * create ekmpipe again.
 */
using System;
using System.IO.Pipes;
using System.Text;
using System.Threading.Tasks;
using EKMServerAccess;
using NUnit.Framework;

namespace Prireza.Tests
{
    /// <summary>
    /// The EKM server's pipe, with a client in the test standing in for the engine.
    /// </summary>
    [TestFixture]
    public class EkmServerTests
    {
        private static NamedPipeClientStream ConnectEngine()
        {
            // OpenServer runs on another thread, which leaves this thread free to connect the
            // client while OpenServer is still running.
            Task<bool> open = Task.Run(() => DefaultServer.OpenServer());
            NamedPipeClientStream engine = new NamedPipeClientStream(".", "ekmpipe", PipeDirection.InOut);
            engine.Connect(10000);
            // The && reads open.Result only after Wait succeeded, so a server that has not
            // returned within 10 seconds fails the assertion rather than blocking the test.
            Assert.That(open.Wait(10000) && open.Result, Is.True);
            return engine;
        }

        private static string Receive(NamedPipeClientStream engine)
        {
            byte[] buffer = new byte[4096];
            // Decodes as UTF-8 only the bytes that this one Read returned, at most 4096.
            return Encoding.UTF8.GetString(buffer, 0, engine.Read(buffer, 0, buffer.Length));
        }

        private static System.Diagnostics.Process Start(string exe, string args)
        {
            // Runs the program under mono from the host's executable directory; the path is quoted
            // so spaces keep it one argument, and UseShellExecute must be false for the
            // redirection below.
            System.Diagnostics.ProcessStartInfo info = new System.Diagnostics.ProcessStartInfo("mono", "\"" + System.IO.Path.Combine(PrirezaHost.Host.ExeDir, exe) + "\" " + args);
            info.UseShellExecute = false;
            info.RedirectStandardInput = true;
            info.RedirectStandardOutput = true;
            return System.Diagnostics.Process.Start(info);
        }

        [Test]
        public void ServerAndEngineExchangeMessagesUntilStopEngine()
        {
            using (System.Diagnostics.Process server = Start("EKMServerAccess.exe", ""))
            {
                StringBuilder serverOutput = new StringBuilder();
                // Output lines arrive on another thread, so the builder is locked both here and in
                // serverText.
                server.OutputDataReceived += (sender, e) => { lock (serverOutput) serverOutput.AppendLine(e.Data); };
                server.BeginOutputReadLine();
                Func<string> serverText = () => { lock (serverOutput) return serverOutput.ToString(); };
                DateTime until = DateTime.Now.AddSeconds(30);
                while (!serverText().Contains("NamedPipeServerStream object created.") && DateTime.Now < until)
                    System.Threading.Thread.Sleep(100);
                // The engine starts only once the server has reported its pipe object, and it is
                // given "ready" and "result: 42"; the same 30-second deadline covers both waits.
                using (System.Diagnostics.Process engine = Start("EkmEngine.exe", "ready \"result: 42\""))
                {
                    Task<string> engineOutput = engine.StandardOutput.ReadToEndAsync();
                    while (!serverText().Contains("result: 42") && DateTime.Now < until)
                        System.Threading.Thread.Sleep(100);
                    server.StandardInput.WriteLine("hello engine");
                    System.Threading.Thread.Sleep(300);
                    server.StandardInput.WriteLine("a longer message: " + new string('x', 200));
                    // Closing the server's standard input ends its input, after which the server
                    // should send Stop Engine and both processes should exit.
                    server.StandardInput.Close();
                    // The server log is the failure message, so a timeout shows how far the
                    // exchange got.
                    Assert.That(engine.WaitForExit(30000) && server.WaitForExit(30000), Is.True, serverText());
                    Assert.That(serverText(), Does.Contain("Client connected.").And.Contains("Reading from server pipe : ready"));
                    Assert.That(serverText(), Does.Contain("Write to server pipe : Stop Engine"));
                    Assert.That(engineOutput.Result, Does.Contain("engine: received hello engine").And.Contains(new string('x', 200)));
                    Assert.That(engineOutput.Result, Does.EndWith("Stop Engine\nengine: stopped\n"));
                    Assert.That(engine.ExitCode, Is.EqualTo(0));
                }
            }
        }

        [Test]
        public void CloseSendsStopEngineAndLaterCallsGiveTheCodesOwnResults()
        {
            using (NamedPipeClientStream engine = ConnectEngine())
            {
                // The micro sign makes the reply non-ASCII, so the text has to survive UTF-8 in
                // both directions.
                byte[] reply = Encoding.UTF8.GetBytes("result: 42 µm");
                engine.Write(reply, 0, reply.Length);
                Assert.That(DefaultServer.ReadString(), Is.EqualTo("result: 42 µm"));
                // WriteString is expected to return 2 for "go", and the client must receive the
                // same text.
                Assert.That(DefaultServer.WriteString("go"), Is.EqualTo(2));
                Assert.That(Receive(engine), Is.EqualTo("go"));
                DefaultServer.CloseServer();
                Assert.That(Receive(engine), Is.EqualTo("Stop Engine"));
            }
            Assert.That(DefaultServer.ReadString(), Is.EqualTo("Read Error"));
            Assert.That(DefaultServer.WriteString("late"), Is.EqualTo(-1));
            // The server only disconnects; free the pipe for the next server.
            ((System.IDisposable)typeof(DefaultServer).GetField("_ekmserver", System.Reflection.BindingFlags.NonPublic | System.Reflection.BindingFlags.Static).GetValue(null)).Dispose();
        }
    }
}
