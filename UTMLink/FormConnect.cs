/*
 * Startup form that reads or creates the XML settings file, lists the serial ports and, on
 * connect, opens a UTM.Command on the chosen port and asks the device for its version. If the
 * reply is a valid version, the form hides itself and shows FormList modally with itself as Owner.
 * formSetting, cmd, firmwareVersion and typeNumber are public on that owner. The chosen port name
 * goes into the settings only after a successful version check, and the settings are written to
 * disk when this form closes. Static dialog helpers provide shared message boxes, and
 * mySetting.Save also uses them.
 */
using System;
using System.ComponentModel;
using System.Drawing;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Text;
using System.Text.RegularExpressions;
using System.Windows.Forms;
using cscom;
using UTMLink.Properties;

namespace UTMLink
{
    /// <summary>
    /// UTMに接続をするためのフォーム
    /// </summary>
    /// <remarks>
    /// Load/Close起因で自分を閉じたり別フォームを開いたりするときは、挙動安定化のためForm.Show()を使用しないで、ShowDialogを使う
    /// </remarks>
    public class FormConnect : Form
    {
        /// <summary>
        /// 設定ファイルのパス
        /// </summary>
        private readonly string settingPath = Application.UserAppDataPath + @"\comSetting.xml";

        /// <summary>
        /// 各フォームから使用される設定情報
        /// </summary>
        public mySetting formSetting;

        /// <summary>
        /// UTMのCOMポート接続を管理
        /// </summary>
        public UTM.Command cmd;

        /// <summary>
        /// 製品NOより想定されるUTMの型番
        /// </summary>
        public int typeNumber;

        /// <summary>
        /// USB接続時に使用するCOM設定ツール
        /// </summary>
        private cscom.Setting comSetting = new cscom.Setting();

        private System.ComponentModel.IContainer components;
        private Button buttonConnect;
        private Label label1;
        private ComboBox comboBoxComPort;
        private PictureBox pictureBoxConnect;
        private Button buttonComUpdate;
        private Button buttonVersion;

        /// <summary>
        /// UTMより取得したバージョンおよび製品NO
        /// </summary>
        public string firmwareVersion { get; private set; }

        /// <summary>
        /// 起動時フォーム
        /// </summary>
        public FormConnect()
        {
            InitializeComponent();
        }

        /// <summary>
        /// フォーム起動時の処理
        /// 使用する設定オブジェクトはここで初期化
        /// </summary>
        /// <remarks>
        /// Close ではオブジェクトが破棄される可能性があるためUsingでの使用は非推奨
        /// </remarks>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void FormConnect_Load(object sender, EventArgs e)
        {
            // A settings file that exists but cannot be read goes through mySetting's own reset
            // prompt. If the user declines the reset, the constructor throws and the form closes.
            if (File.Exists(settingPath))
            {
                try
                {
                    formSetting = new mySetting(settingPath);
                }
                catch (Exception ex)
                {
                    ErrorDialog_Exception(ex);
                    // formSetting is still null here because the constructor threw, so
                    // FormConnect_FormClosed skips saving and leaves the file as it is.
                    this.Close();
                    return;
                }
            }
            else
            {
                // On first run the defaults are written at once, so the next start takes the load
                // path above.
                formSetting = new mySetting();
                formSetting.Save(settingPath);
            }
            // Fixed serial parameters, 38400 baud with 8 data bits, no parity and one stop bit.
            // comSetting carries them into every UTM.Command created in buttonConnect_Click.
            comSetting.BaudRate = 38400;
            comSetting.Stopbits = System.IO.Ports.StopBits.One;
            comSetting.DataBits = 8;
            comSetting.Parity = System.IO.Ports.Parity.None;
            // The TextChanged handler is already attached by InitializeComponent. A stored name
            // that fails the pattern therefore triggers the error message and is replaced by the
            // default port.
            comboBoxComPort.Text = formSetting.PortName;
            CheckComPorts();
        }

        /// <summary>
        /// 使用可能なCOMポートを探す
        /// </summary>
        private void CheckComPorts()
        {
            // The list is cleared before refilling, so ports that have disappeared are dropped.
            comboBoxComPort.Items.Clear();
            foreach (string name in System.IO.Ports.SerialPort.GetPortNames())
            {
                comboBoxComPort.Items.Add(name);
            }
        }

        /// <summary>
        /// [COM更新]ボタンが押されたとき、ポート情報を更新する
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void buttonComUpdate_Click(object sender, EventArgs e)
        {
            CheckComPorts();
        }

