/*
 * Checks each part's description getters against the constants its class declares, without opening
 * a link. For every entry of Description, it finds the first literal static field among the
 * candidate names and compares it with the getter's result. If a part has none of the names, that
 * member is skipped. It also checks the build strings, the flash length against the code pages,
 * the SFR map against its register count, and baud creation with its reset.
 */
using System;
using System.Linq;
using System.Reflection;
using AT89Devices;
using Xunit;

namespace Tests
{
    /// <summary>J1: the part description members, with no link.</summary>
    public class PartDescriptionTests
    {
        // Each description member and the names its constant has in the parts' files.
        static readonly (string Member, string[] Constants)[] Description =
        {
            ("GetDeviceVendor", new[] { "Vendor" }),
            ("GetDeviceType", new[] { "DeviceType" }),
            ("GetDeviceName", new[] { "DeviceName" }),
            ("GetDeviceDescription", new[] { "DeviceDescription" }),
            ("GetDeviceFlashLabel", new[] { "FlashLabel", "FlashCODELabel", "CodeLabel_Flash" }),
            ("GetDeviceEERomLabel", new[] { "EERomLabel", "FlashDATALabel", "DataLabel_Flash" }),
            ("GetFlashBase", new[] { "FLASHBASE", "CODE_FLASHBASE", "CODEBASE_FLASH" }),
            ("GetFlashLength", new[] { "FLASHLEN", "CODE_FLASHLEN", "CODELEN_FLASH" }),
            ("GetEERomhBase", new[] { "EEROMBASE", "DATA_FLASHBASE", "DATABASE_FLASH" }),
            ("GetEERomLength", new[] { "EEROMLEN", "DATA_FLASHLEN", "DATALEN_FLASH" }),
            ("GetEDataBase", new[] { "EDATABASE" }),
            ("GetEDataLength", new[] { "EDATALEN" }),
            ("GetXDataBase", new[] { "XDATABASE" }),
            ("GetXDataLength", new[] { "XDATALEN" }),
            ("GetPageSizeCode", new[] { "PAGE_SIZE_CODE" }),
            ("GetPageSizeData", new[] { "PAGE_SIZE_DATA" }),
            ("GetNumberOfCodePages", new[] { "NUMBER_OF_CODE_PAGES" }),
            ("GetNumberOfDataPages", new[] { "NUMBER_OF_DATA_PAGES" }),
            ("GetNumberOfAtmelSignaturePages", new[] { "NUMBER_OF_ATMEL_SIGNATURE_PAGES", "NUMBER_OF_TELTAREX_SIGNATURE_PAGES" }),
            ("GetNumberOfUserSignaturePages", new[] { "NUMBER_OF_USER_SIGNATURE_PAGES" }),
            ("GetAtmelSignatureBase", new[] { "ATMEL_SIGNATURE_BASE", "TELTAREX_SIGNATURE_BASE" }),
            ("GetUserSignatureBase", new[] { "USER_SIGNATURE_BASE" }),
            ("GetBlankValue", new[] { "BLANKVAL" }),
            ("GetHasCodeMemory", new[] { "CODE" }),
            ("GetHasDataMemory", new[] { "DATA" }),
            ("GetHasEDataMemory", new[] { "EDATA" }),
            ("GetHasOCD", new[] { "IMPLEMENTS_OCD" }),
            ("GetTargetFrequency", new[] { "DEFAULT_TARGET_FREQUENCY" }),
            ("GetDefaultResetPolarity", new[] { "DEFAULT_RESET_POLARITY" }),
            ("GetResetPolarity", new[] { "DEFAULT_RESET_POLARITY" }),
        };

        [Theory]
        [MemberData(nameof(Parts.All), MemberType = typeof(Parts))]
        public void DescriptionAgreesWithThePartsConstants(string name)
        {
            var part = Parts.Create(name);
            var type = part.GetType();
            var common = (ILPCommon)part;
            Assert.Equal(name, common.GetDeviceName());
            Assert.Equal(AT89DevicesBuildConfigurationClient, ((ILPStatus)part).GetDeviceClientBuild());
            Assert.EndsWith(". Blue.", ((ILPStatus)part).GetDeviceBuild());
            foreach (var (member, constants) in Description)
            {
                // Only const fields count, since FieldInfo.IsLiteral is true just for them; both
                // public and non-public static fields are searched, and the first name found wins.
                var field = constants.Select(c => type.GetField(c, BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.Static))
                    .FirstOrDefault(f => f != null && f.IsLiteral);
                if (field == null)
                    continue;
                var value = type.GetMethod(member).Invoke(part, null);
                // The constant is converted to the getter's return type first, so, for example, an
                // int constant 0 still equals a uint result 0.
                Assert.True(Equals(Convert.ChangeType(field.GetRawConstantValue(), value.GetType()), value), name + "." + member);
            }

            // The flash length is the code pages' bytes.
            if (common.GetNumberOfCodePages() > 0)
                Assert.Equal((uint)(common.GetNumberOfCodePages() * common.GetPageSizeCode()), common.GetFlashLength());

            // A part without an SFR map gives null and refuses one.
            var map = common.GetSFRMap() ?? new byte[0];
            // Each set bit of the map is one SFR, so a map byte of 0x81 adds 2; a null map counts
            // as empty and so requires 0 registers.
            Assert.Equal(map.Sum(b => Enumerable.Range(0, 8).Count(bit => (b >> bit & 1) == 1)), common.GetNumberOfSFRRegisters());
            // A map one byte longer than the current one is refused and leaves the stored map
            // unchanged.
            Assert.False(common.SetSFRMap(new byte[map.Length + 1]));
            Assert.Equal(map, common.GetSFRMap() ?? new byte[0]);
        }

        /// <summary>
        /// This is the client build string that GetDeviceClientBuild must return for every part.
        /// </summary>
        const string AT89DevicesBuildConfigurationClient = "AT89Devices: AT89LP Developer Studio. Blue.";

        [Theory]
        [MemberData(nameof(Parts.All), MemberType = typeof(Parts))]
        public void BaudIsCreatedFromFrequencyAndDivisorAndReset(string name)
        {
            var part = (ILPCommon)Parts.Create(name);
            byte initial = part.GetBaud();
            double frequency = part.GetTargetFrequency();

            // A zero frequency, a zero divisor and a frequency of 0.1 are all refused, and each
            // leaves the baud byte as it was.
            Assert.False(part.CreateBaud(0, 1));
            Assert.False(part.CreateBaud(frequency, 0));
            Assert.False(part.CreateBaud(0.1, 1));                  // a reload count above 256
            Assert.Equal(initial, part.GetBaud());

            // Four times the default frequency is accepted, stored as the target frequency and
            // gives a different baud byte; ResetBaud then restores both the byte and the
            // frequency.
            Assert.True(part.CreateBaud(frequency * 4, 1));
            Assert.Equal(frequency * 4, part.GetTargetFrequency());
            Assert.NotEqual(initial, part.GetBaud());

            part.ResetBaud();
            Assert.Equal(initial, part.GetBaud());
            Assert.Equal(frequency, part.GetTargetFrequency());
        }
    }
}
