/*
 * Checks how a debug link session starts on the AT89LP parts. The tests reset the link for each
 * client type and link version, refuse an unknown client, refuse a command once the port takes no
 * writes, and enable target OCD with each clock source. Each test runs inside Link.Part or
 * Link.Session, which hands it a part and its port. The link calls are reached by casting the part
 * to IOCDAT89LP.
 */
using AT89Devices;
using Xunit;

namespace Tests
{
    /// <summary>J2: the session start through PortTalk's USB port and the link stand-in.</summary>
    public class SessionStartTests
    {
        [Theory]
        [MemberData(nameof(Parts.All), MemberType = typeof(Parts))]
        public void LinkIsResetForEachClientAndLinkVersion(string name)
        {
            Link.Part(name, (part, port) =>
            {
                var ocd = (IOCDAT89LP)part;
                Assert.False(ocd.IsLinkReset());
                // Both link versions must give the same results; the second pass starts from a
                // link the OCD client already reset.
                foreach (int version in new[] { 1, 2 })
                {
                    // The ISP client leaves the target running; the OCD client holds it at reset.
                    Assert.Equal(0, ocd.ResetLink(AT89LPLinkOpcodes.CLIENT_ISP, version));
                    Assert.True(ocd.IsLinkReset());
                    Assert.Equal(AT89LPBreakPointSources.TARGET_IN_EXECUTION_MODE, ocd.TestBreak());
                    Assert.Equal(0, ocd.ResetLink(AT89LPLinkOpcodes.CLIENT_OCD, version));
                    Assert.Equal(AT89LPBreakPointSources.RESET_OR_FORCE_BREAK, ocd.TestBreak());
                    // No reply bytes may be left waiting after the two resets.
                    Assert.Equal(0, ocd._GetBytesInBuffer());
                }
                // TestBreak is read again after clearing, since clearing the reset changes what it
                // reports.
                ocd.ClearLinkReset();
                Assert.False(ocd.IsLinkReset());
                Assert.Equal(204, ocd.TestBreak());
            });
        }

        [Fact]
        public void AnUnknownClientTypeIsRefused()
        {
            Link.Part("AT89LP428", (part, port) =>
            {
                // Client value 2 is passed raw as an unknown client; the refusal must also leave
                // the link not reset.
                Assert.Equal(9, part.ResetLinkCore(2, 2, 0));
                Assert.False(part.IsLinkReset());
            });
        }

        [Fact]
        public void ACommandWhosePortWriteFailsIsRefused()
        {
            Link.Session("AT89LP428", AT89LPLinkOpcodes.CLIENT_ISP, (part, port) =>
            {
                // After closing, selecting port 1 leaves a port that takes no writes, so the next
                // command's write fails.
                Assert.True(port.ClosePort());
                Assert.False(port.SelectPort(1, 0));                // the parallel port takes no writes
                Assert.False(((IOCDAT89LP)part).ResumeExecution());
            });
        }

        [Theory]
        [InlineData("AT89LP213", 1)]
        [InlineData("AT89LP428", -1)]
        [InlineData("AT89LP828", -1)]
        [InlineData("AT89LP6440", -1)]
        [InlineData("AT89LP51ED2", -1)]
        [InlineData("AT89LP51RD2", -1)]
        [InlineData("AT89LP214", 1)]
        [InlineData("AT89LP216", 1)]
        [InlineData("AT89LP3240", -1)]
        [InlineData("AT89LP51CC01", -1)]
        [InlineData("AT89LP51CC03", -1)]
        [InlineData("AT89LP51IC2", -1)]
        [InlineData("AT89LP51ID2", -1)]
        [InlineData("AT89LP51RB2", -1)]
        [InlineData("AT89LP51RC2", -1)]
        public void TargetOcdIsEnabledWithEachClockSourceThePartTakes(string name, int refused)
        {
            // refused names the clock source the part rejects; with -1 no source from 0 to 3
            // matches, so all four must succeed.
            Link.Part(name, (part, port) =>
            {
                var ocd = (IOCDAT89LP)part;
                // Each clock source's fuse bytes are written and both read back as written.
                for (int source = 0; source < 4; source++)
                    Assert.Equal(source != refused, ocd.EnableTargetOCD(source, 2));
                // Enabling OCD leaves the link reset with nothing waiting, whichever source was
                // refused.
                Assert.True(ocd.IsLinkReset());
                Assert.Equal(0, ocd._GetBytesInBuffer());
            });
        }
    }
}