        /// <summary>
        /// comboBoxComPortが使い物にならないテキストを突っ込んでいたとき
        /// </summary>
        /// <remarks>
        /// 入っていたテキストが表示されなくなるみたいな感じになる可能性があります。
        /// </remarks>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void comboBoxComPort_TextChanged(object sender, EventArgs e)
        {
            // Accepts "COM" followed by zero to three digits, so a bare "COM" passes. It also
            // accepts /dev/ttyS, /dev/ttyUSB or /dev/ttyACM followed by one to three digits. For
            // example, "COM12" passes, while "COM1234" and an empty text both fail.
            Regex rgx = new Regex("^(COM[0-9]{0,3}|/dev/tty(S|USB|ACM)[0-9]{1,3})$");
            if (!rgx.IsMatch(comboBoxComPort.Text))
            {
                MessageBox.Show(Resources.DG_COMInputErrorDetail, Resources.DG_COMInputErrorTitle, MessageBoxButtons.OK, MessageBoxIcon.Stop);
                // Assigning the text raises TextChanged again. The default "COM3" matches the
                // pattern, so this does not repeat.
                comboBoxComPort.Text = mySetting.DEFAULT_PORTNAME;
            }
        }

        /// <summary>
        /// 削除確認ダイアログ参照用の処理
        /// </summary>
        /// <returns></returns>
        public static bool YesNoDialog_ConfirmDelete()
        {
            // Returns true only when the user picks Yes. Closing the dialog counts as No.
            return DialogResult.Yes == MessageBox.Show(Resources.DG_DeleteMessurantDetail, Resources.DG_DeleteMessurantTitle, MessageBoxButtons.YesNo, MessageBoxIcon.Question);
        }
        /// <summary>
        /// メモ削除に関するダイアログ
        /// </summary>
        /// <remarks>
        /// 結果をbool値で返す
        /// </remarks>
        /// <returns></returns>
        public static bool YesNoDialog_DeleteMemo()
        {
            return DialogResult.Yes == MessageBox.Show(Resources.DG_DeleteMemoDetail, Resources.DG_DeleteMemoTitle, MessageBoxButtons.YesNo, MessageBoxIcon.Question);
        }
        /// <summary>
        /// 未選択警告を表示する
        /// </summary>
        public static void WarningDialog_SelectNoData()
        {
            MessageBox.Show(Resources.DG_NoSelectionDetail, Resources.DG_NoSelectionTitle, MessageBoxButtons.OK, MessageBoxIcon.Warning);
        }
        /// <summary>
        /// 想定外受信に関するエラーダイアログ
        /// </summary>
        public static void ErrorDialog_ReceiveUnexpectedData()
        {
            MessageBox.Show(Resources.DG_ReceiveFormatErrorDetail, Resources.DG_ReceiveFormatErrorTitle, MessageBoxButtons.OK, MessageBoxIcon.Stop);
        }

        /// <summary>
        /// タイムアウトに関するエラーダイアログ
        /// </summary>
        public static void ErrorDialog_TimeOut()
        {
            MessageBox.Show(Resources.DG_TimeoutDetail, Resources.DG_TimeoutTitle, MessageBoxButtons.OK, MessageBoxIcon.Stop);
        }

        /// <summary>
        /// 例外に関するエラーダイアログ
        /// </summary>
        /// <param name="ex"></param>
        public static void ErrorDialog_Exception(Exception ex)
        {
            // The message shows the resource text, then the exception's Source and Message, each
            // under its own heading line.
            StringBuilder sb = new StringBuilder();
            sb.AppendLine(Resources.DG_ExceptionDetail);
            sb.AppendLine("[Source]");
            sb.AppendLine(ex.Source);
            sb.AppendLine("[Message]");
            sb.AppendLine(ex.Message);
            MessageBox.Show(sb.ToString(), Resources.DG_ExceptionTitle, MessageBoxButtons.OK, MessageBoxIcon.Stop);
        }

        private void buttonVersion_Click(object sender, EventArgs e)
        {
            Assembly myAssembly = Assembly.GetExecutingAssembly();
            string myText = System.Diagnostics.FileVersionInfo.GetVersionInfo(myAssembly.Location).ToString();
            object[] attributes = myAssembly.GetCustomAttributes(typeof(AssemblyCopyrightAttribute), false);
            myText += Environment.NewLine + ((AssemblyCopyrightAttribute[])attributes)[0].Copyright;
            MessageBox.Show(myText, "Version information", MessageBoxButtons.OK, MessageBoxIcon.Information);
        }

