/*
 * Checks Command's static rules with no meter attached. These cover how checked rows become DL_US
 * ranges and packets, the limits on a range, and thickness and velocity text by unit and model
 * type. They also cover resolution, version parsing, the last-record flag, and the layout and CRC
 * of a stored slot. The one Command created is built without a port.
 */
using System;
using System.Globalization;
using System.Linq;
using System.Text;
using UTM;
using Xunit;

namespace UTMLink.Tests
{
    /// <summary>Command's rules that need no meter.</summary>
    public class CommandRulesTests
    {
        [Fact]
        public void DeleteArgumentsRunFromTheHighestRowDown()
        {
            // Checked rows 1, 2 and 4 form the runs 1 to 2 and 4 to 4, returned highest first; no
            // checked row gives an empty array and null gives null.
            Assert.Equal(new[] { "4,4", "1,2" }, Command.ToDeleteArgument(new[] { false, true, true, false, true }));
            Assert.Equal(new[] { "0,3" }, Command.ToDeleteArgument(new[] { true, true, true, true }));
            Assert.Empty(Command.ToDeleteArgument(new[] { false, false }));
            Assert.Null(Command.ToDeleteArgument(null));
            // With packets of 3, rows 0 to 4 are cut from the low end into 0 to 2 and 3 to 4, and
            // the lone row 7 comes first.
            Assert.Equal(new[] { "7,7", "3,4", "0,2" }, Command.ToDeleteArgument(new[] { true, true, true, true, true, false, false, true }, 3));
            // a block past the rows DL_US takes is handed on whole, for DeleteUserMeasurant to refuse
            Assert.Equal(new[] { "0,1015" }, Command.ToDeleteArgument(Enumerable.Repeat(true, Command.USERMESSURANT_MAX).ToArray(), FormProgress.PACKET_NUM));
            Assert.Null(Command.ToDeleteArgument(null, 3));
        }

        [Fact]
        public void SplitDeleteArgumentMakesPacketsFromTheEnd()
        {
            // Packets start at the range's low end in steps of the size, leaving a short remainder
            // at the top: 0 to 6 by 3 gives 0 to 2, 3 to 5 and 6 to 6, returned top first. A zero
            // size, a reversed range or a non-number gives null.
            Assert.Equal(new[] { "6,6", "3,5", "0,2" }, Command.SplitDeleteArgument("0,6", 3));
            Assert.Equal(new[] { "3,5" }, Command.SplitDeleteArgument("3,5", 3));
            Assert.Null(Command.SplitDeleteArgument("0,6", 0));
            Assert.Null(Command.SplitDeleteArgument("5,3", 3));
            Assert.Null(Command.SplitDeleteArgument("a,3", 3));
        }

        [Fact]
        public void DeleteArgumentLimits()
        {
            int[] idx;
            // A range may end at 1007 but not 1008. Parsing accepts 1008 and the reversed "2,1",
            // leaving IsDeleteArgument to refuse them. A negative number fails the parse and sets
            // both outputs to -1.
            Assert.True(Command.TryParseDeleteArgument("0,1007", out idx) && Command.IsDeleteArgument(idx));
            Assert.True(Command.TryParseDeleteArgument("0,1008", out idx));
            Assert.False(Command.IsDeleteArgument(idx));
            Assert.True(Command.TryParseDeleteArgument("2,1", out idx));
            Assert.False(Command.IsDeleteArgument(idx));
            Assert.False(Command.TryParseDeleteArgument("-1,2", out idx));
            Assert.Equal(new[] { -1, -1 }, idx);
            Assert.False(Command.IsDeleteArgument("1, 2"));
            Assert.False(Command.IsDeleteArgument((string)null));
            Assert.False(Command.IsDeleteArgument(new[] { 1 }));
            using (var cmd = new Command())
            {
                // DeleteUserMeasurant refuses the over-limit range with null, even on a Command
                // with no port.
                Assert.Null(cmd.DeleteUserMeasurant("0,1008"));
            }
        }

        [Theory]
        [InlineData("ja-JP")]
        [InlineData("fi-FI")]
        public void ThicknessAndSonicVelocityTextPerUnitAndType(string name)
        {
            // the list and the CSV file show a decimal point whatever the culture
            Ui.InCulture(name, () =>
            {
                // 12345 µm is 12.345 mm, giving 12.3 at 0.1 mm, 12.35 at 0.01 mm and 0.486 in.
                // Model 110 in inches gives 0.484, which matches converting its 0.1 mm value (12.3
                // / 25.4 = 0.4843). 5920 m/s is 5.92 mm/µs, or 0.2331 in/µs.
                Assert.Equal("12.3", Command.ThicknessToString(12345, Command.UTM_UNIT._0R1MM));
                Assert.Equal("12.35", Command.ThicknessToString(12345, Command.UTM_UNIT._0R01MM));
                Assert.Equal("0.486", Command.ThicknessToString(12345, Command.UTM_UNIT._0R01INCH));
                Assert.Equal("12.3", Command.ThicknessToString(12345, 110, false));
                Assert.Equal("12.35", Command.ThicknessToString(12345, 210, false));
                Assert.Equal("0.484", Command.ThicknessToString(12345, 110, true));
                Assert.Equal("5920", Command.SonicVelocityToString(5920, Command.UTM_UNIT._0R01MM));
                Assert.Equal("0.2331", Command.SonicVelocityToString(5920, Command.UTM_UNIT._0R01INCH));
                Assert.Null(Command.SonicVelocityToString(5920, (Command.UTM_UNIT)9));
            });
        }

