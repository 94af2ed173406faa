/*
 * Runs a slow meter job on a BackgroundWorker behind a small modal window: reading every stored
 * measurement from the top until one is flagged as last, or deleting the checked rows in packets.
 * The constructor picks the job and the progress scale, Shown starts the worker, DoWork runs one
 * loop over fc.cmd, ProgressChanged moves the bar on the UI thread, and RunWorkerCompleted records
 * ExecuteResult and closes the window. The window closes with OK whether or not the job succeeded,
 * so callers must read ExecuteResult and Outputs after the dialog returns.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Windows.Forms;

namespace UTMLink
{
    /// <summary>
    /// 進捗画面で行う時間のかかる処理
    /// </summary>
    public enum TIME_CONSUMING_TASK
    {
        LOAD_USER_STORAGE,      // 計測値の取得
        DELETE_USER_STORAGE     // 計測値の削除
    }

    /// <summary>
    /// 時間のかかる処理を別スレッドで行い、進捗を表示するフォーム
    /// </summary>
    /// <remarks>
    /// 処理が終わったら自分で閉じる
    /// </remarks>
    public class FormProgress : Form
    {
        /// <summary>
        /// 一度に扱う計測値の数
        /// DL_USの待ち時間(200msec/件、最低7.5秒)に十分収まる数
        /// </summary>
        public static readonly int PACKET_NUM = 20;

        /// <summary>
        /// 受信した計測値(RD_USの返戻値、計測値ごと)
        /// </summary>
        public string[] Outputs { get; private set; }

        /// <summary>
        /// 想定外の受信やタイムアウトがなければtrue
        /// </summary>
        public bool ExecuteResult { get; private set; }

        private FormConnect fc;
        private string[] deleteArgs;
        private TIME_CONSUMING_TASK task;

        /// <summary>
        /// 選択された計測値を削除する
        /// </summary>
        public FormProgress(FormConnect fc, bool[] isChecked, string title, string detail)
            : this(fc, isChecked, title, detail, TIME_CONSUMING_TASK.DELETE_USER_STORAGE, 0)
        {
        }

        /// <summary>
        /// taskを行う
        /// </summary>
        /// <param name="num">読み取る件数の見込み。不明なら0以下(削除では選択から数える)</param>
        public FormProgress(FormConnect fc, bool[] isChecked, string title, string detail, TIME_CONSUMING_TASK task, int num)
        {
            InitializeComponent();
            this.fc = fc;
            this.task = task;
            if (task == TIME_CONSUMING_TASK.DELETE_USER_STORAGE)
            {
                // When deleting, the bar counts packets, not rows, so num is replaced: rows 1 to
                // 43 checked with PACKET_NUM 20 give "41,43", "21,40" and "1,20", a maximum of 3.
                // isChecked must not be null here, since Length is read from the result.
                deleteArgs = UTM.Command.ToDeleteArgument(isChecked, PACKET_NUM);
                num = deleteArgs.Length;
            }
            this.Text = title;
            this.labelDetail.Text = detail;
            // Zero or less, including a delete with nothing checked, gives no known total, so the
            // bar runs as a marquee.
            if (num > 0)
            {
                progressBar.Maximum = num;
            }
            else
            {
                progressBar.Style = ProgressBarStyle.Marquee;
            }
        }

        private void FormProgress_Shown(object sender, EventArgs e)
        {
            backgroundWorker.RunWorkerAsync();
        }

        private void backgroundWorker_DoWork(object sender, DoWorkEventArgs e)
        {
            List<string> outputs = new List<string>();
            try
            {
                e.Result = (task == TIME_CONSUMING_TASK.LOAD_USER_STORAGE) ? LoadUserStorage(outputs) : DeleteUserStorage();
            }
            finally
            {
                // The finally publishes whatever was read even when a Command call throws part
                // way; a delete leaves Outputs empty.
                Outputs = outputs.ToArray();
            }
        }

        /// <summary>
        /// 先頭から最後の計測値までを読み取る
        /// </summary>
        private bool LoadUserStorage(List<string> outputs)
        {
            fc.cmd.MoveTopUserMeasurant();
            string rcv;
            // Ends after the answer flagged as last; IsLastUserMessurant throws on a flag such as
            // 01, and that exception fails the job through e.Error.
            do
            {
                rcv = fc.cmd.GetUserMeasurant();
                if (rcv == "")
                {
                    return false;
                }
                outputs.Add(rcv);
                backgroundWorker.ReportProgress(outputs.Count);
            }
            while (!UTM.Command.IsLastUserMessurant(rcv));
            return true;
        }

        /// <summary>
        /// 選択された計測値をPACKET_NUM件ずつ後ろから削除する
        /// </summary>
        private bool DeleteUserStorage()
        {
            // Packets run from the highest rows down, so removing one never shifts the row numbers
            // of packets still to send.
            for (int i = 0; i < deleteArgs.Length; i++)
            {
                string ret = fc.cmd.DeleteUserMeasurant(deleteArgs[i]);
                // Stops at the first empty answer or timeout; packets already sent stay deleted on
                // the meter.
                if (string.IsNullOrEmpty(ret) || fc.cmd.comPort.IsTimeouted)
                {
                    return false;
                }
                backgroundWorker.ReportProgress(i + 1);
            }
            return true;
        }

        private void backgroundWorker_ProgressChanged(object sender, ProgressChangedEventArgs e)
        {
            if (progressBar.Style != ProgressBarStyle.Marquee)
            {
                // A load can exceed the estimated num; raising Maximum first keeps Value in range,
                // which would otherwise throw. With num 40, the 41st report lifts Maximum to 41.
                progressBar.Maximum = Math.Max(progressBar.Maximum, e.ProgressPercentage);
                progressBar.Value = e.ProgressPercentage;
            }
        }

        private void backgroundWorker_RunWorkerCompleted(object sender, RunWorkerCompletedEventArgs e)
        {
            // e.Result is read only when e.Error is null, because reading Result after a thrown
            // exception throws again.
            ExecuteResult = (e.Error == null && (bool)e.Result);
            // すぐ終わった処理でもモーダルループを抜けるよう、Close()でなくDialogResultで閉じる(Mono)
            DialogResult = DialogResult.OK;
        }

        #region Designer領域
        private System.ComponentModel.IContainer components = null;

        protected override void Dispose(bool disposing)
        {
            if (disposing && (components != null))
            {
                components.Dispose();
            }
            base.Dispose(disposing);
        }

        private void InitializeComponent()
        {
            this.labelDetail = new System.Windows.Forms.Label();
            this.progressBar = new System.Windows.Forms.ProgressBar();
            this.backgroundWorker = new System.ComponentModel.BackgroundWorker();
            this.SuspendLayout();
            // 
            // labelDetail
            // 
            this.labelDetail.AutoSize = true;
            this.labelDetail.Font = new System.Drawing.Font("MS UI Gothic", 12F);
            this.labelDetail.Location = new System.Drawing.Point(12, 12);
            this.labelDetail.Name = "labelDetail";
            this.labelDetail.Size = new System.Drawing.Size(0, 20);
            this.labelDetail.TabIndex = 0;
            // 
            // progressBar
            // 
            this.progressBar.Location = new System.Drawing.Point(12, 44);
            this.progressBar.Name = "progressBar";
            this.progressBar.Size = new System.Drawing.Size(376, 23);
            this.progressBar.TabIndex = 1;
            // 
            // backgroundWorker
            // 
            this.backgroundWorker.WorkerReportsProgress = true;
            this.backgroundWorker.DoWork += new System.ComponentModel.DoWorkEventHandler(this.backgroundWorker_DoWork);
            this.backgroundWorker.ProgressChanged += new System.ComponentModel.ProgressChangedEventHandler(this.backgroundWorker_ProgressChanged);
            this.backgroundWorker.RunWorkerCompleted += new System.ComponentModel.RunWorkerCompletedEventHandler(this.backgroundWorker_RunWorkerCompleted);
            // 
            // FormProgress
            // 
            this.AutoScaleDimensions = new System.Drawing.SizeF(8F, 15F);
            this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.Font;
            this.ClientSize = new System.Drawing.Size(400, 100);
            this.ControlBox = false;
            this.Controls.Add(this.progressBar);
            this.Controls.Add(this.labelDetail);
            this.FormBorderStyle = System.Windows.Forms.FormBorderStyle.FixedDialog;
            this.Name = "FormProgress";
            this.ShowInTaskbar = false;
            this.StartPosition = System.Windows.Forms.FormStartPosition.CenterParent;
            this.Shown += new System.EventHandler(this.FormProgress_Shown);
            this.ResumeLayout(false);
            this.PerformLayout();
        }

        private System.Windows.Forms.Label labelDetail;
        private System.Windows.Forms.ProgressBar progressBar;
        private System.ComponentModel.BackgroundWorker backgroundWorker;
        #endregion
    }
}
