using IxbeTo;
using Xunit;

namespace Tests
{
    /// <summary>J14: the USB link through PortTalk, over the FTDI and link stand-ins.</summary>
    public class UsbLinkTests
    {
        [Fact]
        public void UsbPortIsCreatedOpenedUsedClosedAndReopened()
        {
            var port = new PortTalk();
            Assert.Equal(1u, port.GetNumberOfPorts(2));
            Assert.Equal("AT89 USB Link", port.GetPortName(2, 0));
            Assert.True(port.SelectPort(2, 0));
            Assert.True(port.IsPortSelected());
            Assert.True(port.SetBaudRate(2, 115200));

            // CreatePort leaves the port closed, so it is not yet counted as created.
            Assert.True(port.CreatePort());
            Assert.False(port.IsPortOpen());
            Assert.False(port.IsPortCreated());
            Assert.True(port.OpenPort());
            Assert.True(port.IsPortOpen());
            Assert.True(port.IsPortCreated());
            Assert.False(port.OpenPort());
            try
            {
                // The link echoes its handshake after a reset.
                Assert.True(port.Write(new byte[] { 0x80, 0x55 }, 0, 2));
                Assert.Equal(1u, port.WaitOnByteInBuffer());
                Assert.Equal(1u, port.GetBytesInBuffer());
                Assert.Equal(0x55, port.Read());
                Assert.Equal(0u, port.WaitOnByteInBuffer());

                // A write from an offset sends the bytes from there; a read takes its bytes when at
                // least that many wait, and one asking more than waits takes nothing.
                Assert.True(port.Write(new byte[] { 0x00, 0x80, 0x55, 0x55 }, 1, 3));
                Assert.Equal(2u, port.WaitOnByteInBuffer());
                Assert.Equal(0x55, port.Read());
                Assert.Equal(1u, port.GetBytesInBuffer());
                Assert.Equal(0x55, port.Read());

                // A flush drops what waits.
                Assert.True(port.Write(new byte[] { 0x55, 0x55 }, 0, 2));
                var two = new byte[] { 0xCC, 0xCC, 0xCC };
                port.Read(two);
                Assert.Equal(new byte[] { 0xCC, 0xCC, 0xCC }, two);
                Assert.Equal(2u, port.GetBytesInBuffer());
                Assert.Equal(0u, port.FlushPortReceive());
                Assert.Equal(0u, port.GetBytesInBuffer());
                Assert.Equal(0u, port.FlushPortSend());

                Assert.True(port.ClosePort());
                Assert.False(port.IsPortOpen());
                Assert.False(port.IsPortCreated());
                Assert.False(port.ClosePort());
                Assert.Equal(0u, port.GetBytesInBuffer());

                // The location stays remembered: the port opens again without CreatePort.
                Assert.True(port.OpenPort());
                Assert.True(port.IsPortCreated());
                Assert.True(port.Write(new byte[] { 0x80, 0x55 }, 0, 2));
                Assert.Equal(0x55, port.Read());

                // Another selection leaves the port uncreated; created again, it is closed and set up anew.
                Assert.False(port.SelectPort(0, 99));
                Assert.False(port.IsPortCreated());
                Assert.True(port.SelectPort(2, 0));
                Assert.True(port.CreatePort());
                Assert.False(port.IsPortOpen());
                Assert.True(port.OpenPort());
            }
            finally
            {
                port.ClosePort();
            }
        }
    }
}
