// The link stand-in as a process, for a serial port: it reads what the host writes from its
// standard input and writes its replies to its standard output (stubs/serial-link.sh puts it
// behind a pseudo-terminal).
using System;
using System.IO;
using System.Threading;

namespace LinkStandIn
{
    public static class Program
    {
        public static void Main()
        {
            Stream input = Console.OpenStandardInput();
            Stream output = Console.OpenStandardOutput();
            byte[] buffer = new byte[4096];
            int count;
            while ((count = input.Read(buffer, 0, buffer.Length)) > 0)
            {
                Link.Attached.Receive(buffer, 0, count);
                // A reply byte that waits for the one before it is sent a moment later, after the
                // host has read that one.
                for (bool first = true; Link.Attached.Available > 0; first = false)
                {
                    if (!first)
                        Thread.Sleep(50);
                    byte[] reply = new byte[Link.Attached.Available];
                    output.Write(reply, 0, Link.Attached.Take(reply, reply.Length));
                    output.Flush();
                }
            }
        }
    }
}
