/*
 * Drives each part's on-chip debug commands through a link session and checks their answers
 * against what the link holds. Every test opens a session with Link.Session and the OCD client.
 * The parts then split into those that run each command over the link and those listed in
 * NoOcdParts or NoClockToolParts, which must answer by themselves. AssertOwnAnswers is the shared
 * check for that second group. Each test ends by expecting no unread byte, so any status byte a
 * command leaves must be read before the job returns.
 */
using System;
using System.Linq;
using AT89Devices;
using IxbeTo;
using Xunit;

namespace Tests
{
    /// <summary>J7, J8 and J9: execution control, target registers and memory, and link queries.</summary>
    public class DebugTests
    {
        // The parts without on-chip debug: they keep their own answers for its members.
        static readonly string[] NoOcdParts = { "AT89S51", "AT89S52", "AT89LP51", "AT89LP52", "AT89LP2052", "AT89LP4052" };
        // The parts that answer the clock tools themselves, without the link.
        static readonly string[] NoClockToolParts = { "AT89S51", "AT89S52", "AT89LP2052", "AT89LP4052" };

        /// <summary>
        /// A result counts as a default when it is null, false, a boxed int 0, or a byte of 0 or
        /// 0xCC; any other type, such as a non-null byte array or a uint 0, fails the check.
        /// </summary>
        static bool IsDefault(object result) =>
            result == null || result is false || result is 0 || result is (byte)0 || result is (byte)204 || result is (byte)0xCC;

        /// <summary>
        /// The params array is built before this runs, so every listed command has already been
        /// called; the check then covers all their answers and requires that none of them left
        /// bytes waiting in the port's receive buffer.
        /// </summary>
        static void AssertOwnAnswers(PortTalk port, params object[] results)
        {
            foreach (object result in results)
                Assert.True(IsDefault(result), "answer " + result);
            Assert.Equal(0u, port.GetBytesInBuffer());
        }

        /// <summary>
        /// For every part, a fresh session reports the target halted and ResumeExecution makes it
        /// running; on parts with on-chip debug the break, step and reset commands then move it
        /// between the two states.
        /// </summary>
        [Theory]
        [MemberData(nameof(Parts.All), MemberType = typeof(Parts))]
        public void ExecutionIsControlled(string name)
        {
            Link.Session(name, AT89LPLinkOpcodes.CLIENT_OCD, (part, port) =>
            {
                var ocd = (IOCDAT89LP)part;
                const byte running = AT89LPBreakPointSources.TARGET_IN_EXECUTION_MODE;
                const byte halted = AT89LPBreakPointSources.RESET_OR_FORCE_BREAK;
                Assert.Equal(halted, ocd.TestBreak());
                Assert.True(ocd.ResumeExecution());
                Assert.Equal(running, ocd.TestBreak());
                // Parts without on-chip debug return defaults for the break, step and breakpoint
                // commands and leave the link alone, so the target stays in the running state left
                // by ResumeExecution.
                if (Array.IndexOf(NoOcdParts, name) >= 0)
                {
                    AssertOwnAnswers(port, ocd.ForceBreak(), ocd.ResumeAndExecuteSingleStep(), ocd.ResumeAndRunBySteps(),
                        ocd.WriteLinkBreakPoint(1, 0x1234), ocd.ClearAllLinkBreakPoints());
                    Assert.Equal(running, ocd.TestBreak());
                    return;
                }
                // ForceBreak answers with the break source it reads back, here the same halted
                // value that TestBreak gives.
                Assert.Equal(halted, ocd.ForceBreak());
                Assert.Equal(halted, ocd.TestBreak());
                // Running by steps leaves the target running, while a single step ends halted
                // again.
                Assert.True(ocd.ResumeAndRunBySteps());
                Assert.Equal(running, ocd.TestBreak());
                Assert.True(ocd.ResumeAndExecuteSingleStep());
                Assert.Equal(halted, ocd.TestBreak());
                // ResetTargetAndResume leaves one status byte waiting; it is counted and read
                // here, which matters because the test ends by asserting an empty buffer.
                Assert.True(ocd.ResetTargetAndResume());
                Assert.Equal(1, ocd._WaitOnByteInBuffer());
                Assert.Equal(1, ocd._GetBytesInBuffer());
                Assert.Equal(0x00, ocd._GetStatusByteInBuffer());
                Assert.Equal(running, ocd.TestBreak());
                Assert.True(ocd.TestOn());

                // Breakpoints show in the link's firmware status (bit 5).
                Assert.True(ocd.WriteLinkBreakPoint(1, 0x1234));
                Assert.Equal(0x20, ocd.ReadFirmwareStatus() & 0x20);
                Assert.True(ocd.ClearAllLinkBreakPoints());
                Assert.Equal(0, ocd.ReadFirmwareStatus() & 0x20);
                Assert.Equal(0, ocd._GetBytesInBuffer());
            });
        }

