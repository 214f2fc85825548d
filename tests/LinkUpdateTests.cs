/*
 * Runs the link's firmware update flow through LinkUpd, first with no port and then over the USB
 * port opened by Link.OpenUsb. The second test walks one session in order. It switches into update
 * mode and writes and reads back the boot flag, the version, the firmware pages and the date. It
 * then leaves update mode and checks both a boot flag that blocks version writes and a port that
 * no longer takes writes.
 */
using System;
using IxbeTo;
using PeltaTix;
using Xunit;

namespace Tests
{
    /// <summary>J11: the link's firmware update through PortTalk's USB port and LinkUpd.</summary>
    public class LinkUpdateTests
    {
        [Fact]
        public void WithoutAPortEveryFlowIsRefused()
        {
            // Without initialize no port is set, so the version query answers 32 and both flow
            // steps report the port error.
            var update = new LinkUpd();
            Assert.Equal("Signature: LinkUpd", update.getDriverSignature());
            Assert.Equal(32, update.getLinkVersion());
            Assert.Equal((int)FlowInitializeErrors.FLOW_INIT_ERROR_PORT_PTR, update.updFlowInitialize());
            Assert.Equal((int)FlowExitErrors.FLOW_EXIT_ERROR_PORT_PTR, update.updFlowExit());
        }

        [Fact]
        public void FirmwareIsUpdatedAndTheLinkReturnsToNormalMode()
        {
            PortTalk port = Link.OpenUsb();
            try
            {
                var update = new LinkUpd();
                Assert.True(update.initialize(port));
                Assert.Equal(2, update.getLinkVersion());
                // After initialize the link reports version 2; a successful flow start switches it
                // to update mode, where it reports 18.
                Assert.Equal((int)FlowInitializeErrors.FLOW_INIT_OK, update.updFlowInitialize());
                Assert.Equal(18, update.getLinkVersion());
                // From update mode the flow starts again without a second switch.
                Assert.Equal((int)FlowInitializeErrors.FLOW_INIT_OK, update.updFlowInitialize());

                Assert.True(update.writeFirmwareBootStatusFlag(0x5A));
                Assert.True(update.readFirmwareBootStatusFlag(out byte flag));
                Assert.Equal(0x5A, flag);
                Assert.True(update.writeFirmwareVersionAndRevision(3, 1));
                Assert.True(update.readLinkFirmwareVersion(out byte version));
                Assert.Equal(3, version);
                Assert.True(update.readLinkFirmwareStatus(out byte status));
                Assert.Equal(0x01, status & 0x01);                  // update mode

                // Pages below 0x0800 belong to the boot section and are not sent.
                byte[] image = Link.Pattern(0x0880, 7);
                // Of the 0x0880-byte image, only the 0x80 bytes from 0x0800 on are written; the
                // read-back below compares exactly that range.
                Assert.True(update.writeLinkFirmware(ref image));
                Assert.True(update.readLinkFirmwareDate(out byte[] date));
                // The date is expected as day, month, then the year split into Year / 100 and Year
                // % 100, all taken from the test machine's clock.
                Assert.Equal(new byte[] { (byte)DateTime.Now.Day, (byte)DateTime.Now.Month, (byte)(DateTime.Now.Year / 100), (byte)(DateTime.Now.Year % 100) }, date);
                Assert.True(update.readLinkFirmware(out byte[] read));
                // The whole firmware area comes back as 8192 bytes, and the boot pages that were
                // not sent read as 0xFF.
                Assert.Equal(8192, read.Length);
                Assert.All(read[..0x0800], b => Assert.Equal(0xFF, b));
                Assert.Equal(image[0x0800..], read[0x0800..0x0880]);

                // Version 2 is written back before leaving update mode, and after the exit the
                // link reports 2 again.
                Assert.True(update.writeFirmwareVersionAndRevision(2, 0));
                Assert.Equal((int)FlowExitErrors.FLOW_EXIT_OK, update.updFlowExit());
                Assert.Equal(2, update.getLinkVersion());

                // Once the boot flag marks the firmware as started (0xFF), the link refuses a
                // version (80).
                Assert.Equal((int)FlowInitializeErrors.FLOW_INIT_OK, update.updFlowInitialize());
                Assert.True(update.writeFirmwareBootStatusFlag(0xFF));
                Assert.False(update.writeFirmwareVersionAndRevision(4, 0));
                Assert.Equal((int)FlowExitErrors.FLOW_EXIT_OK, update.updFlowExit());
                Assert.Equal(2, update.getLinkVersion());

                // Outside update mode no page is answered; a port that takes no writes stops the flow.
                Assert.False(update.readLinkFirmware(out _));
                // With the port closed and the parallel type selected, which has no ports, the
                // exit cannot write to the link and reports the boot-write error.
                Assert.True(port.ClosePort());
                Assert.False(port.SelectPort(1, 0));
                Assert.Equal((int)FlowExitErrors.FLOW_EXIT_ERROR_LINK_WR_BOOT_WR, update.updFlowExit());
            }
            finally
            {
                // ClosePort here may find the port already closed; its result is ignored.
                port.FlushPortReceive();
                port.ClosePort();
            }
        }
    }
}
