/*
 * Each test starts its own meter for one model type and optional stored measurements, opens a
 * Command on its port and runs one job. It checks the answer with Command's own parsers or by
 * reading the store back through meter.Stored(). The nested using blocks dispose the Command
 * before the meter.
 */
using System;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Threading;
using UTM;
using Xunit;

namespace UTMLink.Tests
{
    /// <summary>The UTM library's jobs through the real Command and Port over the pty to the stand-in meter.</summary>
    public class CommandMeterTests
    {
        /// <summary>
        /// Records in RD_US form without the trailing flag; the third has a negative correction and
        /// another sonic velocity.
        /// </summary>
        private static readonly string[] THREE = { "012345,000000,05920,26/11/02,09:15:30", "008760,000120,05920,26/11/02,09:16:02", "021500,-00050,06320,26/11/03,14:40:11" };

        [Fact]
        public void VersionAndAck()
        {
            using (var meter = new Meter("120"))
            using (Command cmd = meter.Connect())
            {
                string ver = cmd.GetVersion();
                Assert.True(Command.IsVersion(ver), ver);
                Assert.Equal(120, Command.GetTypeNumber(ver));
                Assert.True(cmd.GetAck(1));
            }
        }

        [Theory]
        [InlineData("ja-JP")]
        [InlineData("fi-FI")]
        public void ClockIsSetAndRead(string name)
        {
            // fi-FI writes dates with "." rather than "/", so this culture catches clock text not
            // built with CultureInfo.InvariantCulture.
            Ui.InCulture(name, () =>
            {
                using (var meter = new Meter("210"))
                using (Command cmd = meter.Connect())
                {
                    // A raw RTC command sets the meter three hours behind, so GetRTC must be
                    // judged off, and SetRTC must bring it back within the tolerance of 5 given to
                    // IsRtcOK.
                    cmd.GetData("RTC " + DateTime.Now.AddHours(-3).ToString("yy/MM/dd,HH:mm:ss", CultureInfo.InvariantCulture));
                    Assert.False(Command.IsRtcOK(cmd.GetRTC().Value));
                    Assert.True(Command.IsRtcOK(cmd.SetRTC().Value, 5));
                    Assert.True(Command.IsRtcOK(cmd.GetRTC().Value, 5));
                }
            });
        }

        [Fact]
        public void UnitIsMetricThenInchAfterWritingEeprom()
        {
            using (var meter = new Meter("210"))
            using (Command cmd = meter.Connect())
            {
                Assert.Equal(Command.UTM_UNIT._0R01MM, cmd.ReadUnit());
                // A write with only five data bytes gives null and leaves the unit as it was. The
                // full sixteen-byte write from 0x0010 puts 01 at 0x0010 + 4 = 0x0014, the unit
                // byte, so the meter then reads in 0.01 inch.
                Assert.Null(cmd.WriteEeprom("0010,00,00,00,00,01"));
                Assert.Equal(Command.UTM_UNIT._0R01MM, cmd.ReadUnit());
                Assert.NotEqual("", cmd.WriteEeprom("0010,00,00,00,00,01,00,00,00,00,00,00,00,00,00,00,00"));
                Assert.Equal(Command.UTM_UNIT._0R01INCH, cmd.ReadUnit());
            }
        }

        [Fact]
        public void EepromChecksGood()
        {
            using (var meter = new Meter("210"))
            using (Command cmd = meter.Connect())
            {
                Assert.True(Command.IsEepromOK(cmd.CheckEeprom()));
            }
        }

        [Fact]
        public void UserStorageStartAndCount()
        {
            using (var meter = new Meter("210", Meter.Measurants(30)))
            using (Command cmd = meter.Connect())
            {
                // With 30 stored, the rough count is only required to exceed PACKET_NUM, not to
                // equal 30.
                Assert.Equal(Command.USERAREA_START_ADDRESS, cmd.GetStartOfUserStorage(500));
                int rough = cmd.GetRafNumberOfUserStorage(Command.USERAREA_START_ADDRESS, FormProgress.PACKET_NUM);
                Assert.True(rough > FormProgress.PACKET_NUM, rough.ToString());
                Assert.True(cmd.GetRafNumberOfUserStorage() > 0);
            }
        }

        [Fact]
        public void EveryMeasurantIsReadFromTheTopToTheLast()
        {
            using (var meter = new Meter("210", THREE))
            {
                string[] read = meter.Stored();
                Assert.Equal(new[] { THREE[0] + ",00", THREE[1] + ",00", THREE[2] + ",20" }, read);
                Assert.All(read, r => Assert.True(Command.IsUserMessurant(r), r));
            }
        }

        [Fact]
        public void DeletesARangeAListOfRangesAndAll()
        {
            string[] five = Meter.Measurants(5);
            using (var meter = new Meter("210", five))
            using (Command cmd = meter.Connect())
            {
                Assert.NotEqual("", cmd.DeleteUserMeasurant("1,2"));
                // Substring drops the three-character flag. "1,2" removes rows 1 and 2, leaving
                // old rows 0, 3 and 4. Checking the first and third of those leaves old row 3, now
                // flagged last, and the delete without an argument empties the store.
                Assert.Equal(new[] { five[0], five[3], five[4] }, meter.Stored().Select(r => r.Substring(0, r.Length - 3)));
                cmd.DeleteUserMeasurant(Command.ToDeleteArgument(new[] { true, false, true }));
                Assert.Equal(new[] { five[3] + ",20" }, meter.Stored());
                Assert.NotEqual("", cmd.DeleteUserMeasurant());
                Assert.Empty(meter.Stored());
            }
        }

        [Fact]
        public void SavesAndReloadsUserStorage()
        {
            using (var meter = new Meter("210", THREE))
            using (Command cmd = meter.Connect())
            {
                cmd.MoveTopUserMeasurant();
                // Saving just after moving to the top puts the new record second, in the slot
                // 0x0100 + 1 × 32 = 0x0120, and the store grows from three to four.
                Assert.Equal("0120", cmd.SaveUserMeasurant());
                Assert.NotEqual("", cmd.ReloadUserStorage());
                Assert.Equal(4, meter.Stored().Length);
            }
        }

        [Fact]
        public void AdValuesAreInRange()
        {
            using (var meter = new Meter("210"))
            using (Command cmd = meter.Connect())
            {
                int[] ad = cmd.GetAd();
                Assert.True(ad[0] >= Command.ADBAT_MIN);
                Assert.InRange(ad[1], Command.ADREF_MIN, Command.ADREF_MAX);
                Assert.InRange(ad[2], Command.ADREF_MIN, Command.ADREF_MAX);
            }
        }

        [Fact]
        public void LcdAndPowerOff()
        {
            using (var meter = new Meter("210"))
            using (Command cmd = meter.Connect())
            {
                Assert.Equal("1", cmd.SetLcd(true));
                Assert.Equal("0", cmd.SetLcd(false));
                Assert.True(cmd.PowerOff());
                // Once POFF is answered, nothing may be left unread on the port.
                Assert.False(cmd.comPort.HasBytesToRead());
            }
        }

        [Fact]
        public void PortMadeFromASettingsFile()
        {
            string path = Path.GetTempFileName();
            new cscom.Setting() { PortName = Meter.PORT }.Save(path);
            using (var meter = new Meter("210"))
            using (var port = new cscom.Port(path))
            {
                Assert.StartsWith("VER 210 ", port.WriteAndRead("VER"));
            }
            File.Delete(path);
            // Once the settings file is gone, the Port constructor throws FileNotFoundException.
            Assert.Throws<FileNotFoundException>(() => new cscom.Port(path));
        }
    }
}