        /// <summary>
        /// Checks register, internal RAM, SFR, XRAM and code access on parts with on-chip debug,
        /// and checks that the other parts answer every such command by themselves.
        /// </summary>
        [Theory]
        [MemberData(nameof(Parts.All), MemberType = typeof(Parts))]
        public void TargetRegistersAndMemoryAreReadAndWritten(string name)
        {
            Link.Session(name, AT89LPLinkOpcodes.CLIENT_OCD, (part, port) =>
            {
                var ocd = (IOCDAT89LP)part;
                var common = (ILPCommon)part;
                if (Array.IndexOf(NoOcdParts, name) >= 0)
                {
                    AssertOwnAnswers(port, ocd.WrR0(1), ocd.RdR0(), ocd.WriteRamLocation(1, 1), ocd.ReadRamLocation(1), ocd.RdACC(),
                        ocd.WriteSFRLocation(0xE0, 1), ocd.ReadSFRLocation(0xE0), ocd.AndSFRLocation(0xE0, 1), ocd.OrSFRLocation(0xE0, 1),
                        ocd.WriteXRamLocation(1), ocd.ReadXRamLocation(), ocd.WriteCodeFdataLocation(1), ocd.ReadCodeLocation(0),
                        ocd.WriteSFRMapTable(), ocd.SFRBurstRead(1), ocd.ClearSFRMapTable(), ocd.RAMBurstRead(0, 1));
                    return;
                }
                Assert.True(ocd.WriteSFRLocation(0xD0, 0x08));        // PSW: register bank 1, R0 at RAM 0x08
                // With bank 1 selected, R0 is RAM 0x08, so the value written through WrR0 must
                // read back both as R0 and as RAM 0x08.
                Assert.True(ocd.WrR0(0x5A));
                Assert.Equal(0x5A, ocd.RdR0());
                Assert.Equal(0x5A, ocd.ReadRamLocation(0x08));
                Assert.True(ocd.WriteRamLocation(0x30, 0x77));
                Assert.Equal(0x77, ocd.ReadRamLocation(0x30));
                Assert.True(ocd.WriteSFRLocation(0xE0, 0x3C));
                Assert.Equal(0x3C, ocd.RdACC());
                // The accumulator goes from 0x3C AND 0x0F = 0x0C to 0x0C OR 0x40 = 0x4C, which
                // ReadSFRLocation(0xE0) must return.
                Assert.True(ocd.AndSFRLocation(0xE0, 0x0F));
                Assert.True(ocd.OrSFRLocation(0xE0, 0x40));
                Assert.Equal(0x4C, ocd.ReadSFRLocation(0xE0));

                // XRAM and code are reached at the target's DPTR; AT89LP213, 214 and 216 have no XRAM.
                Assert.True(ocd.WriteSFRLocation(0x83, 0x01));
                // DPH (0x83) = 0x01 and DPL (0x82) = 0x20 put DPTR at 0x0120 for the XRAM and code
                // accesses that follow.
                Assert.True(ocd.WriteSFRLocation(0x82, 0x20));
                // On the three parts without XRAM the write is refused and the read gives 0.
                bool xram = Array.IndexOf(new[] { "AT89LP213", "AT89LP214", "AT89LP216" }, name) < 0;
                Assert.Equal(xram, ocd.WriteXRamLocation(0x99));
                Assert.Equal(xram ? 0x99 : 0, ocd.ReadXRamLocation());
                Assert.True(ocd.WriteCodeFdataLocation(0x42));
                Assert.Equal(0x42, ocd.ReadCodeLocation(0));

                Assert.True(ocd.WriteRamLocation(0x31, 0x78));
                Assert.Equal(new byte[] { 0x77, 0x78 }, ocd.RAMBurstRead(0x30, 2));

                // The SFR burst read answers one byte for each SFR of the map table.
                byte[] map = common.GetSFRMap();
                Assert.True(ocd.WriteSFRMapTable());
                // Each map byte covers eight SFRs from 0x80 up, one bit each: ACC at 0xE0 is byte
                // (0xE0 - 0x80) / 8 = 12, bit 0xE0 % 8 = 0. The SFRs the test wrote expect those
                // values, every other mapped SFR expects 0, and all come in ascending address
                // order.
                var expected = Enumerable.Range(0x80, 128).Where(sfr => (map[(sfr - 0x80) / 8] >> (sfr % 8) & 1) == 1)
                    .Select(sfr => (byte)(sfr == 0xE0 ? 0x4C : sfr == 0xD0 ? 0x08 : sfr == 0x83 ? 0x01 : sfr == 0x82 ? 0x20 : 0));
                // The count passed is the number of mapped SFRs, so the answer must hold exactly
                // one byte per set map bit.
                Assert.Equal(expected.ToArray(), ocd.SFRBurstRead(common.GetNumberOfSFRRegisters()));
                Assert.True(ocd.ClearSFRMapTable());
                Assert.Equal(0, ocd._GetBytesInBuffer());
            });
        }