        /// <summary>
        /// UTMに対して通信を試行して
        /// MediaDataを受信して一覧表示形式に読み込む
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void buttonConnect_Click(object sender, EventArgs e)
        {
            // The list is refreshed first, so the check below is made against the ports that are
            // present right now.
            CheckComPorts();
            // The typed text must equal one of the listed port names exactly. Otherwise an error
            // naming the text is shown and nothing is opened.
            if (!comboBoxComPort.Items.Contains(comboBoxComPort.Text))
            {
                MessageBox.Show(string.Format(Resources.DG_COMSelectionErrorDetail, comboBoxComPort.Text), Resources.DG_COMSelectionErrorTitle, MessageBoxButtons.OK, MessageBoxIcon.Stop);
                return;
            }
            comSetting.PortName = comboBoxComPort.Text;
            // The existing Command is reused when it is on the same port. A new one is built the
            // first time or after the port changes.
            if (cmd == null || cmd.comPort.port1.PortName != comSetting.PortName)
            {
                cmd = new UTM.Command(comSetting);
            }

            try
            {
                string version = cmd.GetVersion();
                if (!UTM.Command.IsVersion(version))
                {
                    // An empty reply shows one format message, and any other text that fails
                    // IsVersion shows the other.
                    MessageBox.Show(version == string.Empty ? Resources.DG_FormatErrorDetail1 : Resources.DG_FormatErrorDetail2, Resources.DG_FormatErrorTitle, MessageBoxButtons.OK, MessageBoxIcon.Stop);
                    return ;
                }
                this.firmwareVersion = version; //UTMのバージョンを保持しておく
                // Split breaks at any of the characters in SEPARATOR_CMD, and the first field is
                // parsed as the type number. For example, a leading field of 12 gives typeNumber
                // 12. With no separator, or a non-numeric first field, typeNumber keeps its
                // previous value, which starts at 0.
                if (firmwareVersion.Contains(UTM.Command.SEPARATOR_CMD))
                {
                    int ty = 0;
                    if (Int32.TryParse(firmwareVersion.Split(UTM.Command.SEPARATOR_CMD.ToCharArray())[0], out ty))
                    {
                        this.typeNumber = ty;
                    }
                }
            }
            catch (Exception ex)
            {
                // Any exception from opening or querying the port is shown, and the form stays
                // open. The port name is not stored in that case.
                ErrorDialog_Exception(ex);
                return ;
            }
            // This updates the settings in memory only; FormConnect_FormClosed writes them to the
            // file.
            this.formSetting.PortName = comboBoxComPort.Text;
            LoadFormList();
        }

        /// <summary>
        /// UTM保存済み一覧表示
        /// </summary>
        private void LoadFormList()
        {
            // The form is hidden while the modal list is open and shown again once ShowDialog
            // returns.
            Visible = false;
            new FormList() { Owner = this }.ShowDialog();
            Visible = true;
        }

        /// <summary>
        /// プログラム終了時の終了処理
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void FormConnect_FormClosed(object sender, FormClosedEventArgs e)
        {
            //設定保存
            if (this.formSetting != null)
            {
                // The settings are written on every close, including the chosen port. This is
                // skipped when loading failed.
                this.formSetting.Save(settingPath);
            }
        }

        /// <summary>
        /// cmd is released inside the same branch as the designer container, that is, only when
        /// disposing is true and components is non-null. The base class then releases the controls.
        /// </summary>
        protected override void Dispose(bool disposing)
        {
            if (disposing && (components != null))
            {
                if (cmd != null)
                {
                    cmd.Dispose();
                }
                components.Dispose();
            }
            base.Dispose(disposing);
        }

