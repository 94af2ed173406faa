/*
 * Application settings, the serial port name and an output folder, are kept in an XML file read
 * and written by XmlSerializer with the encoding named in ENCODING. The path constructor copies
 * the fields from a deserialized instance. When reading fails, it lets the user delete the file
 * and keep the defaults, or abort with an exception. Save reports write failures in a dialog
 * instead of throwing.
 */
using System;
using System.Text;
using System.IO;
using System.Xml.Serialization;
using System.Windows.Forms;
using UTMLink.Properties;

namespace UTMLink
{
    /// <summary>
    /// 初期化時に使用する設定情報で、
    /// xmlシリアライズ可能な型かどうか判定するためにMarkされている属性です
    /// </summary>
    [Serializable()]
    public class mySetting
    {
        /// <summary>
        /// 設定ファイルのエンコード情報です。
        /// 使用した環境で保持されている文字コードに変更してください。
        /// </summary>
        public readonly string ENCODING = "shift-jis";

        /// <summary>
        /// UTM接続用のポート情報です
        /// </summary>
        public string PortName = DEFAULT_PORTNAME;

        /// <summary>
        /// UTM接続用のデフォルトポート名です
        /// </summary>
        public readonly static string DEFAULT_PORTNAME = "COM3";

        /// <summary>
        /// FileOutput用のパスです
        /// </summary>
        public string SavePath = System.Environment.GetFolderPath(System.Environment.SpecialFolder.Personal);

        /// <summary>
        /// デフォルトコンストラクタ
        /// </summary>
        public mySetting()
        {
            // XmlSerializer needs this public parameterless constructor to create instances while
            // deserializing.
            this.SavePath = System.Environment.GetFolderPath(System.Environment.SpecialFolder.Personal);
        }

        /// <summary>
        /// 指定パス(SettingPath)から設定情報を読みこみます。
        /// 読み込みに失敗した場合は初期化するか確認します。
        /// </summary>
        /// <param name="path"></param>
        public mySetting(string path)
        {
            // A missing file throws FileNotFoundException. FormConnect_Load checks for the file
            // before calling this constructor.
            if (File.Exists(path))
            {
                XmlSerializer serializer = new XmlSerializer(typeof(mySetting));
                try
                {
                    // Reading uses the same ENCODING as Save, so files written by Save are read
                    // back with the same encoding.
                    using (StreamReader sr = new StreamReader(path, System.Text.Encoding.GetEncoding(ENCODING)))
                    {
                        // Only PortName and SavePath are copied. ENCODING is readonly, so
                        // XmlSerializer neither writes nor reads it.
                        mySetting set = (mySetting)serializer.Deserialize(sr);
                        this.PortName = set.PortName;
                        this.SavePath = set.SavePath;
                    }
                }
                catch (Exception e)
                {
                    MessageBox.Show(e.Message);
                    // Yes deletes the file and keeps the defaults, so the object is still built.
                    // No throws TypeLoadException, which FormConnect_Load catches before closing
                    // the form.
                    if (MessageBox.Show(Resources.DG_ConfirmInitializeSettingDetail, Resources.DG_ConfirmInitializeSettingTitle, MessageBoxButtons.YesNo, MessageBoxIcon.Warning) == DialogResult.Yes)
                    {
                        File.Delete(path);
                        this.SavePath = System.Environment.GetFolderPath(System.Environment.SpecialFolder.Personal);
                    }
                    else
                    {
                        throw new TypeLoadException();
                    }
                }
            }
            else
            {
                throw new FileNotFoundException();
            }
        }

        /// <summary>
        /// ENODINGを元にEncodingを返す
        /// </summary>
        /// <returns></returns>
        public Encoding GetEncoding()
        {
            return Encoding.GetEncoding(this.ENCODING);
        }


        /// <summary>
        /// XMLに出力します。
        /// </summary>
        /// <param name="path"></param>
        public void Save(string path)
        {
            XmlSerializer serializer = new XmlSerializer(typeof(mySetting));
            try
            {
                // Passing false overwrites any existing file rather than appending to it.
                using (StreamWriter sw = new StreamWriter(path, false, Encoding.GetEncoding(this.ENCODING)))
                {
                    serializer.Serialize(sw, this);
                }
            }
            catch (Exception e)
            {
                // Errors are only shown, so the caller cannot tell whether the file was written.
                FormConnect.ErrorDialog_Exception(e);
            }
        }

    }
}