        [Fact]
        public void ResolutionPerTypeAndThickness()
        {
            // The version argument may be the whole text or just the type. Both models give 0.5 at
            // 100 mm, and a thickness outside a model's range, such as 0.5 for 210 or 250.1 for
            // 110, gives -1.
            Assert.Equal(0.05, Command.GetResolution(10.0, "210 1 Nov 20 2026,10:30:00"));
            Assert.Equal(0.5, Command.GetResolution(100.0, "210"), 6);
            Assert.Equal(0.1, Command.GetResolution(80.0, "110"));
            Assert.Equal(0.5, Command.GetResolution(100.0, "110"), 6);
            Assert.Equal(-1.0, Command.GetResolution(0.5, "210"));
            Assert.Equal(-1.0, Command.GetResolution(250.1, "110"));
        }

        [Fact]
        public void VersionBuildAndType()
        {
            const string ver = "210 3 Nov 20 2026,10:30:00";
            Assert.True(Command.IsVersion(ver));
            Assert.Equal("210 3", Command.GetBuildFromVersion(ver));
            Assert.Equal(210, Command.GetTypeNumber(ver));
            // A two-digit type or a lower-case month is not a version. Text without a build gives
            // an empty build and type -1, as null does for the type.
            Assert.False(Command.IsVersion("21 3 Nov 20 2026,10:30:00"));
            Assert.False(Command.IsVersion("210 3 nov 20 2026,10:30:00"));
            Assert.Equal(string.Empty, Command.GetBuildFromVersion("VER"));
            Assert.Equal(-1, Command.GetTypeNumber("VER"));
            Assert.Equal(-1, Command.GetTypeNumber(null));
        }

        [Fact]
        public void LastMeasurantFlag()
        {
            Assert.True(Command.IsLastUserMessurant("012345,000000,05920,26/11/02,09:15:30,20"));
            Assert.False(Command.IsLastUserMessurant("012345,000000,05920,26/11/02,09:15:30,00"));
            // Assert.Throws matches the exact type, so flag 01 must raise a plain Exception.
            Assert.Throws<Exception>(() => Command.IsLastUserMessurant("012345,000000,05920,26/11/02,09:15:30,01"));
            Assert.True(Command.IsDummyUM("000000,000000,00000,00/01/01,00:00:00,20"));
            Assert.False(Command.IsDummyUM("012345,000000,05920,26/11/02,09:15:30,20"));
        }

        [Fact]
        public void UserMeasurantSlotCarriesItsCrc()
        {
            // CRC-16 (0xA001, inverted): the check value of "123456789"
            Assert.Equal(0xB4C8, Command.CalculateCRC(0, Encoding.ASCII.GetBytes("123456789")));

            // The slot at 0x0120, between 0x0100 and 0x0140, comes as two SV_EEP arguments, the
            // second 16 bytes on at 0x0130. The CRC over data bytes 4 to 15 of both halves sits in
            // bytes 2 and 3 of the second.
            string[] halves = Command.GetUserMessurantString(0x0120, 0x0100, 0x0140, new DateTime(2026, 11, 2, 9, 15, 30), 12345, -50, 5920);
            Assert.Equal("0120,01,00,00,00,00,01,40,01,1A,00,0B,02,09,0F,1E,00", halves[0]);
            byte[] second = halves[1].Split(',').Skip(1).Select(b => byte.Parse(b, NumberStyles.HexNumber)).ToArray();
            Assert.StartsWith("0130,0F,00,", halves[1]);
            Assert.Equal(new byte[] { 0x39, 0x30, 0, 0, 0xCE, 0xFF, 0xFF, 0xFF, 0x20, 0x17, 0, 0 }, second.Skip(4).ToArray());
            byte[] data = halves[0].Split(',').Skip(5).Concat(halves[1].Split(',').Skip(5)).Select(b => byte.Parse(b, NumberStyles.HexNumber)).ToArray();
            Assert.Equal(Command.CalculateCRC(0, data), Command.ToUInt16(second.Skip(2).ToArray()));
        }
    }
}