        /// <summary>
        /// Reads the link's firmware version and status, then runs the target oscillator tools;
        /// parts in NoClockToolParts answer 0 for both tools.
        /// </summary>
        [Theory]
        [MemberData(nameof(Parts.All), MemberType = typeof(Parts))]
        public void LinkIsQueriedAndClockToolsRun(string name)
        {
            Link.Session(name, AT89LPLinkOpcodes.CLIENT_OCD, (part, port) =>
            {
                var ocd = (IOCDAT89LP)part;
                byte baud = ((ILPCommon)part).GetBaud();
                Assert.Equal(2, ocd.ReadFirmwareVersion());
                Assert.Equal(0x02 | 0x04, ocd.ReadFirmwareStatus());  // a session, the OCD client, the target held
                bool tools = Array.IndexOf(NoClockToolParts, name) < 0;
                // The expected count depends on the part's baud reload byte: with a baud of 253,
                // 44236.0 / 3 = 14745.33, which truncates to 14745.
                int count = (int)(44236.0 / (256 - baud));
                Assert.Equal(tools ? count : 0, ocd.ExecuteTargetOscCounterApp());
                // The calibration tool answers the counter value plus its argument, so in the
                // example above it gives 14745 + 0x0123 (291) = 15036.
                Assert.Equal(tools ? count + 0x0123 : 0, ocd.ExecuteTargetOscCalibrationApp(0x0123));
                Assert.Equal(0, ocd._GetBytesInBuffer());
            });
        }

        /// <summary>
        /// Uses Link.Part without ResetLink, so no session exists; every command, including the
        /// programming and memory ones, must return a default and leave the receive buffer empty.
        /// </summary>
        [Theory]
        [MemberData(nameof(Parts.All), MemberType = typeof(Parts))]
        public void CommandsGiveTheirDefaultsBeforeASession(string name)
        {
            Link.Part(name, (part, port) =>
            {
                var ocd = (IOCDAT89LP)part;
                AssertOwnAnswers(port,
                    ocd.TestBreak(), ocd.ForceBreak(), ocd.RdR0(), ocd.RdACC(), ocd.ReadFirmwareVersion(), ocd.ReadFirmwareStatus(),
                    ocd.ReadRamLocation(1), ocd.ReadSFRLocation(0x80), ocd.ReadXRamLocation(), ocd.ReadCodeLocation(0),
                    ocd.ResetTargetAndResume(), ocd.ResumeExecution(), ocd.ResumeAndExecuteSingleStep(), ocd.ResumeAndRunBySteps(),
                    ocd.WrR0(1), ocd.WriteRamLocation(1, 1), ocd.WriteSFRLocation(0x80, 1), ocd.WriteXRamLocation(1),
                    ocd.AndSFRLocation(0x80, 1), ocd.OrSFRLocation(0x80, 1), ocd.WriteCodeFdataLocation(1),
                    ocd.EnterProgramming(), ocd.ExitProgrammingAndResume(), ocd.ProgrammingEnable(), ocd.ChipErase(),
                    ocd.WriteSFRMapTable(), ocd.ClearSFRMapTable(), ocd.WriteLinkBreakPoint(0, 0), ocd.ClearAllLinkBreakPoints(),
                    ocd.SFRBurstRead(1), ocd.RAMBurstRead(0, 1), ocd.ExecuteTargetOscCounterApp(), ocd.ExecuteTargetOscCalibrationApp(1),
                    ocd.WriteUserFuses(0, 8, new byte[8]), ocd.ReadUserFuses(0, 8), ocd.WriteLockBits(0, 8, new byte[8]), ocd.ReadLockBits(0, 8),
                    ocd.WriteLockBitsByte(1), ocd.WriteCodeByte(0, 1, new byte[1]), ocd.ReadCodeByte(0, 1),
                    ocd.WriteUserSignature(0, 0, 1, new byte[1]), ocd.ReadUserSignature(0, 0, 1), ocd.ReadAtmelSignature(0, 0, 1),
                    ocd.ReadAtmelSignatureByte(0, 1), ocd.WriteMonitorRow(0, 1, new byte[1]), ocd.ReadMonitorRow(0, 1),
                    ocd.WriteDataPage(0, 0, 1, new byte[1]), ocd.ReadDataPage(0, 0, 1));
            });
        }
    }
}
