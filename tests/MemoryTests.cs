/*
 * Checks each part's paged memories in an ISP session: data pages, user fuses, lock bits, user and
 * ReadAtmelSignature pages, and the monitor row. Programming wraps every job. Before the job it
 * opens the session with the ISP client, enters programming, enables it and erases the chip.
 * Afterwards it requires an empty receive buffer, leaves programming and reads the status byte the
 * exit leaves. Each test works out from name lists which parts accept each command, and expects
 * refused writes to return false and refused reads to return null.
 */
using System;
using AT89Devices;
using Xunit;

namespace Tests
{
    /// <summary>J4, J5 and J6: data memory, fuses and lock bits, signatures and the monitor row.</summary>
    public class MemoryTests
    {
        /// <summary>
        /// True when the name is one of the listed parts; the match is an exact string comparison.
        /// </summary>
        static bool In(string name, params string[] parts) => Array.IndexOf(parts, name) >= 0;

        static void Programming(string name, Action<IOCDAT89LP, ILPCommon> job)
        {
            Link.Session(name, AT89LPLinkOpcodes.CLIENT_ISP, (part, port) =>
            {
                var ocd = (IOCDAT89LP)part;
                Assert.True(ocd.EnterProgramming());
                Assert.True(ocd.ProgrammingEnable());
                Assert.True(ocd.ChipErase());
                job(ocd, (ILPCommon)part);
                Assert.Equal(0u, port.GetBytesInBuffer());
                Assert.True(ocd.ExitProgrammingAndResume());
                // The exit leaves one status byte, which must read 0x00.
                Assert.Equal(0x00, ocd._GetStatusByteInBuffer());
            });
        }

        [Theory]
        [MemberData(nameof(Parts.All), MemberType = typeof(Parts))]
        public void DataMemoryIsWrittenAndReadBack(string name)
        {
            Programming(name, (ocd, common) =>
            {
                // The page size is raised to at least 1, so a part with no data pages still gets a
                // one-byte buffer; pages is the page count, one past the last valid page index.
                int size = Math.Max(common.GetPageSizeData(), 1), pages = common.GetNumberOfDataPages();
                byte[] first = Link.Pattern(size, 3), second = Link.Pattern(size, 4);
                bool paged = In(name, "AT89LP51", "AT89LP52", "AT89LP428", "AT89LP828", "AT89LP6440", "AT89LP51ED2", "AT89LP3240",
                    "AT89LP51CC01", "AT89LP51CC03", "AT89LP51ID2");
                Assert.Equal(paged, ocd.WriteDataPage(1, 0, size, first));
                Assert.Equal(paged ? first : null, ocd.ReadDataPage(1, 0, size));
                Assert.Equal(paged, ocd.EraseAndWriteDataPage(1, 0, size, second));
                Assert.Equal(paged ? second : null, ocd.ReadDataPage(1, 0, size));
                if (paged)
                {
                    Assert.True(common.GetHasDataMemory());
                    // Page index pages is one past the last page, so it is refused for both
                    // writing and reading.
                    Assert.False(ocd.WriteDataPage(pages, 0, size, first));
                    Assert.Null(ocd.ReadDataPage(pages, 0, size));
                }
                // No part in the build writes or reads data by bytes.
                Assert.False(ocd.WriteDataByte(1, 1, new byte[1]));
                Assert.Null(ocd.ReadDataByte(1, 1));
            });
        }

