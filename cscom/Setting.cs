/*
 * Holds serial line parameters and protocol text settings, and turns them into a SerialPort or
 * moves them to and from an XML file. The parameterless constructor fills defaults. The path
 * constructor deserializes a file in the ENCODING code page into a temporary instance, copies each
 * property across, and turns escape sequences in Separater and NewLine back into control
 * characters. Save does the reverse and escapes those two strings only while it serializes.
 * SerialPort builds a fresh port from the current values.
 */
using System;
using System.Globalization;
using System.IO;
using System.IO.Ports;
using System.Text;
using System.Xml.Serialization;

namespace cscom
{
    /// <summary>
    /// 設定ファイルを上げ下げするやつ
    /// </summary>
    [Serializable()]
    public class Setting
    {
        /// 名前
        public string PortName { get; set; }
        /// ボーレート; 通俗的に言う通信速度
        public int BaudRate { get; set; }
        /// データビット + Parityと合わせて受け取りの精度。チェック等。
        public int DataBits { get; set; }
        /// Parity Securityみたいな時に利用
        public Parity Parity { get; set; }
        /// ストップビット
        public StopBits Stopbits { get; set; }
        /// 再実行回数
        public uint RetryMax { get; set; }
        /// 待つ時間。書いて、読んで、帰ってくるのを待つ時間。
        public int MajorInterval { get; set; }
        /// 待つ時間。書いて、読むのはこっち
        public int MinorInterval { get; set; }
        /// プロトコル名
        public string Protocol { get; set; }
        /// セパレータ; プロトコル上で利用される
        public string Separater { get; set; }
        /// カレントセッションの末尾文字列
        public string NewLine { get; set; }

        /// <summary>
        /// 設置
        /// </summary>
        public Setting()
        {
            RetryMax = 3;
            MajorInterval = 1000;
            MinorInterval = 250;
            Stopbits = StopBits.One;

            PortName = "COM1";
            BaudRate = 38400;
            DataBits = 8;
            Parity = Parity.None;

            Protocol = "UTM";
            Separater = "\t";
            NewLine = "\n";
        }

        /// <summary>
        /// 設置
        /// </summary>
        /// <param name="path">格納先フルパス</param>
        public Setting(string path)
        {
            // When the file is missing nothing is assigned, so strings stay null and numbers zero
            // instead of taking the defaults of the parameterless constructor.
            if (File.Exists(path))
            {
                XmlSerializer xs = new XmlSerializer(typeof(Setting));

                try
                {
                    using (StreamReader sr = new StreamReader(path, Encoding.GetEncoding(ENCODING)))
                    {
                        // XmlSerializer builds the temporary instance through the parameterless
                        // constructor, so elements absent from the file keep those defaults.
                        var set = (Setting)xs.Deserialize(sr);
                        BaudRate = set.BaudRate;
                        DataBits = set.DataBits;
                        MajorInterval = set.MajorInterval;
                        MinorInterval = set.MinorInterval;
                        Parity = set.Parity;
                        PortName = set.PortName;
                        Protocol = set.Protocol;
                        RetryMax = set.RetryMax;
                        Stopbits = set.Stopbits;

                        // The file stores these two strings escaped, so that whitespace and
                        // control characters survive the XML round trip.
                        Separater = ConvertEscapeString4Reading(set.Separater);
                        NewLine = ConvertEscapeString4Reading(set.NewLine);
                    }
                }
                catch (Exception ex)
                {
                    System.Console.Error.WriteLine(ex.Message);
                    // The message goes to standard error and the exception is rethrown unchanged,
                    // so callers still see the failure.
                    throw;
                }
            }
        }

