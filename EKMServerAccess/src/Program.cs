using System;
using System.Threading;

namespace EKMServerAccess
{
    /// <summary>
    /// Starts the server: opens the pipe and waits for the engine, prints what the engine sends, sends each
    /// line of standard input to the engine, and at the end of input closes the server.
    /// </summary>
    class Program
    {
        static void Main()
        {
            DefaultServer.OpenServer();
            Thread reader = new Thread(() =>
            {
                string message;
                do
                {
                    message = DefaultServer.ReadString();
                }
                while (message.Length > 0 && message != "Read Error");
            });
            reader.IsBackground = true;
            reader.Start();
            string line;
            while ((line = Console.ReadLine()) != null)
            {
                DefaultServer.WriteString(line);
            }
            DefaultServer.CloseServer();
        }
    }
}
