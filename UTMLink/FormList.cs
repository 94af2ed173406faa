/*
 * Shows the measurements stored in the connected gauge's user memory in a grid, and lets the user
 * tick rows, save the ticked rows to CSV and delete them from the device. On load, the owner
 * form's command object sets the device clock and reads the unit. LoadUserMeasurant then fetches
 * the records, either directly through _LoadUserMessurant or through a progress dialog when there
 * are more than FormProgress.PACKET_NUM of them. Each received line passes through AppendMessurant
 * into the AddData overloads, which format thickness and velocity for that unit. MessurantNum
 * caches the record count between reloads, with -1 meaning unknown, and enableToDeleteMemo
 * suppresses the memo-loss prompt during internal reloads. Closing the form powers off the device
 * and closes the port.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Diagnostics;
using System.Drawing;
using System.IO;
using System.Linq;
using System.Text;
using System.Text.RegularExpressions;
using System.Timers;
using System.Windows.Forms;
using UTM_UNIT = UTM.Command.UTM_UNIT;

namespace UTMLink
{
    /// <summary>
    /// The form expects its Owner to be a FormConnect; Load closes the form when there is no owner.
    /// </summary>
    public class FormList : Form
    {
        //時刻文字列の表示形式
        private static readonly string TIME_FORMAT = "yy/MM/dd HH:mm:ss";

        //厚み、音速の単位 -> とりあえずmm, m/s
        private UTM_UNIT unit;

        /// <summary>
        /// Set from Owner in Load and null before that; every device call in this form goes through
        /// fc.cmd.
        /// </summary>
        private FormConnect fc;  //ツール側フォーム

        //UTM-30Aの場合はRPを表示しない
        private bool isRpVisible;

        //削除に成功したことがあるか否か
        private bool enableToDeleteMemo;

        //表示しているデータの件数
        private int MessurantNum = -1;

        /// <summary>
        /// コンストラクタ
        /// </summary>
        public FormList()
        {
            // Builds the grid with the tick column at index 0, thickness at 1, velocity at 2, then
            // date and memo; later code addresses these columns by index.
            InitializeComponent();
        }

        /// <summary>
        /// 一覧に計測値を追加する
        /// </summary>
        /// <param name="rcv">計測値１つ分の受信文字列</param>
        private void AddData(string rcv)
        {
            //計測項目ごとのデータに分割
            string[] dataArr = rcv.Split(UTM.Command.SEPARATOR_ARG.ToCharArray());
            // A received line with fewer than five fields is silently skipped.
            if (dataArr.Length >= 5)
            {
                uint tickness;
                // A failed TryParse leaves the value at 0, so an unparsable field shows as zero
                // instead of throwing.
                uint.TryParse(dataArr[UTM.Command.INDEX_US_MEASURANT], out tickness);
                uint sonicVelocity;
                uint.TryParse(dataArr[UTM.Command.INDEX_US_SONICVELOCITY], out sonicVelocity);
                int rp;
                int.TryParse(dataArr[UTM.Command.INDEX_US_RP], out rp);

                //一覧に追加
                AddData(tickness, sonicVelocity, rp, dataArr[UTM.Command.INDEX_US_DATE] + ' ' + dataArr[UTM.Command.INDEX_US_TIME]);
            }
        }

        /// <summary>
        /// 一覧に計測値を追加する
        /// </summary>
        private void AddData(uint tickness, uint sv, int rp, DateTime dt)
        {
            // TIME_FORMAT has a two-digit year, which is why the CSV export later inserts "20"
            // before it.
            AddData(tickness, sv, rp.ToString(), dt.ToString(TIME_FORMAT));
        }

        /// <summary>
        /// 一覧に計測値を追加する
        /// </summary>
        private void AddData(uint tickness, uint sv, string rp, string dt)
        {
            // With an RP column the row gets five values (tick, thickness, velocity, rp, date);
            // otherwise the four-value overload is used and rp is dropped. New rows take the
            // current checkBoxAll state so they match select-all.
            if (isRpVisible)
            {
                dataGridViewMeasurant.Rows.Add(checkBoxAll.Checked,
                        UTM.Command.ThicknessToString(tickness, unit),
                        UTM.Command.SonicVelocityToString(sv, unit),
                        rp,
                        dt);
            }
            else
            {
                AddData(tickness, sv, dt);
            }
        }

        /// <summary>
        /// 一覧に計測値を追加する
        /// </summary>
        private void AddData(uint tickness, uint sv, string dt)
        {
            // The values must follow the column order; the memo cell is left empty for the user to
            // fill.
            dataGridViewMeasurant.Rows.Add(checkBoxAll.Checked,
                    UTM.Command.ThicknessToString(tickness, unit),
                    UTM.Command.SonicVelocityToString(sv, unit),
                    dt);
        }

        /// <summary>
        /// 一覧に計測値を追加する
        /// </summary>
        private void AddData(uint tickness, uint sv, int rp, string dt)
        {
            AddData(tickness, sv, rp.ToString(), dt);
        }

        #region イベントハンドラ
        /// <summary>
        /// Loadイベント
        /// </summary>
        private void FormList_Load(object sender, EventArgs e)
        {
            // A non-FormConnect owner makes this cast throw InvalidCastException; a missing owner
            // gives null and the form closes below.
            fc = (FormConnect)this.Owner;
            if (fc != null)
            {
                // The device is only initialised and read when the port is open; any failure in
                // setting the clock or reading the unit shows the error and closes the form.
                if (fc.cmd != null && fc.cmd.comPort.IsOpen())
                {
                    //PowerOffするまで計測可能状態
                    try
                    {
                        fc.cmd.SetRTC();
                        unit = fc.cmd.ReadUnit();
                    }
                    catch (Exception ex)
                    {
                        FormConnect.ErrorDialog_Exception(ex);
                        Close();
                        return;
                    }

                    LoadUserMeasurant();
                }

                //ダイアログの初期表示ディレクトリ
                saveFileDialogList.InitialDirectory = fc.formSetting.SavePath;

                //RP列があるか
                foreach (DataGridViewColumn col in dataGridViewMeasurant.Columns)
                {
                    // isRpVisible is true only when the grid holds a column named "ColumnRp";
                    // AddData uses it to choose the row shape.
                    if (col.Name == "ColumnRp")
                    {
                        isRpVisible = true;
                        break;
                    }
                }

                //ヘッダの文言
                if (unit == UTM_UNIT._0R01INCH)
                {
                    // The suffix is appended to the existing header text; every unit other than
                    // _0R01INCH gets the metric labels.
                    dataGridViewMeasurant.Columns[1].HeaderText += "[in]";
                    dataGridViewMeasurant.Columns[2].HeaderText += "[in/µs]";
                }
                else
                {
                    dataGridViewMeasurant.Columns[1].HeaderText += "[mm]";
                    dataGridViewMeasurant.Columns[2].HeaderText += "[m/s]";
                }
            }
            else
            {
                Close();
            }
        }

        /// <summary>
        /// ユーザの計測値情報を読み取る
        /// </summary>
        private void LoadUserMeasurant()
        {
            // Reloading clears the grid, so memos typed into it would be lost; the user is asked
            // to confirm unless a caller has set enableToDeleteMemo.
            if (!enableToDeleteMemo && !ConfirmDeleteMemo()) return;

            // Controls stay disabled during the transfer; RestartComponent re-enables them at the
            // end.
            DisableAllComponent();

            //メッセージ一覧をクリア
            dataGridViewMeasurant.Rows.Clear();

            bool unexpected = false;
            try
            {
                //どの程度の計測値が残っているか
                if (MessurantNum < 0)
                {
                    //計測値の保存用先頭アドレスを取得
                    int startAdr = fc.cmd.GetStartOfUserStorage(500);
                    // The count is only queried while unknown (-1). If the start address is not
                    // positive, MessurantNum stays -1, and the else-if below opens the progress
                    // dialog with -1.
                    if (startAdr > 0)
                        MessurantNum = fc.cmd.GetRafNumberOfUserStorage((ushort)startAdr, FormProgress.PACKET_NUM);
                }

                // A count from 0 up to PACKET_NUM is read in one pass here; larger counts go
                // through FormProgress in packets.
                if (MessurantNum <= FormProgress.PACKET_NUM && MessurantNum >= 0)
                {
                    //直接取得
                    Cursor = Cursors.WaitCursor;
                    _LoadUserMessurant();
                    Cursor = Cursors.Default;
                }
                else if (MessurantNum != 0)
                {
                    //進捗画面経由で取得
                    FormProgress fp = new FormProgress(fc,
                        null,
                        Properties.Resources.FP_LoadTitle,      //計測値取得中
                        Properties.Resources.FP_LoadDetail,     //しばらくお待ちください
                        TIME_CONSUMING_TASK.LOAD_USER_STORAGE,
                        MessurantNum);
                    fp.ShowDialog();
                    AppendMessurant(fp.Outputs);
                    // A failed progress run marks the result unexpected, so MessurantNum is reset
                    // to -1 and the next load queries the count again.
                    unexpected = !fp.ExecuteResult;
                }
            }
            catch (Exception ex)
            {
                FormConnect.ErrorDialog_Exception(ex);
                Close();
                return;
            }

            // After a clean load the cached count equals the grid rows, so the next reload skips
            // the device count query.
            MessurantNum = (unexpected ? -1 : dataGridViewMeasurant.RowCount);
            RestartComponent();
        }

        /// <summary>
        /// 計測値データの読み取り
        /// </summary>
        private void _LoadUserMessurant()
        {
            if (fc != null)
            {
                // Moves the device's read position to the first record; each GetUserMeasurant call
                // then returns the next record until IsLastUserMessurant reports the end.
                fc.cmd.MoveTopUserMeasurant();
                string rcv;
                StringBuilder sb = new StringBuilder();
                do
                {
                    rcv = fc.cmd.GetUserMeasurant();
                    // An empty reply is treated as unexpected data: the error is shown, the port
                    // is closed and the form closes.
                    if (rcv != "")
                    {
                        sb.AppendLine(rcv);
                    }
                    else
                    {
                        // タイムアウトではなく、不正なキーワードを検知したという意味
                        FormConnect.ErrorDialog_ReceiveUnexpectedData();
                        fc.cmd.comPort.Close();
                        Close();
                        return;
                    }
                }
                while (!UTM.Command.IsLastUserMessurant(rcv));

                //改行を消して分割
                rcv = Utility.MyTrimEnd(sb.ToString(), Environment.NewLine);
                // The trailing newline is trimmed first so the split does not yield an empty final
                // entry.
                string[] lines = Utility.MySplit(rcv, Environment.NewLine);
                AppendMessurant(lines);

                RestartComponent();
            }
        }

        /// <summary>
        /// 初回追加は除く
        /// </summary>
        private void RestartComponent()
        {
            // With no rows only Update and the close box come back, because Save, Delete and
            // select-all need data.
            if (dataGridViewMeasurant.Rows.Count == 0)
            {
                buttonUpdate.Enabled = true;
                ControlBox = true;
            }
            else
            {
                EnableAllComponent();
            }
        }

        /// <summary>
        /// 計測値一括分を追加する
        /// </summary>
        /// <param name="lines">分割済みの受信データ(計測値ごと)</param>
        private void AppendMessurant(string[] lines)
        {
            if (lines != null)
            {
                foreach (string rcv in lines)
                {
                    // Records that IsDummyUM flags are not shown.
                    if (!UTM.Command.IsDummyUM(rcv))
                        AddData(rcv);
                }

                //セルの選択状態を解除する
                dataGridViewMeasurant.ClearSelection();
            }
        }

        /// <summary>
        /// FormClosingイベント
        /// </summary>
        private void FormList_FormClosing(object sender, FormClosingEventArgs e)
        {
            // When a command object exists, closing always tries to power off and close the port;
            // errors are reported but do not cancel the close.
            if (fc != null && fc.cmd != null)
            {
                try
                {
                    fc.cmd.PowerOff();
                    fc.cmd.comPort.Close();
                }
                catch (Exception ex)
                {
                    FormConnect.ErrorDialog_Exception(ex);
                }
            }
        }

        /// <summary>
        /// 保存ボタンクリック
        /// </summary>
        private void buttonSave_Click(object sender, EventArgs e)
        {
            // Column 0 holds the tick values, and at least one row must be ticked. The name is
            // cleared so the dialog opens blank, and the writing happens in
            // saveFileDialogList_FileOk.
            if (Utility.GetBools(dataGridViewMeasurant, 0).Any(b => b))
            {
                saveFileDialogList.FileName = "";
                saveFileDialogList.ShowDialog();
            }
            else
            {
                FormConnect.WarningDialog_SelectNoData();
            }
        }

        private void buttonUpdate_Click(object sender, EventArgs e)
        {
            LoadUserMeasurant();
        }

        /// <summary>
        /// 保存先を決定したら行うこと
        /// </summary>
        private void saveFileDialogList_FileOk(object sender, CancelEventArgs e)
        {
            // The header and data span columns 1 to the last, so the tick column is never
            // exported.
            string colField = Utility.GetCsvHeader(dataGridViewMeasurant, 1, dataGridViewMeasurant.Columns.Count - 1);
            StringBuilder sb = new StringBuilder();
            foreach (DataGridViewRow row in dataGridViewMeasurant.Rows)
            {
                //選択した場合保存対象とする
                if (row.Cells[0].Value.Equals(true))
                {
                    //厚さ、音速の数字部分とメモを取得
                    string lineStr = Utility.GetCsvData(row, 1, dataGridViewMeasurant.Columns.Count - 1);
                    // Matches a comma followed by two digits and a slash and inserts "20", so a
                    // two-digit year field such as ",23/..." becomes ",2023/...".
                    sb.AppendLine(new Regex(",(?<year>[0-9]{2}/)").Replace(lineStr, ",20$1"));
                }
            }

            // The file is overwritten (append false) using the encoding from the settings, and the
            // folder is remembered for the next dialog.
            using (StreamWriter sw = new StreamWriter(saveFileDialogList.FileName, false, fc.formSetting.GetEncoding()))
            {
                sw.WriteLine(colField);
                sw.Write(sb.ToString());

                //ディレクトリを記憶しておく
                fc.formSetting.SavePath = Path.GetDirectoryName(saveFileDialogList.FileName);
                saveFileDialogList.InitialDirectory = fc.formSetting.SavePath;
            }

            //正常に保存したら削除する
            if (checkBoxDeleteBySaving.Checked)
            {
                // The memo prompt is skipped only if every row with a memo was ticked and
                // therefore saved; otherwise DeleteUtmData asks. The flag is reset afterwards so
                // later reloads prompt again.
                enableToDeleteMemo = AllMemoIsSaved();
                DeleteUtmData();
                enableToDeleteMemo = false;
            }
        }

        private void buttonDelete_Click(object sender, EventArgs e)
        {
            if (Utility.GetBools(dataGridViewMeasurant, 0).Any(b => b))
            {
                // Deletion needs an explicit yes from the user.
                if (FormConnect.YesNoDialog_ConfirmDelete())
                    DeleteUtmData();
            }
            else
            {
                FormConnect.WarningDialog_SelectNoData();
            }
        }
        #endregion

        /// <summary>
        /// メモがあった場合に削除確認を行う
        /// </summary>
        private bool ConfirmDeleteMemo()
        {
            foreach (DataGridViewRow row in dataGridViewMeasurant.Rows)
            {
                // The last cell is the memo; one non-blank memo is enough to ask, once, for the
                // whole grid.
                if (!Utility.CellIsBlank(row.Cells[row.Cells.Count - 1]))
                {
                    return FormConnect.YesNoDialog_DeleteMemo();
                }
            }
            return true;
        }

        /// <summary>
        /// 入力されているメモ(ある場合)は全て保存済みであること
        /// </summary>
        private bool AllMemoIsSaved()
        {
            foreach (DataGridViewRow row in dataGridViewMeasurant.Rows)
            {
                // A row with a memo whose tick is false was not exported, so its memo would be
                // lost.
                if (!Utility.CellIsBlank(row.Cells[row.Cells.Count - 1])
                    && row.Cells[0].Value.Equals(false))
                {
                    return false;
                }
            }
            return true;
        }

        /// <summary>
        /// UTMの内部メモリからデータを消去する
        /// </summary>
        private void DeleteUtmData()
        {
            Cursor = Cursors.WaitCursor;
            // Snapshot of the ticks, taken before the confirmation and the reload that clears the
            // grid.
            bool[] isChecked = Utility.GetBools(dataGridViewMeasurant, 0);

            if (!enableToDeleteMemo && !ConfirmDeleteMemo())
            {
                Cursor = Cursors.Default;
                return;
            }

            /* 選択したデータを削除 */
            if (isChecked.Any(b => b))
            {
                DisableAllComponent();

                int deleteNum = isChecked.Count(b => b);
                bool unexpected = false;
                // At PACKET_NUM or more ticked rows, the deletion runs in packets through
                // FormProgress using the tick array. Below that, a fully ticked grid sends one
                // delete-all command; otherwise ToDeleteArgument turns the ticks into argument
                // strings, each sent as its own delete command.
                if (deleteNum >= FormProgress.PACKET_NUM)
                {
                    //分割削除する場合
                    FormProgress fp = new FormProgress(fc,
                        isChecked,
                        Properties.Resources.FP_DeleteTitle,    //計測値削除中
                        Properties.Resources.FP_DeleteDetail);  //しばらくお待ちください
                    fp.ShowDialog();
                    unexpected = !fp.ExecuteResult;
                }
                else
                {
                    //いっぺんに削除する場合
                    if (isChecked.All(b => b))
                    {
                        fc.cmd.DeleteUserMeasurant();
                    }
                    else
                    {
                        //まとめて削除
                        string[] deleteArgs = UTM.Command.ToDeleteArgument(isChecked);
                        foreach (string n in deleteArgs)
                        {
                            fc.cmd.DeleteUserMeasurant(n);
                        }
                    }

                    //タイムアウトしたら閉じる
                    if (fc.cmd.comPort.IsTimeouted)
                        FormConnect.ErrorDialog_TimeOut();
                }
                // Checked after either path; a timeout ends the session by closing the form.
                if (fc.cmd.comPort.IsTimeouted)
                {
                    Close();
                    return;
                }

                // The cached count is reduced by the deleted rows instead of being re-queried; for
                // example, 30 cached minus 5 deleted leaves 25.
                MessurantNum = (unexpected ? -1 : MessurantNum - deleteNum);
                // The user already confirmed any memo loss, so the reload runs without prompting
                // again.
                enableToDeleteMemo = true;
                LoadUserMeasurant();
                enableToDeleteMemo = false;
            }
            else
            {
                FormConnect.WarningDialog_SelectNoData();
            }
            // Restores the cursor set at the start; the early returns above leave before reaching
            // this line.
            Cursor = Cursors.Default;
        }

        /// <summary>
        /// 各種コンポーネントを有効化
        /// </summary>
        private void EnableAllComponent()
        {
            // Counterpart of DisableAllComponent; it restores the same six controls.
            buttonDelete.Enabled = true;
            buttonUpdate.Enabled = true;
            buttonSave.Enabled = true;
            checkBoxAll.Enabled = true;
            checkBoxDeleteBySaving.Enabled = true;
            ControlBox = true;
        }

        /// <summary>
        /// 各種コンポーネントを無効化
        /// </summary>
        private void DisableAllComponent()
        {
            // Hiding the control box keeps the user from closing the form in the middle of a
            // device transfer.
            buttonDelete.Enabled = false;
            buttonUpdate.Enabled = false;
            buttonSave.Enabled = false;
            checkBoxAll.Enabled = false;
            checkBoxDeleteBySaving.Enabled = false;
            ControlBox = false;
        }

        #region 遅いので時間短縮したい処理 試作品　関係
        /// <summary>
        /// 全選択するかしないかでチェックする
        /// </summary>
        private void checkBoxAll_CheckedChanged(object sender, EventArgs e)
        {
            // Sets every row's tick to the checkbox state, wrapped so the grid does not resize on
            // each cell change.
            ChangeDgvValue(delegate ()
            {
                foreach (DataGridViewRow row in dataGridViewMeasurant.Rows)
                {
                    row.Cells[0].Value = checkBoxAll.Checked;
                }
            });
        }

        /// <summary>
        /// Dgvの何かを変更する場合、車輪の再発明ぽいことしないと遅くなるようなので共通化
        /// 
        /// 列の自動リサイズをしないのでユーザが任意でデフォルト時より広い場合並び替え時にサイズ戻る
        /// 
        /// </summary>
        /// <remarks>
        /// ダウンロードのheaderMode設定でも不可
        /// </remarks>
        private void ChangeDgvValue(Action myAct)
        {
            // Header height auto-sizing and column 0 auto-sizing are switched off while myAct
            // runs, then restored to AutoSize and AllCells.
            Cursor = Cursors.WaitCursor;

            //なぜかサイズ变更モードがAllCells -> Noneが一番効く
            dataGridViewMeasurant.ColumnHeadersHeightSizeMode =
                    DataGridViewColumnHeadersHeightSizeMode.DisableResizing;
            dataGridViewMeasurant.Columns[0].AutoSizeMode =
                    DataGridViewAutoSizeColumnMode.None;

            //実際の処理を実行
            myAct();

            dataGridViewMeasurant.ColumnHeadersHeightSizeMode =
                    DataGridViewColumnHeadersHeightSizeMode.AutoSize;
            dataGridViewMeasurant.Columns[0].AutoSizeMode =
                    DataGridViewAutoSizeColumnMode.AllCells;

            Cursor = Cursors.Default;
        }
        #endregion

        #region Designer領域
        private System.ComponentModel.IContainer components;

        /// <summary>
        /// Clean up any resources being used.
        /// </summary>
        /// <param name="disposing">true if managed resources should be disposed; otherwise, false.</param>
        protected override void Dispose(bool disposing)
        {
            // Releases the components container only on an explicit Dispose, then lets the base
            // Form dispose its controls.
            if (disposing && (components != null))
            {
                components.Dispose();
            }
            base.Dispose(disposing);
        }

        /// <summary>
        /// Windows Form Designer generated code.
        /// </summary>
        private void InitializeComponent()
        {
            System.ComponentModel.ComponentResourceManager resources = new System.ComponentModel.ComponentResourceManager(typeof(FormList));
            this.dataGridViewMeasurant = new System.Windows.Forms.DataGridView();
            this.ColumnDowmload = new System.Windows.Forms.DataGridViewCheckBoxColumn();
            this.ColumnMeasurant = new System.Windows.Forms.DataGridViewTextBoxColumn();
            this.ColumnVelocity = new System.Windows.Forms.DataGridViewTextBoxColumn();
            this.ColumnDate = new System.Windows.Forms.DataGridViewTextBoxColumn();
            this.ColumnMemo = new System.Windows.Forms.DataGridViewTextBoxColumn();
            this.buttonSave = new System.Windows.Forms.Button();
            this.buttonDelete = new System.Windows.Forms.Button();
            this.buttonUpdate = new System.Windows.Forms.Button();
            this.saveFileDialogList = new System.Windows.Forms.SaveFileDialog();
            this.checkBoxDeleteBySaving = new System.Windows.Forms.CheckBox();
            this.checkBoxAll = new System.Windows.Forms.CheckBox();
            ((System.ComponentModel.ISupportInitialize)(this.dataGridViewMeasurant)).BeginInit();
            this.SuspendLayout();
            // 
            // dataGridViewMeasurant
            // 
            this.dataGridViewMeasurant.AllowUserToAddRows = false;
            this.dataGridViewMeasurant.AllowUserToDeleteRows = false;
            this.dataGridViewMeasurant.AllowUserToResizeColumns = false;
            this.dataGridViewMeasurant.AllowUserToResizeRows = false;
            this.dataGridViewMeasurant.ColumnHeadersHeightSizeMode = System.Windows.Forms.DataGridViewColumnHeadersHeightSizeMode.AutoSize;
            this.dataGridViewMeasurant.Columns.AddRange(new System.Windows.Forms.DataGridViewColumn[] {
            this.ColumnDowmload,
            this.ColumnMeasurant,
            this.ColumnVelocity,
            this.ColumnDate,
            this.ColumnMemo});
            this.dataGridViewMeasurant.Location = new System.Drawing.Point(12, 12);
            this.dataGridViewMeasurant.Name = "dataGridViewMeasurant";
            this.dataGridViewMeasurant.RowTemplate.Height = 24;
            this.dataGridViewMeasurant.Size = new System.Drawing.Size(818, 284);
            this.dataGridViewMeasurant.TabIndex = 0;
            // 
            // ColumnDowmload
            // 
            this.ColumnDowmload.AutoSizeMode = System.Windows.Forms.DataGridViewAutoSizeColumnMode.AllCells;
            this.ColumnDowmload.Frozen = true;
            this.ColumnDowmload.HeaderText = "";
            this.ColumnDowmload.Name = "ColumnDowmload";
            this.ColumnDowmload.Width = 5;
            // 
            // ColumnMeasurant
            // 
            this.ColumnMeasurant.AutoSizeMode = System.Windows.Forms.DataGridViewAutoSizeColumnMode.AllCells;
            this.ColumnMeasurant.Frozen = true;
            this.ColumnMeasurant.HeaderText = "厚さ";
            this.ColumnMeasurant.Name = "ColumnMeasurant";
            this.ColumnMeasurant.ReadOnly = true;
            this.ColumnMeasurant.SortMode = System.Windows.Forms.DataGridViewColumnSortMode.NotSortable;
            this.ColumnMeasurant.Width = 38;
            // 
            // ColumnVelocity
            // 
            this.ColumnVelocity.AutoSizeMode = System.Windows.Forms.DataGridViewAutoSizeColumnMode.AllCells;
            this.ColumnVelocity.Frozen = true;
            this.ColumnVelocity.HeaderText = "音速";
            this.ColumnVelocity.Name = "ColumnVelocity";
            this.ColumnVelocity.ReadOnly = true;
            this.ColumnVelocity.SortMode = System.Windows.Forms.DataGridViewColumnSortMode.NotSortable;
            this.ColumnVelocity.Width = 43;
            // 
            // ColumnDate
            // 
            this.ColumnDate.AutoSizeMode = System.Windows.Forms.DataGridViewAutoSizeColumnMode.AllCells;
            this.ColumnDate.Frozen = true;
            this.ColumnDate.HeaderText = "時刻";
            this.ColumnDate.Name = "ColumnDate";
            this.ColumnDate.ReadOnly = true;
            this.ColumnDate.SortMode = System.Windows.Forms.DataGridViewColumnSortMode.NotSortable;
            this.ColumnDate.Width = 43;
            // 
            // ColumnMemo
            // 
            this.ColumnMemo.AutoSizeMode = System.Windows.Forms.DataGridViewAutoSizeColumnMode.None;
            this.ColumnMemo.Frozen = true;
            this.ColumnMemo.HeaderText = "メモ";
            this.ColumnMemo.Name = "ColumnMemo";
            this.ColumnMemo.SortMode = System.Windows.Forms.DataGridViewColumnSortMode.NotSortable;
            this.ColumnMemo.Width = 646;
            // 
            // buttonSave
            // 
            this.buttonSave.Font = new System.Drawing.Font("MS UI Gothic", 16.2F);
            this.buttonSave.Location = new System.Drawing.Point(12, 302);
            this.buttonSave.Name = "buttonSave";
            this.buttonSave.Size = new System.Drawing.Size(200, 60);
            this.buttonSave.TabIndex = 1;
            this.buttonSave.Text = "保存(&S)";
            this.buttonSave.UseVisualStyleBackColor = true;
            this.buttonSave.Click += new System.EventHandler(this.buttonSave_Click);
            // 
            // buttonDelete
            // 
            this.buttonDelete.Font = new System.Drawing.Font("MS UI Gothic", 16.2F);
            this.buttonDelete.Location = new System.Drawing.Point(218, 302);
            this.buttonDelete.Name = "buttonDelete";
            this.buttonDelete.Size = new System.Drawing.Size(200, 60);
            this.buttonDelete.TabIndex = 2;
            this.buttonDelete.Text = "削除(&D)";
            this.buttonDelete.UseVisualStyleBackColor = true;
            this.buttonDelete.Click += new System.EventHandler(this.buttonDelete_Click);
            // 
            // buttonUpdate
            // 
            this.buttonUpdate.Font = new System.Drawing.Font("MS UI Gothic", 16.2F);
            this.buttonUpdate.Location = new System.Drawing.Point(424, 302);
            this.buttonUpdate.Name = "buttonUpdate";
            this.buttonUpdate.Size = new System.Drawing.Size(200, 60);
            this.buttonUpdate.TabIndex = 3;
            this.buttonUpdate.Text = "更新(&U)";
            this.buttonUpdate.UseVisualStyleBackColor = true;
            this.buttonUpdate.Click += new System.EventHandler(this.buttonUpdate_Click);
            // 
            // saveFileDialogList
            // 
            this.saveFileDialogList.DefaultExt = "csv";
            this.saveFileDialogList.Filter = "CSV File|*.csv";
            this.saveFileDialogList.FileOk += new System.ComponentModel.CancelEventHandler(this.saveFileDialogList_FileOk);
            // 
            // checkBoxDeleteBySaving
            // 
            this.checkBoxDeleteBySaving.AutoSize = true;
            this.checkBoxDeleteBySaving.Font = new System.Drawing.Font("MS UI Gothic", 12F);
            this.checkBoxDeleteBySaving.Location = new System.Drawing.Point(12, 368);
            this.checkBoxDeleteBySaving.Name = "checkBoxDeleteBySaving";
            this.checkBoxDeleteBySaving.Size = new System.Drawing.Size(273, 24);
            this.checkBoxDeleteBySaving.TabIndex = 4;
            this.checkBoxDeleteBySaving.Text = "保存と同時にデータを削除する";
            this.checkBoxDeleteBySaving.UseVisualStyleBackColor = true;
            // 
            // checkBoxAll
            // 
            this.checkBoxAll.AutoSize = true;
            this.checkBoxAll.Checked = true;
            this.checkBoxAll.CheckState = System.Windows.Forms.CheckState.Checked;
            this.checkBoxAll.Font = new System.Drawing.Font("MS UI Gothic", 12F);
            this.checkBoxAll.Location = new System.Drawing.Point(424, 368);
            this.checkBoxAll.Name = "checkBoxAll";
            this.checkBoxAll.Size = new System.Drawing.Size(196, 24);
            this.checkBoxAll.TabIndex = 6;
            this.checkBoxAll.Text = "全選択／全解除(&A)";
            this.checkBoxAll.UseVisualStyleBackColor = true;
            this.checkBoxAll.CheckedChanged += new System.EventHandler(this.checkBoxAll_CheckedChanged);
            // 
            // FormList
            // 
            this.AutoScaleDimensions = new System.Drawing.SizeF(8F, 15F);
            this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.Font;
            this.ClientSize = new System.Drawing.Size(842, 399);
            this.Controls.Add(this.checkBoxAll);
            this.Controls.Add(this.checkBoxDeleteBySaving);
            this.Controls.Add(this.buttonUpdate);
            this.Controls.Add(this.buttonDelete);
            this.Controls.Add(this.buttonSave);
            this.Controls.Add(this.dataGridViewMeasurant);
            this.FormBorderStyle = System.Windows.Forms.FormBorderStyle.FixedDialog;
            this.Icon = ((System.Drawing.Icon)(resources.GetObject("$this.Icon")));
            this.MaximizeBox = false;
            this.Name = "FormList";
            this.Text = "保存データ一覧";
            this.FormClosing += new System.Windows.Forms.FormClosingEventHandler(this.FormList_FormClosing);
            this.Load += new System.EventHandler(this.FormList_Load);
            ((System.ComponentModel.ISupportInitialize)(this.dataGridViewMeasurant)).EndInit();
            this.ResumeLayout(false);
            this.PerformLayout();

        }

        private System.Windows.Forms.DataGridView dataGridViewMeasurant;
        private System.Windows.Forms.Button buttonSave;
        private System.Windows.Forms.Button buttonDelete;
        private System.Windows.Forms.Button buttonUpdate;
        private System.Windows.Forms.SaveFileDialog saveFileDialogList;
        private System.Windows.Forms.CheckBox checkBoxDeleteBySaving;
        private System.Windows.Forms.CheckBox checkBoxAll;
        /// <summary>
        /// Tick column at index 0, read by Utility.GetBools and row.Cells[0].
        /// </summary>
        private System.Windows.Forms.DataGridViewCheckBoxColumn ColumnDowmload;
        private System.Windows.Forms.DataGridViewTextBoxColumn ColumnMeasurant;
        private System.Windows.Forms.DataGridViewTextBoxColumn ColumnVelocity;
        private System.Windows.Forms.DataGridViewTextBoxColumn ColumnDate;
        /// <summary>
        /// Last column, which ConfirmDeleteMemo and AllMemoIsSaved read as the memo through
        /// Cells[Count - 1].
        /// </summary>
        private System.Windows.Forms.DataGridViewTextBoxColumn ColumnMemo;
        #endregion
    }
}
