// Stand-in for the engine (another program that cannot be had): connects to the EKM server's pipe,
// sends each message it is given (until the server closes its end), prints what it receives, and stops on "Stop Engine".
using System;
using System.IO.Pipes;
using System.Text;

namespace EkmEngine
{
    public static class Program
    {
        public static int Main(string[] messages)
        {
            using (NamedPipeClientStream pipe = new NamedPipeClientStream(".", "ekmpipe", PipeDirection.InOut))
            {
                pipe.Connect(30000);
                Console.WriteLine("engine: connected");
                try
                {
                    foreach (string message in messages)
                    {
                        byte[] bytes = Encoding.UTF8.GetBytes(message);
                        pipe.Write(bytes, 0, bytes.Length);
                        pipe.Flush();
                        Console.WriteLine("engine: sent " + message);
                        System.Threading.Thread.Sleep(200);
                    }
                }
                catch (System.IO.IOException)
                {
                    // The server has stopped reading and closed its end; what it sent before is still there to read.
                    Console.WriteLine("engine: the server no longer reads");
                }
                byte[] buffer = new byte[4096];
                int count;
                while ((count = pipe.Read(buffer, 0, buffer.Length)) > 0)
                {
                    string received = Encoding.UTF8.GetString(buffer, 0, count);
                    Console.WriteLine("engine: received " + received);
                    if (received.EndsWith("Stop Engine"))
                    {
                        Console.WriteLine("engine: stopped");
                        return 0;
                    }
                }
                Console.WriteLine("engine: server closed the pipe");
                return 1;
            }
        }
    }
}
