/*
 * Drives FormConnect and the list window it opens as a user would, against a meter started by
 * Meter, and compares what the windows show, write to files and leave on the meter. Ui.Answering
 * and Ui.Connect return the message boxes shown as "title:detail" texts, which Box rebuilds from
 * the same resources. Ui.Connect's callback runs while the list is open, and the checks after it
 * see the state once the list has closed. Several tests share the settings file at SETTING_PATH.
 */
using System.ComponentModel;
using System.IO;
using System.Linq;
using System.Text;
using System.Windows.Forms;
using UTMLink.Properties;
using Xunit;

namespace UTMLink.Tests
{
    /// <summary>The two windows' jobs, through the real forms as the program joins them, against the stand-in meter.</summary>
    public class FormTests
    {
        private static readonly string[] FIVE = Meter.Measurants(5);
        /// <summary>
        /// FormConnect loads the port from this file and saves it back, as the closing test checks.
        /// </summary>
        private static readonly string SETTING_PATH = Application.UserAppDataPath + @"\comSetting.xml";

        private static string Box(string title, string detail)
        {
            return Resources.ResourceManager.GetString(title) + ":" + Resources.ResourceManager.GetString(detail);
        }

        private static DataGridView Grid(FormList list)
        {
            return Ui.Get<DataGridView>(list, "dataGridViewMeasurant");
        }

        /// <summary>What the meter holds, as the list's rows show it for a 2XX type in mm</summary>
        private static string Row(string measurant)
        {
            string[] f = measurant.Split(',');
            // A list row for a 2XX meter in mm: thickness through ThicknessToString, velocity
            // parsed so 05920 becomes 5920, date and time joined by a space, and an empty memo
            // after the last comma.
            return UTM.Command.ThicknessToString(uint.Parse(f[0]), UTM.Command.UTM_UNIT._0R01MM) + "," + int.Parse(f[2]) + "," + f[3] + " " + f[4] + ",";
        }

        [Fact]
        public void ConnectionWindowRefreshesPortsAndRefusesOtherNames()
        {
            using (var fc = new FormConnect())
            {
                fc.Show();
                ComboBox ports = Ui.Get<ComboBox>(fc, "comboBoxComPort");
                // The meter's port appears only after Meter is created and refresh is clicked, so
                // the list is read again rather than kept.
                Assert.DoesNotContain(Meter.PORT, ports.Items.Cast<string>());
                using (new Meter("210"))
                {
                    Ui.Click(fc, "buttonComUpdate_Click");
                    Assert.Contains(Meter.PORT, ports.Items.Cast<string>());
                }
                // A malformed name is refused at once and the box falls back to DEFAULT_PORTNAME.
                // A well-formed but absent name is refused only at connect, with the name in the
                // detail.
                Assert.Equal(Box("DG_COMInputErrorTitle", "DG_COMInputErrorDetail"), Ui.Answering(DialogResult.OK, () => ports.Text = "abc").Single());
                Assert.Equal(mySetting.DEFAULT_PORTNAME, ports.Text);
                ports.Text = "/dev/ttyUSB8";
                Assert.Equal(Resources.DG_COMSelectionErrorTitle + ":" + string.Format(Resources.DG_COMSelectionErrorDetail, "/dev/ttyUSB8"),
                    Ui.Answering(DialogResult.OK, () => Ui.Click(fc, "buttonConnect_Click")).Single());
            }
        }

        [Theory]
        [InlineData(null, "DG_FormatErrorDetail1")]
        [InlineData("abc", "DG_FormatErrorDetail2")]
        public void ConnectionRefusesAMeterThatGivesNoVersion(string type, string detail)
        {
            // Meter.Answering("sleep 20") yields no VER answer and the first format error; type
            // "abc" yields the second. Neither may open the list.
            using (type == null ? Meter.Answering("sleep 20") : new Meter(type))
            using (var fc = new FormConnect())
            {
                Assert.Equal(Box("DG_FormatErrorTitle", detail), Ui.Connect(fc, Meter.PORT, list => Assert.Fail("the list opened")).Single());
            }
        }

        [Fact]
        public void ClosingTheListPowersOffAndConnectingAgainWorks()
        {
            new mySetting().Save(SETTING_PATH);
            using (new Meter("210", FIVE))
            using (var fc = new FormConnect())
            {
                // The port is open only while the list is shown. A second connect reads all five
                // records again, and closing FormConnect saves the chosen port.
                Ui.Connect(fc, Meter.PORT, list => Assert.True(fc.cmd.comPort.IsOpen()));
                Assert.False(fc.cmd.comPort.IsOpen());
                int rows = 0;
                Ui.Connect(fc, Meter.PORT, list => rows = Grid(list).RowCount);
                Assert.Equal(5, rows);
                fc.Close();
            }
            Assert.Equal(Meter.PORT, new mySetting(SETTING_PATH).PortName);
        }

