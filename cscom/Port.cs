/*
 * Wraps one serial port in a write, wait, then read cycle driven by a Setting. Each constructor
 * builds the SerialPort from a Setting: the defaults, an XML file, or one the caller supplies. The
 * port stays closed until the first WriteLine opens it. WriteAndRead sends a line, WaitForRead
 * polls the receive buffer in 50 ms steps for up to MinorInterval, and ReadLine returns a line
 * only when bytes are waiting. WaitForRead leaves the elapsed time and a timeout flag in
 * properties for the caller.
 */
using System;
using System.IO;
using System.Diagnostics;
using System.IO.Ports;
using System.Threading;

namespace cscom
{
    /// <summary>
    /// シリアルポートラッパ
    /// 向かってくるコマンドや条件により、きりもりする
    /// </summary>
    public class Port : IDisposable
    {
        /// <summary>
        /// プロパティ群
        /// </summary>
        public long PreWorkedTime { get; private set; }
        /// <summary>
        /// Set by WaitForRead only while the port is still open; true when the polling budget ran
        /// out before any byte arrived.
        /// </summary>
        public bool IsTimeouted { get; private set; }

        /// <summary>
        /// フィールド群
        /// </summary>
        private bool _disposed;
        public Setting setting = new Setting();
        public SerialPort port1 = new SerialPort();

        /// <summary>
        /// コンストラクタ
        /// 包括。途中で落としてけっこう。
        /// </summary>
        public Port()
        {
            port1 = setting.SerialPort();
            PreWorkedTime = 0;
        }
        /// <summary>
        /// The settings file must exist; otherwise FileNotFoundException is thrown before any port
        /// is built.
        /// </summary>
        public Port(string path)
        {
            if (File.Exists(path))
            {
                setting = new Setting(path);
                port1 = setting.SerialPort();
            }
            else
            {
                throw new FileNotFoundException();
            }
            PreWorkedTime = 0;
        }
        public Port(Setting set)
        {
            setting = set;
            port1 = set.SerialPort();
            PreWorkedTime = 0;
        }

        /// <summary>
        /// 書いて読む + 格好悪いが、全部インスタンスメソッドで。
        /// 1書き込んで2その返事を待って帰り値で連絡ってサイクル。
        /// 返って来た?形跡に応じて多彩な帰り値を返す
        /// </summary>
        /// <param name="s">送り先に送る文字列</param>
        /// <returns>おっかえりー</returns>
        public string WriteAndRead(string s)
        {
            // Yields an empty string when nothing arrives in time, because ReadLine reads only
            // when bytes are already waiting.
            WriteLine(s);
            WaitForRead();
            return ReadLine();
        }


        public bool WaitForRead()
        {
            // The budget counts sleeps, not real time. With MinorInterval 250 the loop sleeps at
            // most five times (250, 200, 150, 100, 50, then 0 breaks), while the Stopwatch
            // measures the actual elapsed time.
            int dt = setting.MinorInterval;
            Stopwatch sw = new Stopwatch();
            sw.Start();
            while (!HasBytesToRead())
            {
                Thread.Sleep(50);

                dt -= 50;
                // Also stops if the port closes, so the result is false both on timeout and on a
                // lost port.
                if (dt <= 0 ||
                    !this.port1.IsOpen)
                    break;
            }
            sw.Stop();
            PreWorkedTime = sw.ElapsedMilliseconds;
            if (this.port1.IsOpen)
            {
                IsTimeouted = (dt <= 0);
            }

            return dt > 0 && this.port1.IsOpen;
        }

        public bool HasBytesToRead()
        {
            if (this.port1 == null) return false;
            if (!this.port1.IsOpen) return false;

            return (this.port1.BytesToRead != 0);
        }

        public string ReadLine()
        {
            string inbuf = "";
            if (HasBytesToRead())
            {
                // Blocks until the Setting's NewLine terminator arrives or ReadTimeout
                // (MinorInterval) expires, at which point SerialPort throws TimeoutException.
                inbuf = this.port1.ReadLine();
            }

            return inbuf;
        }

        public void WriteLine(string s)
        {
            // Opens lazily on first write; if the configured name is not among the present ports,
            // the port stays closed and the line is dropped without error.
            if (!this.port1.IsOpen)
            {
                this.Open();
            }

            if (this.port1.IsOpen)
            {
                this.port1.WriteLine(s);                
            }
        }

        private void Open()
        {
            foreach (string pn in SerialPort.GetPortNames())
            {
                if (this.port1.PortName == pn)
                {
                    this.port1.Open();
                }
            }
        }

        public void Close()
        {
            if (this.port1.IsOpen)
            {
                this.port1.DiscardInBuffer();
                this.port1.DiscardOutBuffer();
                this.port1.Close();
            }
        }

        public void Dispose()
        {
            Dispose(true);
            GC.SuppressFinalize(this);
        }

        protected virtual void Dispose(bool disposing)
        {
            if (!this._disposed)
            {
                // Only an explicit Dispose closes and releases the port; the finalizer path just
                // marks the object disposed.
                if (disposing)
                {
                    Close();
                    this.port1.Dispose();
                }
            }
            _disposed = true;
        }


        ~Port()
        {
            Dispose(false);
        }

        /// <summary>
        /// ReadByteとして受信バッファから1バイト読み込む
        /// </summary>
        /// <param name="sp">対象としてるシリアルポートインスタンス</param>
        /// <param name="outBuf">受信したバイトを書き込むバッファへの参照</param>
        /// <param name="delimiters">読み込み終了の論理エラーなどに当たるバイト列</param>
        /// <returns>切りがよければ</returns>
        private bool TryReadByte(SerialPort sp, out int outBuf, byte[] delimiters)
        {
            // ReadByte blocks for up to ReadTimeout; the value read is handed back through outBuf
            // whether or not it matches a delimiter.
            outBuf = sp.ReadByte();

            foreach (var b in delimiters)
            {
                if (b == outBuf)
                {
                    return true;
                }
            }
            return false;
        }

        public bool IsOpen()
        {
            return this.port1.IsOpen;
        }
    }

}
