using System;
using AT89Devices;
using IxbeTo;
using Xunit;

[assembly: CollectionBehavior(DisableTestParallelization = true)]

namespace Tests
{
    /// <summary>Opens the link stand-in's USB port as the studio does.</summary>
    public static class Link
    {
        public static PortTalk OpenUsb()
        {
            var port = new PortTalk();
            Assert.True(port.SelectPort(2, 0));
            Assert.True(port.SetBaudRate(2, 115200));
            Assert.True(port.CreatePort());
            Assert.True(port.OpenPort());
            return port;
        }

        /// <summary>Runs a job on a part that the studio has handed the USB port, then closes it.</summary>
        public static void Part(string name, Action<AT89LPCoreOcd, PortTalk> job)
        {
            var part = Parts.Create(name);
            PortTalk port = OpenUsb();
            try
            {
                part.Initialize(port);
                job(part, port);
            }
            finally
            {
                port.FlushPortReceive();
                port.ClosePort();
            }
        }

        /// <summary>Runs a job on a part whose session the studio has started with ResetLink.</summary>
        public static void Session(string name, byte client, Action<AT89LPCoreOcd, PortTalk> job)
        {
            Part(name, (part, port) =>
            {
                Assert.Equal(0, ((IOCDAT89LP)part).ResetLink(client, 2));
                job(part, port);
            });
        }

        public static byte[] Pattern(int length, int seed)
        {
            var bytes = new byte[length];
            for (int i = 0; i < length; i++)
                bytes[i] = (byte)(seed * 31 + i * 7);
            return bytes;
        }
    }
}
