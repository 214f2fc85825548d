/*
 * Takes a serial port through PortTalk from selection to reopen. It creates and opens the port,
 * programs and reads back one code page of an AT89LP428, and drains the byte left by the exit. It
 * then closes the port, reopens it and starts a new session on the same part.
 */
using AT89Devices;
using IxbeTo;
using Xunit;

namespace Tests
{
    /// <summary>
    /// J13: the serial link through PortTalk type 0, port 0: the link stand-in behind a
    /// pseudo-terminal, as stubs/serial-link.sh sets it up for the test run.
    /// </summary>
    public class SerialLinkTests
    {
        [Fact]
        public void SerialPortIsCreatedOpenedUsedClosedAndReopened()
        {
            var port = new PortTalk();
            Assert.Equal(1u, port.GetNumberOfPorts(0));
            Assert.StartsWith("/dev/ttyUSB", port.GetPortName(0, 0));
            Assert.True(port.SelectPort(0, 0));

            // The rate is taken at CreatePort: one past int.MaxValue cannot be set on the port.
            Assert.True(port.SetBaudRate(0, 0x80000000));
            Assert.False(port.CreatePort());
            Assert.True(port.SetBaudRate(0, 115200));
            Assert.Equal(115200u, port.GetBaudRate(0));
            Assert.True(port.CreatePort());
            Assert.True(port.IsPortCreated());
            Assert.False(port.IsPortOpen());
            Assert.True(port.OpenPort());
            Assert.True(port.IsPortOpen());
            try
            {
                var part = new AT89LP428();
                part.Initialize(port);
                Assert.Equal(0, part.ResetLink(AT89LPLinkOpcodes.CLIENT_ISP, 2));
                Assert.True(part.EnterProgramming());
                Assert.True(part.ProgrammingEnable());
                Assert.True(part.ChipErase());
                byte[] page = Link.Pattern(part.GetPageSizeCode(), 8);
                // Page 3 is written with a pattern one code page long and read back whole.
                Assert.True(part.WriteCodePage(3, 0, page.Length, page));
                Assert.Equal(page, part.ReadCodePage(3, 0, page.Length));
                Assert.True(part.ExitProgrammingAndResume());
                // The exit leaves one byte; FlushPortReceive discards it and returns the count, 1,
                // while the send side has nothing to flush.
                Assert.Equal(1u, port.WaitOnByteInBuffer());
                Assert.Equal(1u, port.GetBytesInBuffer());
                Assert.Equal(1u, port.FlushPortReceive());
                Assert.Equal(0u, port.GetBytesInBuffer());
                Assert.Equal(0u, port.FlushPortSend());

                Assert.True(port.ClosePort());
                Assert.False(port.IsPortOpen());
                // A second close on a closed port returns false; reopening then allows a new
                // ResetLink with the OCD client.
                Assert.False(port.ClosePort());
                Assert.True(port.OpenPort());
                Assert.Equal(0, part.ResetLink(AT89LPLinkOpcodes.CLIENT_OCD, 2));
            }
            finally
            {
                port.ClosePort();
            }
        }
    }
}
