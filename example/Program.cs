// The caller's part, as the studio plays it: list the ports, open one, ask the link for its
// version, then program a file into a part's code pages and verify it.
// Usage: Example <port type: 0 serial, 2 USB> <port number> <part class, e.g. AT89LP213> <file>
using System;
using System.IO;
using AT89Devices;
using IxbeTo;
using PeltaTix;

namespace Example
{
    public static class Program
    {
        /// <summary>
        /// The client byte and link version that ResetLink sends when it opens the session;
        /// CodeMemoryTests passes the same pair.
        /// </summary>
        const byte ClientIsp = 0;           // AT89LPLinkOpcodes.CLIENT_ISP
        const int LinkVersion = 2;

        public static int Main(string[] args)
        {
            // Exactly four arguments are required, and the first two must parse as unsigned
            // integers (for example "Example 2 0 AT89LP213 app.bin"); bad input exits with code 2
            // through Stop.
            if (args.Length != 4 || !uint.TryParse(args[0], out uint type) || !uint.TryParse(args[1], out uint number))
                return Stop("usage: Example <port type: 0 serial, 2 USB> <port number> <part, e.g. AT89LP213> <file>");
            // GetType returns null for a name with no class in the AT89Devices namespace of that
            // assembly, so the next check catches unknown names as well as classes that do not
            // implement IOCDAT89LP.
            Type partType = typeof(AT89LPCoreOcd).Assembly.GetType("AT89Devices." + args[2]);
            if (partType == null || !typeof(IOCDAT89LP).IsAssignableFrom(partType))
                return Stop("unknown part: " + args[2]);
            if (!File.Exists(args[3]))
                return Stop("no such file: " + args[3]);
            byte[] image = File.ReadAllBytes(args[3]);

            // Prints the ports of types 0, 1 and 2 before any is selected; the listing does not
            // affect which port is used.
            var port = new PortTalk();
            foreach (uint listed in new uint[] { 0, 1, 2 })
            {
                uint count = port.GetNumberOfPorts(listed);
                Console.WriteLine("port type " + listed + ": " + count + " port(s)");
                for (uint i = 0; i < count; i++)
                    Console.WriteLine("  " + i + ": " + port.GetPortName(listed, i));
            }
            if (!port.SelectPort(type, number))
                return Stop("port " + number + " of type " + type + " is out of range");
            // The && chain stops at the first failed step, so a port that fails to open is never
            // used, and the program exits with 1.
            if (!Step("set baud rate", port.SetBaudRate(type, 115200)) || !Step("create port", port.CreatePort())
                || !Step("open port", port.OpenPort()))
                return 1;

            var update = new LinkUpd();
            update.initialize(port);
            Console.WriteLine("link version: " + update.getLinkVersion());

            var part = (AT89LPCoreOcd)Activator.CreateInstance(partType);
            var ocd = (IOCDAT89LP)part;
            var common = (ILPCommon)part;
            int size = common.GetPageSizeCode();
            // Rounds up to whole pages: a 100-byte image with 32-byte pages gives (100 + 31) / 32
            // = 4 pages.
            int pages = (image.Length + size - 1) / size;
            // Each step runs only if the ones before it succeeded; an image with more pages than
            // the part has leaves done false, so the page loop never runs.
            bool done = Step("initialize", ocd.Initialize(port))
                && Step("reset link", ocd.ResetLink(ClientIsp, LinkVersion) == 0)
                && Step("enter programming", ocd.EnterProgramming())
                && Step("enable programming", ocd.ProgrammingEnable())
                && Step(pages + " page(s) fit " + args[2], pages <= common.GetNumberOfCodePages());
            bool match = true;
            for (int page = 0; done && page < pages; page++)
            {
                byte[] data = new byte[size];
                // The page starts blank, so the last page's tail stays blank: for page 3 of 100
                // bytes, Min(32, 100 - 96) = 4 bytes are copied.
                Array.Fill(data, common.GetBlankValue());
                Array.Copy(image, page * size, data, 0, Math.Min(size, image.Length - page * size));
                done = Step("write code page " + page, ocd.WriteCodePage(page, 0, size, data));
                byte[] read = done ? ocd.ReadCodePage(page, 0, size) : null;
                // Compares against the padded page, so the blank tail must read back too; a single
                // mismatching or unread page clears match for good.
                match &= read != null && ((ReadOnlySpan<byte>)read).SequenceEqual(data);
            }
            if (done)
            {
                Console.WriteLine(match ? "verify: match" : "verify: MISMATCH");
                // Exit code 0 needs both a successful exit from programming and every page
                // matching.
                done = Step("exit programming", ocd.ExitProgrammingAndResume()) && match;
                // Takes the one status byte that waits after the exit, which CodeMemoryTests
                // expects to be 0x00; its value is not used here.
                ocd._GetStatusByteInBuffer();
            }
            Step("close port", port.ClosePort());
            return done ? 0 : 1;
        }

        /// <summary>
        /// Prints the step and returns its result unchanged, so calls can sit inside &amp;&amp;
        /// chains.
        /// </summary>
        static bool Step(string step, bool result)
        {
            Console.WriteLine(step + ": " + (result ? "ok" : "FAILED"));
            return result;
        }

        static int Stop(string message)
        {
            Console.WriteLine(message);
            // Exit code 2 marks bad arguments, set apart from 1 for a failed step.
            return 2;
        }
    }
}