        /// <summary>
        /// Designer layout. Besides building the controls, it attaches the Click, TextChanged, Load
        /// and FormClosed handlers used above.
        /// </summary>
        private void InitializeComponent()
        {
            ComponentResourceManager resources = new ComponentResourceManager(typeof(FormConnect));
            this.buttonConnect = new Button();
            this.label1 = new Label();
            this.comboBoxComPort = new ComboBox();
            this.pictureBoxConnect = new PictureBox();
            this.buttonComUpdate = new Button();
            this.buttonVersion = new Button();
            ((ISupportInitialize)(this.pictureBoxConnect)).BeginInit();
            this.SuspendLayout();
            // 
            // buttonConnect
            // 
            this.buttonConnect.Font = new Font("MS UI Gothic", 16.2F, FontStyle.Regular, GraphicsUnit.Point, ((byte)(128)));
            this.buttonConnect.Location = new Point(420, 12);
            this.buttonConnect.Name = "buttonConnect";
            this.buttonConnect.Size = new Size(150, 142);
            this.buttonConnect.TabIndex = 0;
            this.buttonConnect.Text = "接続(&C)";
            this.buttonConnect.UseVisualStyleBackColor = true;
            this.buttonConnect.Click += new EventHandler(this.buttonConnect_Click);
            // 
            // label1
            // 
            this.label1.AutoSize = true;
            this.label1.Font = new Font("MS UI Gothic", 16.2F, FontStyle.Regular, GraphicsUnit.Point, ((byte)(128)));
            this.label1.Location = new Point(13, 12);
            this.label1.Margin = new Padding(4, 0, 4, 0);
            this.label1.Name = "label1";
            this.label1.Size = new Size(316, 56);
            this.label1.TabIndex = 3;
            this.label1.Text = "USBにてUTMを接続し\r\n電源スイッチを押してください";
            // 
            // comboBoxComPort
            // 
            this.comboBoxComPort.FormattingEnabled = true;
            this.comboBoxComPort.ImeMode = ImeMode.Disable;
            this.comboBoxComPort.Location = new Point(420, 160);
            this.comboBoxComPort.Name = "comboBoxComPort";
            this.comboBoxComPort.Size = new Size(150, 23);
            this.comboBoxComPort.TabIndex = 4;
            this.comboBoxComPort.TextChanged += new EventHandler(this.comboBoxComPort_TextChanged);
            // 
            // pictureBoxConnect
            // 
            this.pictureBoxConnect.Image = ((Image)(resources.GetObject("pictureBoxConnect.Image")));
            this.pictureBoxConnect.Location = new Point(12, 71);
            this.pictureBoxConnect.Name = "pictureBoxConnect";
            this.pictureBoxConnect.Size = new Size(390, 200);
            this.pictureBoxConnect.SizeMode = PictureBoxSizeMode.Zoom;
            this.pictureBoxConnect.TabIndex = 6;
            this.pictureBoxConnect.TabStop = false;
            // 
            // buttonComUpdate
            // 
            this.buttonComUpdate.Font = new Font("MS UI Gothic", 12F, FontStyle.Regular, GraphicsUnit.Point, ((byte)(128)));
            this.buttonComUpdate.Location = new Point(420, 189);
            this.buttonComUpdate.Name = "buttonComUpdate";
            this.buttonComUpdate.Size = new Size(150, 38);
            this.buttonComUpdate.TabIndex = 7;
            this.buttonComUpdate.Text = "COM更新(&U)";
            this.buttonComUpdate.UseVisualStyleBackColor = true;
            this.buttonComUpdate.Click += new EventHandler(this.buttonComUpdate_Click);
            // 
            // buttonVersion
            // 
            this.buttonVersion.Font = new Font("MS UI Gothic", 12F, FontStyle.Regular, GraphicsUnit.Point, ((byte)(128)));
            this.buttonVersion.Location = new Point(420, 233);
            this.buttonVersion.Name = "buttonVersion";
            this.buttonVersion.Size = new Size(150, 38);
            this.buttonVersion.TabIndex = 8;
            this.buttonVersion.Text = "バージョン(&V)";
            this.buttonVersion.UseVisualStyleBackColor = true;
            this.buttonVersion.Click += new EventHandler(this.buttonVersion_Click);
            // 
            // FormConnect
            // 
            this.AutoScaleDimensions = new SizeF(8F, 15F);
            this.AutoScaleMode = AutoScaleMode.Font;
            this.ClientSize = new Size(582, 290);
            this.Controls.Add(this.buttonVersion);
            this.Controls.Add(this.buttonComUpdate);
            this.Controls.Add(this.pictureBoxConnect);
            this.Controls.Add(this.comboBoxComPort);
            this.Controls.Add(this.label1);
            this.Controls.Add(this.buttonConnect);
            this.FormBorderStyle = FormBorderStyle.FixedDialog;
            this.Icon = ((Icon)(resources.GetObject("$this.Icon")));
            this.MaximizeBox = false;
            this.MinimizeBox = false;
            this.Name = "FormConnect";
            this.Text = "UTM接続ツール";
            this.FormClosed += new FormClosedEventHandler(this.FormConnect_FormClosed);
            this.Load += new EventHandler(this.FormConnect_Load);
            ((ISupportInitialize)(this.pictureBoxConnect)).EndInit();
            this.ResumeLayout(false);
            this.PerformLayout();
        }
    }
}