        [Theory]
        [MemberData(nameof(Parts.All), MemberType = typeof(Parts))]
        public void FusesAndLockBitsAreWrittenAndReadBack(string name)
        {
            Programming(name, (ocd, common) =>
            {
                // AT89LP2052 and AT89LP4052 pack eight fuses of 0x00 or 0xFF into one byte.
                byte[] fuses = { 0x00, 0xFF, 0xFF, 0x00, 0xFF, 0x00, 0x00, 0xFF };
                byte[] other = { 0xFF, 0x00, 0x00, 0x00, 0xFF, 0xFF, 0x00, 0xFF };
                bool lp = !In(name, "AT89S51", "AT89S52");
                // AT89LP2052 and AT89LP4052 write fuses but refuse the erase-and-write form, so on
                // them the read afterwards still returns the first fuses.
                bool erases = lp && !In(name, "AT89LP2052", "AT89LP4052");
                Assert.Equal(lp, ocd.WriteUserFuses(0, 8, fuses));
                Assert.Equal(lp ? fuses : null, ocd.ReadUserFuses(0, 8));
                Assert.Equal(erases, ocd.EraseAndWriteUserFuses(0, 8, other));
                Assert.Equal(erases ? other : lp ? fuses : null, ocd.ReadUserFuses(0, 8));

                // No part in the build has hidden fuses.
                Assert.False(ocd.WriteHiddenFuses(0, 8, fuses));
                Assert.False(ocd.EraseAndWriteHiddenFuses(0, 8, fuses));
                Assert.Null(ocd.ReadHiddenFuses(0, 8));

                Assert.Equal(lp, ocd.WriteLockBits(0, 8, fuses));
                Assert.Equal(lp ? fuses : null, ocd.ReadLockBits(0, 8));
                // Lock bits go by pages on the LP parts and by a single byte on the S parts, so
                // each form is accepted by one group only.
                Assert.Equal(!lp, ocd.WriteLockBitsByte(0x3C));
                // ReadLockBitsByte returns 0x3C on the S parts, 0x00 on AT89LP51 and AT89LP52, and
                // 0xCC on the other LP parts.
                Assert.Equal(!lp ? 0x3C : In(name, "AT89LP51", "AT89LP52") ? 0x00 : 0xCC, ocd.ReadLockBitsByte());
            });
        }

        [Theory]
        [MemberData(nameof(Parts.All), MemberType = typeof(Parts))]
        public void SignaturesAndMonitorRowAreWrittenAndReadBack(string name)
        {
            Programming(name, (ocd, common) =>
            {
                byte[] row = Link.Pattern(8, 5), other = Link.Pattern(8, 6), blank = { 0xFF, 0xFF, 0xFF, 0xFF, 0xFF, 0xFF, 0xFF, 0xFF };
                bool lp = !In(name, "AT89S51", "AT89S52");
                bool erases = lp && !In(name, "AT89LP2052", "AT89LP4052");
                // The last user signature page is the one written; last + 1 is past the end and is
                // refused.
                int last = common.GetNumberOfUserSignaturePages() - 1;
                Assert.Equal(lp, ocd.WriteUserSignature(last, 0, 8, row));
                Assert.Equal(lp ? row : null, ocd.ReadUserSignature(last, 0, 8));
                Assert.Equal(erases, ocd.EraseAndWriteUserSignature(last, 0, 8, other));
                Assert.Equal(erases ? other : lp ? row : null, ocd.ReadUserSignature(last, 0, 8));
                Assert.False(ocd.WriteUserSignature(last + 1, 0, 8, row));
                Assert.False(ocd.WriteUserSignatureByte(0, 1, row));
                Assert.Null(ocd.ReadUserSignatureByte(0, 1));

                // The Atmel signature is read only: by pages on the LP parts, by bytes on the S parts.
                Assert.False(ocd.WriteAtmelSignature(0, 0, 8, row));
                Assert.False(ocd.EraseAndWriteAtmelSignature(0, 0, 8, row));
                // The LP parts read the ReadAtmelSignature page as eight 0xFF bytes, while the S
                // parts return null here and give two 0xFF bytes through the byte form.
                Assert.Equal(lp ? blank : null, ocd.ReadAtmelSignature(0, 0, 8));
                Assert.Equal(lp ? null : new byte[] { 0xFF, 0xFF }, ocd.ReadAtmelSignatureByte(0, 2));

                // Every part except the six listed has a monitor row; those six refuse both write
                // forms and read null.
                bool monitor = !In(name, "AT89S51", "AT89S52", "AT89LP51", "AT89LP52", "AT89LP2052", "AT89LP4052");
                Assert.Equal(monitor, ocd.WriteMonitorRow(0, 8, row));
                Assert.Equal(monitor ? row : null, ocd.ReadMonitorRow(0, 8));
                Assert.Equal(monitor, ocd.EraseAndWriteMonitorRow(0, 8, other));
                Assert.Equal(monitor ? other : null, ocd.ReadMonitorRow(0, 8));
            });
        }
    }
}