        /// <summary>
        /// 制御文字を置き換える
        /// </summary>
        private static string ConvertEscapeString4Reading(string s)
        {
            // Each two-character escape maps to one character; for example, the stored text \r\n
            // becomes CR LF.
            s = s.Replace("\\n", "\n");
            s = s.Replace("\\t", "\t");
            s = s.Replace("\\f", "\f");
            s = s.Replace("\\b", "\b");
            s = s.Replace("\\a", "\a");
            s = s.Replace("\\r", "\r");
            s = s.Replace("\\0", "\0");
            s = s.Replace("\\s", " ");
            // A \x form is decoded only when it starts the string and the rest parses as one hex
            // byte. Thus \x03 gives the single character U+0003, while text that does not parse is
            // returned as it stands.
            if (s.StartsWith("\\x"))
            {
                byte[] sp = new byte[1];
                byte b = 0;
                var ci = new CultureInfo("ja-JP");
                if (byte.TryParse(s.Substring(2), NumberStyles.HexNumber, ci, out b))
                {
                    sp[0] = b;
                    s = Encoding.ASCII.GetString(sp);
                }
            }
            return s;
        }

        /// <summary>
        /// 制御文字列を変換
        /// </summary>
        private static string ConvertEscapeString4Writing(string s)
        {
            s = s.Replace("\n", "\\n");
            s = s.Replace("\t", "\\t");
            s = s.Replace("\f", "\\f");
            s = s.Replace("\b", "\\b");
            s = s.Replace("\a", "\\a");
            s = s.Replace("\r", "\\r");
            s = s.Replace("\0", "\\0");
            s = s.Replace(" ", "\\s");

            var buf = "";
            foreach (var ch in s)
            {
                // After the named escapes, any character below 0x20 or above 0x7F is written as \x
                // plus two hex digits, so a lone U+0003 becomes \x03, while DEL (0x7F) passes
                // through unchanged.
                if (ch < 0x20 || ch > 0x7F)
                {
                    buf += "\\x" + ((byte)ch).ToString("X2");
                }
                else
                {
                    buf += ch.ToString();
                }
            }

            return buf;
        }

        /// <summary>
        /// このインスタンスの設定値に則したSerialPortオブジェクトを生成して返す
        /// </summary>
        /// <returns>ポートクラスインスタンス</returns>
        public SerialPort SerialPort()
        {
            // Returns a new, unopened port on each call. ReadTimeout and WriteTimeout both come
            // from MinorInterval, and NewLine sets the terminator that SerialPort.ReadLine and
            // WriteLine use.
            return new SerialPort()
            {
                Parity = this.Parity,
                StopBits = this.Stopbits,
                PortName = this.PortName,
                BaudRate = this.BaudRate,
                DataBits = this.DataBits,
                ReadTimeout = this.MinorInterval,
                WriteTimeout = this.MinorInterval,
                NewLine = this.NewLine
            };
        }

        /// <summary>
        /// 現行の設定値をファイルに保存する。
        /// SerialPortクラスに依存しない独自のフォーマットでデータを整える
        /// XMLのシリアライズは普通にStreamで読み書きも出来ますよ。そのぶんコード量多いけど、これでいいや。
        /// </summary>
        public void Save(string path)
        {
            XmlSerializer xs = new XmlSerializer(typeof(Setting));
            //書き込むファイルを開く
            try
            {
                using (StreamWriter sw = new StreamWriter(path, false, Encoding.GetEncoding(ENCODING)))
                {
                    var separater = Separater;
                    var newLine = NewLine;
                    // The properties hold their escaped form only while Serialize runs and are
                    // restored afterwards, so the in-memory values keep real control characters.
                    Separater = ConvertEscapeString4Writing(Separater);
                    NewLine = ConvertEscapeString4Writing(NewLine);
                    //シリアル化し、XMLファイルに保存する
                    xs.Serialize(sw, this);
                    Separater = separater;
                    NewLine = newLine;
                }
            }
            catch (Exception ex)
            {
                System.Console.Error.WriteLine(ex.Message);
                throw;
            }
        }

        /// //設定ファイルの文字コード(XMLの内部情報で利用する)
        public const string ENCODING = "shift-jis";
    }
}
