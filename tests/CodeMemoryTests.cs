/*
 * Runs the code-memory checks once for each part name in Parts.All, inside Link.Part, which hands
 * over the part object and its port. Calls made before ResetLink must fail without sending
 * anything. After a session starts and the chip is erased, byte-programmed parts take only byte
 * writes, and page-programmed parts take only page writes, within their geometry. Every part must
 * then leave programming with one status byte waiting.
 */
using System;
using AT89Devices;
using Xunit;

namespace Tests
{
    /// <summary>J3: code memory through PortTalk's USB port and the link stand-in.</summary>
    public class CodeMemoryTests
    {
        // The parts that program code by bytes and have no code pages.
        static readonly string[] CodeByParts = { "AT89S51", "AT89S52" };
        // The parts whose code pages have no erase-and-write of their own.
        static readonly string[] NoEraseAndWriteParts = { "AT89LP2052", "AT89LP4052" };

        [Theory]
        [MemberData(nameof(Parts.All), MemberType = typeof(Parts))]
        public void CodeIsWrittenAndReadBack(string name)
        {
            Link.Part(name, (part, port) =>
            {
                var ocd = (IOCDAT89LP)part;
                var common = (ILPCommon)part;
                int size = common.GetPageSizeCode();
                int pages = common.GetNumberOfCodePages();
                // The two patterns must differ so that a read-back shows which one a page holds.
                byte[] first = Link.Pattern(size, 1), second = Link.Pattern(size, 2);

                // Nothing is sent before a session starts.
                Assert.False(ocd.EnterProgramming());
                Assert.Null(ocd.ReadCodePage(0, 0, size));
                Assert.Null(ocd.ReadCodeByte(0, 1));
                Assert.Equal(Array.IndexOf(CodeByParts, name) >= 0 ? 0x01 : 204, ocd.ReadStatus());
                // A count of zero proves that none of the refused calls above put anything on the
                // port.
                Assert.Equal(0u, port.GetBytesInBuffer());

                Assert.Equal(0, ocd.ResetLink(AT89LPLinkOpcodes.CLIENT_ISP, 2));
                Assert.True(ocd.EnterProgramming());
                Assert.True(ocd.ProgrammingEnable());
                Assert.True(ocd.ChipErase());
                Assert.Equal(0x01, ocd.ReadStatus());

                // Byte-programmed parts refuse page calls: here three bytes are written at 0x1234
                // and read back.
                if (Array.IndexOf(CodeByParts, name) >= 0)
                {
                    Assert.False(ocd.WriteCodePage(1, 0, size, first));
                    Assert.Null(ocd.ReadCodePage(1, 0, size));
                    Assert.True(ocd.WriteCodeByte(0x1234, 3, new byte[] { 0x12, 0x34, 0x56 }));
                    Assert.Equal(new byte[] { 0x12, 0x34, 0x56 }, ocd.ReadCodeByte(0x1234, 3));
                }
                else
                {
                    Assert.False(ocd.WriteCodeByte(0, 1, new byte[1]));
                    Assert.Null(ocd.ReadCodeByte(0, 1));
                    Assert.True(ocd.WriteCodePage(1, 0, size, first));
                    Assert.Equal(first, ocd.ReadCodePage(1, 0, size));
                    Assert.True(ocd.WriteCodePage(pages - 1, 0, size, second));
                    Assert.Equal(second, ocd.ReadCodePage(pages - 1, 0, size));
                    // Parts with their own erase-and-write replace first with second on page 1;
                    // the others refuse, and first stays.
                    Assert.Equal(Array.IndexOf(NoEraseAndWriteParts, name) < 0, ocd.EraseAndWriteCodePage(1, 0, size, second));
                    Assert.Equal(Array.IndexOf(NoEraseAndWriteParts, name) < 0 ? second : first, ocd.ReadCodePage(1, 0, size));

                    // A buffer longer than the count sends only the count's bytes.
                    Assert.True(ocd.WriteCodePage(3, 0, 4, second));
                    Assert.Equal(second[..4], ocd.ReadCodePage(3, 0, 4));

                    // A page or an index past the part's geometry is refused, and nothing is sent.
                    Assert.False(ocd.WriteCodePage(pages, 0, size, first));
                    Assert.Null(ocd.ReadCodePage(pages, 0, size));
                    Assert.False(ocd.WriteCodePage(0, size, 1, new byte[1]));
                    Assert.Null(ocd.ReadCodePage(0, size, 1));
                    Assert.Equal(0u, port.GetBytesInBuffer());

                    // A page buffer loaded first is written with the page.
                    var load = part.GetType().GetMethod("LoadPageBuffer");
                    if (load != null)
                    {
                        Assert.True((bool)load.Invoke(part, new object[] { 0, 4, new byte[] { 1, 2, 3, 4 } }));
                        Assert.True(ocd.WriteCodePage(2, 4, 4, new byte[] { 5, 6, 7, 8 }));
                        // Bytes 1 to 4 were loaded into the buffer at index 0, and bytes 5 to 8
                        // were written at index 4, so reading eight bytes from page 2 shows both
                        // halves together.
                        Assert.Equal(new byte[] { 1, 2, 3, 4, 5, 6, 7, 8 }, ocd.ReadCodePage(2, 0, 8));
                    }
                }

                Assert.True(ocd.ExitProgrammingAndResume());
                // Exactly one byte waits after the exit. It is 0x00, and once it is taken none
                // remain.
                Assert.Equal(1, ocd._WaitOnByteInBuffer());
                Assert.Equal(0x00, ocd._GetStatusByteInBuffer());
                Assert.Equal(0, ocd._GetBytesInBuffer());
            });
        }
    }
}