        [Fact]
        public void UnreadableSettingsAreResetOnlyWhenTheUserAgrees()
        {
            File.WriteAllText(SETTING_PATH, "not xml");
            using (var fc = new FormConnect())
            {
                // With an unreadable file, Yes deletes it and loads defaults; No keeps it, ends
                // with the exception box and leaves the window hidden.
                Assert.Contains(Box("DG_ConfirmInitializeSettingTitle", "DG_ConfirmInitializeSettingDetail"), Ui.Answering(DialogResult.Yes, () => fc.Show()));
                Assert.False(File.Exists(SETTING_PATH));
                Assert.Equal(mySetting.DEFAULT_PORTNAME, fc.formSetting.PortName);
            }
            File.WriteAllText(SETTING_PATH, "not xml");
            using (var fc = new FormConnect())
            {
                Assert.Contains(Resources.DG_ExceptionTitle, Ui.Answering(DialogResult.No, () => fc.Show()).Last());
                Assert.True(File.Exists(SETTING_PATH));
                Assert.False(fc.Visible);
            }
            File.Delete(SETTING_PATH);
        }

        [Theory]
        [InlineData("110", false, "厚さ[mm]", "12.3,5920")]
        [InlineData("210", false, "厚さ[mm]", "12.35,5920")]
        [InlineData("210", true, "厚さ[in]", "0.486,0.2331")]
        public void ListShowsTheUnitOfTheMeter(string type, bool inch, string header, string row)
        {
            using (var meter = new Meter(type, "012345,000000,05920,26/11/02,09:15:30"))
            using (var fc = new FormConnect())
            {
                if (inch)
                {
                    // The unit byte is written through a separate Command, disposed before
                    // Ui.Connect opens the port.
                    using (UTM.Command cmd = meter.Connect())
                    {
                        cmd.WriteEeprom("0010,00,00,00,00,01,00,00,00,00,00,00,00,00,00,00,00");
                    }
                }
                string[] rows = null;
                Ui.Connect(fc, Meter.PORT, list =>
                {
                    rows = Ui.Rows(list);
                    Assert.Equal(header, Grid(list).Columns[1].HeaderText);
                });
                // Expected values match CommandRulesTests: 110 shows 0.1 mm steps, 210 shows 0.01
                // mm, and inches convert both thickness and velocity.
                Assert.Equal(row + ",26/11/02 09:15:30,", rows.Single());
            }
        }

        [Fact]
        public void ManyMeasurantsAreListedThroughTheProgressWindow()
        {
            // 45 records, more than two PACKET_NUM's worth, must all arrive through the progress
            // window in meter order.
            string[] many = Meter.Measurants(FormProgress.PACKET_NUM * 2 + 5);
            using (new Meter("210", many))
            using (var fc = new FormConnect())
            {
                string[] rows = null;
                Ui.Connect(fc, Meter.PORT, list => rows = Ui.Rows(list));
                Assert.Equal(many.Select(Row), rows);
            }
        }

        [Fact]
        public void NoMeasurantsGiveAnEmptyListThatCanBeUpdated()
        {
            using (new Meter("210"))
            using (var fc = new FormConnect())
            {
                Ui.Connect(fc, Meter.PORT, list =>
                {
                    // An empty store lists no rows, keeps Update enabled and disables Save.
                    Assert.Equal(0, Grid(list).RowCount);
                    Assert.True(Ui.Get<Button>(list, "buttonUpdate").Enabled);
                    Assert.False(Ui.Get<Button>(list, "buttonSave").Enabled);
                });
            }
        }

        [Fact]
        public void UpdateAsksBeforeDroppingMemosAndSelectAllToggles()
        {
            using (new Meter("210", FIVE))
            using (var fc = new FormConnect())
            {
                Ui.Connect(fc, Meter.PORT, list =>
                {
                    DataGridView grid = Grid(list);
                    grid.Rows[0].Cells[4].Value = "memo";
                    // A memo in column 4 makes Update ask first. No keeps the memo, while Yes
                    // reloads the rows with empty memos; checkBoxAll then sets column 0 of every
                    // row.
                    Assert.Equal(Box("DG_DeleteMemoTitle", "DG_DeleteMemoDetail"), Ui.Answering(DialogResult.No, () => Ui.Click(list, "buttonUpdate_Click")).Single());
                    Assert.Equal("memo", grid.Rows[0].Cells[4].Value);
                    Ui.Answering(DialogResult.Yes, () => Ui.Click(list, "buttonUpdate_Click"));
                    Assert.Equal(FIVE.Select(Row), Ui.Rows(list));

                    Ui.Get<CheckBox>(list, "checkBoxAll").Checked = false;
                    Assert.Equal(new bool[5], Utility.GetBools(grid, 0));
                    Ui.Get<CheckBox>(list, "checkBoxAll").Checked = true;
                    Assert.All(Utility.GetBools(grid, 0), Assert.True);
                });
            }
        }

