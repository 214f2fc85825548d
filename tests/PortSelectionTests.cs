/*
 * Checks PortTalk's build strings, its port-type queries and selection rules, and the trace file
 * that both PortTalk and the USB layer's UsbIO can write. The trace check is one shared routine
 * that takes the two members as delegates, so both classes must keep the same order. The folder
 * must exist before the file is created, and enabling works only after creation.
 */
using System;
using System.IO;
using IxbeTo;
using Xunit;

namespace Tests
{
    /// <summary>J12 and J15: port discovery and selection, and the port trace, through PortTalk.</summary>
    public class PortSelectionTests
    {
        [Fact]
        public void BuildStringsAndPortTypes()
        {
            var port = new PortTalk();
            Assert.Equal("IxbeTo: AT89LP Developer Studio. Blue.", port.GetPortTalkClientBuild());
            Assert.Equal("IxbeTo. Blue.", port.GetPortTalkBuild());
            Assert.Equal("MinoNix: AT89LP Developer Studio. Blue.", port.GetPortClientBuild());
            Assert.Equal("MinoNix. Blue.", port.GetPortBuild());
            // A new PortTalk has type 0 recorded, no port selected and the fresh-select flag set.
            Assert.Equal(0u, port.GetPortTypeSelected());
            Assert.False(port.IsPortSelected());
            Assert.True(port.IsPortFreshSelect());
            port.SetPortFreshSelect(false);
            Assert.False(port.IsPortFreshSelect());

            // Parallel (1) and unknown types have no ports, no names and no baud rate.
            foreach (uint type in new uint[] { 1, 7 })
            {
                Assert.Equal(0u, port.GetNumberOfPorts(type));
                Assert.Equal("Error", port.GetPortName(type, 0));
                Assert.False(port.SetBaudRate(type, 115200));
                Assert.Equal(0u, port.GetBaudRate(type));
                Assert.False(port.SelectPort(type, 0));
            }
            Assert.True(port.SetBaudRate(2, 115200));
            Assert.Equal(115200u, port.GetBaudRate(2));
            // Type 0 still reports 9600, so setting the type 2 rate leaves the type 0 rate
            // unchanged.
            Assert.Equal(9600u, port.GetBaudRate(0));
        }

        [Fact]
        public void OutOfRangeSelectionIsStoredButRefused()
        {
            var port = new PortTalk();
            uint past = port.GetNumberOfPorts(2);
            // The port number past is one past the last USB port, so the selection is refused, yet
            // its type and number are kept.
            Assert.False(port.SelectPort(2, past));
            Assert.False(port.IsPortSelected());
            Assert.Equal(2u, port.GetPortTypeSelected());
            Assert.Equal(past, port.GetPortNumberSelected());
            Assert.Equal("Error", port.GetPortName(2, past));
            Assert.False(port.CreatePort());
            Assert.False(port.OpenPort());
            Assert.False(port.IsPortCreated());
            Assert.False(port.IsPortOpen());
            Assert.False(port.ClosePort());
        }

        [Fact]
        public void TraceFileIsCreatedAndWritten()
        {
            var port = new PortTalk();
            TraceIsCreatedAndWritten(port.CreateTraceFile, port.EnableTrace);
        }

        [Fact]
        public void UsbLayerTraceFileIsCreatedAndWritten()
        {
            var usb = new AlnoNix.UsbIO();
            TraceIsCreatedAndWritten(usb.CreateTraceFile, usb.EnableTrace);
        }

        static void TraceIsCreatedAndWritten(Func<string, bool> createTraceFile, Func<bool, bool> enableTrace)
        {
            string folder = Path.Combine(Path.GetTempPath(), "at89trace" + Guid.NewGuid().ToString("N"));
            // A new GUID makes the folder name unique; creating the file fails while the folder
            // does not exist.
            Assert.False(createTraceFile(folder));
            Directory.CreateDirectory(folder);
            try
            {
                // enableTrace returns true only when it changes the state: enabling before a file
                // exists, disabling while off and enabling while on all return false.
                Assert.False(enableTrace(true));
                Assert.True(createTraceFile(folder));
                string file = Path.Combine(folder, "trace", "Trace.txt");
                Assert.True(File.Exists(file));
                Assert.False(enableTrace(false));
                Assert.True(enableTrace(true));
                Assert.False(enableTrace(true));
                // A line written through System.Diagnostics.Trace while the trace is enabled must
                // reach Trace.txt, and disabling appends its own message.
                System.Diagnostics.Trace.WriteLine("a line while the trace is on");
                Assert.True(enableTrace(false));
                string text = File.ReadAllText(file);
                Assert.Contains("a line while the trace is on", text);
                Assert.Contains("Trace is now disabled", text);
            }
            finally
            {
                Directory.Delete(folder, true);
            }
        }
    }
}
