/*
 * Hosts a single-instance named pipe called "ekmpipe" and exposes static text reads and writes
 * over it. OpenServer must run first: it blocks until a client connects, then wraps the pipe in
 * the StreamString that ReadString and WriteString delegate to. CloseServer sends a stop message
 * before disconnecting and disposing the pipe.
 */
using System;
using System.IO.Pipes;
namespace EKMServerAccess
{
    class DefaultServer
    {
        static NamedPipeServerStream _ekmserver;
        static StreamString _stream;
        public static bool OpenServer()
        {
            // The instance count of 1 allows only one server on this pipe name; Unix gets byte
            // mode, other platforms message mode.
            _ekmserver = new NamedPipeServerStream("ekmpipe",
                                     PipeDirection.InOut,
                                     1,
                                     Environment.OSVersion.Platform == PlatformID.Unix ? PipeTransmissionMode.Byte : PipeTransmissionMode.Message,
                                     PipeOptions.None);
            System.Console.WriteLine("NamedPipeServerStream object created.");

            // Wait for client to connect
            _ekmserver.WaitForConnection();
            System.Console.WriteLine("Client connected.");
            _stream = new StreamString(_ekmserver);
            return true;
        }

        public static void CloseServer()
        {
            String stopCmd = "Stop Engine";
            // Sent before Disconnect so the client can still receive it.
            _stream.WriteString(stopCmd);
            _ekmserver.Disconnect();
            _ekmserver.Dispose();
        }

        public static string ReadString()
        {
            return _stream.ReadString();
        }

        public static int WriteString(string str)
        {
            return _stream.WriteString(str);
        }
    }
}
