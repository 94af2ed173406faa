/*
 * Checks that the serial-port and form settings survive a save to a temp file and a reload, and
 * that the grid helpers turn a DataGridView's headers, rows and check-box column into CSV text and
 * bool arrays.
 */
using System.IO;
using System.Windows.Forms;
using Xunit;

namespace UTMLink.Tests
{
    /// <summary>The settings files and the CSV text made from the list.</summary>
    public class SettingTests
    {
        [Fact]
        public void ComSettingSavedThenLoaded()
        {
            string path = Path.GetTempFileName();
            new cscom.Setting() { PortName = "/dev/ttyUSB3", BaudRate = 9600, Separater = "\x1F", NewLine = "\r\n" }.Save(path);
            string xml = File.ReadAllText(path);
            // Control characters are written into the XML as escaped text, so the file holds the
            // four characters \r\n rather than a real line break.
            Assert.Contains("<NewLine>\\r\\n</NewLine>", xml);
            var set = new cscom.Setting(path);
            File.Delete(path);
            Assert.Equal("/dev/ttyUSB3", set.PortName);
            Assert.Equal(9600, set.BaudRate);
            Assert.Equal("\r\n", set.NewLine);
            Assert.Contains("<Separater>\\x1F</Separater>", xml);
            Assert.Equal("\x1F", set.Separater);
            // The port built from the loaded settings takes over their NewLine.
            Assert.Equal("\r\n", set.SerialPort().NewLine);
        }

        [Fact]
        public void FormSettingSavedThenLoaded()
        {
            string path = Path.GetTempFileName();
            new mySetting() { PortName = "/dev/ttyUSB0", SavePath = "/tmp/csv" }.Save(path);
            var set = new mySetting(path);
            Assert.Equal("/dev/ttyUSB0", set.PortName);
            Assert.Equal("/tmp/csv", set.SavePath);
            File.Delete(path);
            // Once the file is gone, loading throws instead of falling back to defaults.
            Assert.Throws<FileNotFoundException>(() => new mySetting(path));
        }

        [Fact]
        public void CsvTextFromTheGrid()
        {
            // With no new-row line, the grid holds exactly the two rows added below.
            using (var dgv = new DataGridView() { AllowUserToAddRows = false })
            {
                dgv.Columns.Add(new DataGridViewCheckBoxColumn());
                dgv.Columns.Add("a", "厚さ[mm]");
                dgv.Columns.Add("b", "メモ");
                dgv.Rows.Add(true, "12.35", "memo");
                dgv.Rows.Add(false, "8.76", null);
                Assert.Equal("厚さ[mm],メモ", Utility.GetCsvHeader(dgv, 1, 2));
                Assert.Equal("", Utility.GetCsvHeader(dgv, 2, 2));
                // Line endings follow Environment.NewLine, and the null memo cell becomes an empty
                // field.
                Assert.Equal("True,12.35,memo\r\nFalse,8.76,\r\n".Replace("\r\n", System.Environment.NewLine), Utility.GetCsvData(dgv, 0, 3));
                Assert.Equal("8.76,", Utility.GetCsvData(dgv.Rows[1], 1, 2));
                // Here the header helper gives an empty string but the row helper gives null, so
                // callers must handle both.
                Assert.Null(Utility.GetCsvData(dgv.Rows[1], 2, 2));
                Assert.Equal(new[] { true, false }, Utility.GetBools(dgv, 0));
                // Null comes back for a column that is not a check box and for an index past the
                // last column.
                Assert.Null(Utility.GetBools(dgv, 1));
                Assert.Null(Utility.GetBools(dgv, 3));
                dgv.AllowUserToAddRows = true;
                // The new-row line now counts too, and its unset check box reads as false.
                Assert.Equal(new[] { true, false, false }, Utility.GetBools(dgv, 0));
                Assert.True(Utility.CellIsBlank(dgv.Rows[1].Cells[2]));
                Assert.False(Utility.CellIsBlank(dgv.Rows[0].Cells[2]));
            }
        }
    }
}