        [Theory]
        [InlineData(false)]
        [InlineData(true)]
        public void SaveWritesTheCheckedRows(bool deleteBySaving)
        {
            string csv = Path.GetTempFileName();
            using (var meter = new Meter("210", FIVE))
            using (var fc = new FormConnect())
            {
                Ui.Connect(fc, Meter.PORT, list =>
                {
                    DataGridView grid = Grid(list);
                    grid.Rows[0].Cells[4].Value = "メモ";
                    // Unchecking rows 1 and 3 leaves rows 0, 2 and 4 for the Shift-JIS file, with
                    // the memo on the first. With deleteBySaving those rows also leave the meter
                    // and the list, leaving two; otherwise all five stay.
                    grid.Rows[1].Cells[0].Value = false;
                    grid.Rows[3].Cells[0].Value = false;
                    Ui.Get<CheckBox>(list, "checkBoxDeleteBySaving").Checked = deleteBySaving;
                    Ui.Get<SaveFileDialog>(list, "saveFileDialogList").FileName = csv;
                    // Calls the FileOk handler directly with the file name preset, so no dialog
                    // opens.
                    Ui.Click(list, "saveFileDialogList_FileOk", new CancelEventArgs());
                    Assert.Equal(deleteBySaving ? new[] { Row(FIVE[1]), Row(FIVE[3]) } : new[] { Row(FIVE[0]) + "メモ" }.Concat(FIVE.Skip(1).Select(Row)), Ui.Rows(list));
                });
                Assert.Equal(new[] { "厚さ[mm],音速[m/s],時刻,メモ", "1.00,5920,2026/11/01 10:00:00,メモ", "1.02,5920,2026/11/03 12:02:00,", "1.04,5920,2026/11/05 14:04:00," },
                    File.ReadAllLines(csv, Encoding.GetEncoding("shift-jis")));
                Assert.Equal(Path.GetDirectoryName(csv), fc.formSetting.SavePath);
                Assert.Equal(deleteBySaving ? 2 : 5, meter.Stored().Length);
            }
            File.Delete(csv);
        }

        [Fact]
        public void SaveAndDeleteWarnWhenNothingIsChecked()
        {
            using (var meter = new Meter("210", FIVE))
            using (var fc = new FormConnect())
            {
                Ui.Connect(fc, Meter.PORT, list =>
                {
                    Ui.Get<CheckBox>(list, "checkBoxAll").Checked = false;
                    string warning = Box("DG_NoSelectionTitle", "DG_NoSelectionDetail");
                    // With nothing checked, Save and Delete each show only the no-selection
                    // warning, and the meter keeps all five.
                    Assert.Equal(warning, Ui.Answering(DialogResult.OK, () => Ui.Click(list, "buttonSave_Click")).Single());
                    Assert.Equal(warning, Ui.Answering(DialogResult.OK, () => Ui.Click(list, "buttonDelete_Click")).Single());
                });
                Assert.Equal(5, meter.Stored().Length);
            }
        }

        [Fact]
        public void DeleteThatTimesOutOnlyWarnsAndClosesTheList()
        {
            using (Meter.DeafFromDelete(FIVE))
            using (var fc = new FormConnect())
            {
                string[] boxes = null;
                Ui.Connect(fc, Meter.PORT, list =>
                {
                    // Rows 1 to 4 stay checked; with DeafFromDelete's meter, the only box after
                    // the confirmation is the timeout warning.
                    Grid(list).Rows[0].Cells[0].Value = false;
                    boxes = Ui.Answering(DialogResult.Yes, () => Ui.Click(list, "buttonDelete_Click")).ToArray();
                });
                Assert.Equal(new[] { Box("DG_DeleteMessurantTitle", "DG_DeleteMessurantDetail"), Box("DG_TimeoutTitle", "DG_TimeoutDetail") }, boxes);
            }
        }

        [Theory]
        [InlineData(5, new[] { 1, 3 })]
        [InlineData(5, new int[0])]
        [InlineData(45, new[] { 0, 44 })]
        public void DeleteRemovesTheCheckedRowsFromTheMeter(int stored, int[] kept)
        {
            // Unchecked rows are kept and the rest deleted; an empty kept deletes everything. For
            // 45 records, rows 1 to 43 go, which PACKET_NUM splits as FormProgress does into 41 to
            // 43, 21 to 40 and 1 to 20.
            string[] measurants = Meter.Measurants(stored);
            using (var meter = new Meter("210", measurants))
            using (var fc = new FormConnect())
            {
                string[] rows = null;
                Ui.Connect(fc, Meter.PORT, list =>
                {
                    foreach (int i in kept)
                    {
                        Grid(list).Rows[i].Cells[0].Value = false;
                    }
                    Assert.Equal(Box("DG_DeleteMessurantTitle", "DG_DeleteMessurantDetail"), Ui.Answering(DialogResult.Yes, () => Ui.Click(list, "buttonDelete_Click")).Single());
                    rows = Ui.Rows(list);
                });
                Assert.Equal(kept.Select(i => Row(measurants[i])), rows);
                // The meter's records, flags cut off, must be exactly the kept ones in order.
                Assert.Equal(kept.Select(i => measurants[i]), meter.Stored().Select(m => m.Substring(0, m.Length - 3)));
            }
        }
    }
}
