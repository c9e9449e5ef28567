/*
 * Wraps a stream for plain text exchange. Reads decode one raw read as UTF-8, and writes go
 * through an auto-flushing StreamWriter. Failures come back as the "Read Error" text or -1 instead
 * of as exceptions.
 */
using System;
using System.IO;
using System.IO.Pipes;
using System.Text;
using System.Security.Principal;

namespace EKMServerAccess
{
    public class StreamString
    {
        private StreamReader _reader;
        private StreamWriter _writer;
        private Stream _ioStream;
        public StreamString(Stream ioStream)
        {
            _reader = new StreamReader(ioStream);
            _writer = new StreamWriter(ioStream);
            _ioStream = ioStream;
        }

        public string ReadString()
        {
            string requestedMsg = "";
            try
            {
                Decoder decoder = Encoding.UTF8.GetDecoder();
                Char[] charBuffer = new Char[4096];
                Byte[] readBuffer = new Byte[4096];
                int bytesRead = 0;
                // This is a single Read call, so a message longer than 4096 bytes comes back in
                // pieces. When zero bytes are read, the result is an empty string.
                bytesRead = _ioStream.Read(readBuffer, 0, readBuffer.Length);
                if (bytesRead > 0)
                {
                  int nCount = decoder.GetCharCount(readBuffer, 0, bytesRead);
                  // UTF-8 never yields more chars than bytes, so 4096 chars hold any read; nCount
                  // trims the string to the decoded chars.
                  decoder.GetChars(readBuffer, 0, bytesRead, charBuffer, 0, false);
                  requestedMsg = new String(charBuffer, 0, nCount);
                }
            }
            catch (System.Exception)
            {
                return "Read Error";
            }

            if (requestedMsg == null) return "";

            Console.WriteLine("Reading from server pipe : {0}", requestedMsg);
            return requestedMsg;
        }

        public int WriteString(string outString)
        {
            try
            {
              // Without AutoFlush, text could sit in the writer's buffer instead of reaching the
              // pipe.
              _writer.AutoFlush = true;
              _writer.Write(outString);
              Console.WriteLine("Write to server pipe : {0}", outString);
            }
            catch (System.Exception)
            {
              return -1;
            }
            // This is the character count, not bytes: "Stop Engine" returns 11.
            return outString.Length;
        }
    }
}
