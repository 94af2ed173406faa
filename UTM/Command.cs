/*
 * Drives a UTM device through the port held in comPort. Every query goes through GetData, which
 * writes a text command with comPort.WriteAndRead and keeps only the reply text after its first
 * space; GetData(wait, cmd) temporarily raises the port's MinorInterval for slow commands.
 * Higher-level calls parse these replies into versions, clock times, AD readings and 16-byte
 * EEPROM blocks, and scan the user storage area (32-byte records from 0x0100) to find and count
 * stored measurements. Static helpers build records for writing back (24 data bytes plus a CRC-16
 * header, split into two SV_EEP argument lines), turn selection flags into descending DL_US index
 * ranges, and format thickness and sound velocity by unit or model number. The instance owns the
 * port and releases it through Dispose.
 */
using System;
using System.Collections.Generic;
using System.Text.RegularExpressions;
using System.Linq;
using System.Globalization;

namespace UTM
{
   /// <summary>
   /// UTMコマンドを操作するクラス
   /// </summary>
   public class Command : IDisposable
   {
      /// <summary>
      /// Port used by every command; the constructors create it and Dispose(true) disposes it, so
      /// it belongs to this instance.
      /// </summary>
      public cscom.Port comPort;

      #region 定数
      public static readonly string SEPARATOR_CMD = " ";
      public static readonly string SEPARATOR_ARG = ",";

      /// <summary>
      /// Size of one user-storage record; GetUserMessurantString writes it as two 16-byte EEPROM
      /// lines.
      /// </summary>
      public static readonly ushort USERMESSURANT_BYTENUM = 32;

      public static readonly ushort EEPROM_SIZE = 32768;
      public static readonly ushort USERAREA_START_ADDRESS = 0x0100;
      /// <summary>
      /// (32768 - 256) / 32 = 1016 record slots between the user area start and the end of the
      /// EEPROM.
      /// </summary>
      public static readonly int USERMESSURANT_MAX = (EEPROM_SIZE - USERAREA_START_ADDRESS)/USERMESSURANT_BYTENUM;

      public static readonly int ADBAT_MIN = 310;
      public static readonly int ADREF_MAX = 531;
      public static readonly int ADREF_MIN = 427;

      public static readonly uint THICKNESS_MIN = 700;
      public static readonly uint THICKNESS_MAX = 25400;

      public static readonly uint SV_MIN = 1000;
      public static readonly uint SV_MAX = 19999;

      public static readonly int RP_MIN = -500;
      public static readonly int RP_MAX = 500;

      public static readonly ushort CRC16POLY = 0xA001;

      /// <summary>
      /// Distinct negative result codes returned by the user-storage scans.
      /// </summary>
      private const int US_READERROR = -1;
      private const int US_OVERFLOW = -2;
      private const int US_TIMEOUT = -3;
      private const int US_ARGUMENTERROR = -4;
      #endregion

      #region インデックス定数
      /// <summary>
      /// Field positions in a comma-separated user-measurement reply; positions 3 and 4 match the
      /// yy/MM/dd date and HH:mm:ss time fields that IsUserMessurant expects.
      /// </summary>
      public static readonly int INDEX_US_MEASURANT = 0;
      public static readonly int INDEX_US_SONICVELOCITY = 2;
      public static readonly int INDEX_US_RP = 1;
      public static readonly int INDEX_US_DATE = 3;
      public static readonly int INDEX_US_TIME = 4;
      #endregion

      #region UTM_UNIT列挙体
      /// <summary>
      /// Display resolution chosen by ReadUnit; ThicknessToString and SonicVelocityToString format
      /// their values by it.
      /// </summary>
      public enum UTM_UNIT
      {
         _0R1MM     // 0.1mm
        ,_0R01MM    // 0.01mm
        ,_0R01INCH  // 0.01inch
      }
      #endregion

      #region コンストラクタ
      public Command()
      {
         comPort = new cscom.Port();
         if(Type.GetType("Mono.Runtime") == null) comPort.port1.DiscardNull = true; // MonoはDiscardNull未実装
      }

      public Command(cscom.Setting setting)
      {
         if(comPort == null || comPort.port1.PortName != setting.PortName)
         {
            comPort = new cscom.Port(setting);
            if(Type.GetType("Mono.Runtime") == null) comPort.port1.DiscardNull = true; // MonoはDiscardNull未実装
         }
         else
         {
            throw new UnauthorizedAccessException();
         }
      }
      #endregion

      #region メソッド
      /// <summary>
      /// The reply body is parsed by GetTypeNumber, IsVersion and GetBuildFromVersion, and an empty
      /// result is what GetAck treats as no answer.
      /// </summary>
      public string GetVersion()
      {
         return GetData("VER");
      }

      /// <summary>
      /// RTCの現在時刻を設定
      /// </summary>
      /// <remarks>
      /// 取得時刻が""だった場合はnullを返戻
      /// </remarks>
      public DateTime? SetRTC()
      {
         // Sends the local time in the same yy/MM/dd,HH:mm:ss layout that _AccessRTC parses back
         // from the reply, using the invariant culture so the separators do not depend on the
         // system locale.
         return _AccessRTC("RTC " + DateTime.Now.ToString("yy/MM/dd,HH:mm:ss", CultureInfo.InvariantCulture));
      }

      /// <summary>
      /// RTCの設定値を取得
      /// </summary>
      /// <remarks>
      /// 取得時刻が""だった場合はnullを返戻
      /// </remarks>
      public DateTime? GetRTC()
      {
         return _AccessRTC("RTC");
      }

      /// <summary>
      /// 単位を読み込む。
      /// </summary>
      /// <returns>単位</returns>
      public UTM_UNIT ReadUnit()
      {
         byte[] dat = ReadEeprom(0x10);
         // The version is queried even when the EEPROM read fails; an empty reply gives a type
         // number of -1, which falls into the 0.1 mm branch.
         int typeNum = GetTypeNumber(GetVersion());

         if(dat == null)
         {
            return UTM_UNIT._0R1MM;
         }
         if(dat.Length < 4)
         {
            return UTM_UNIT._0R1MM;
         }

         // Byte 4 of the 16-byte block at 0x10 selects the unit: zero means metric, where models
         // numbered 200 to 299 use 0.01 mm and all others 0.1 mm; any other value means inch.
         if(dat[4] == 0)
         {
            if(typeNum >= 200 && typeNum < 300)
            {
               return UTM_UNIT._0R01MM;
            }
            return UTM_UNIT._0R1MM;
         }
         return UTM_UNIT._0R01INCH;
      }

      /// <summary>
      /// 指定したアドレスのEEPROM情報を取得する。
      /// </summary>
      /// <param name="address">アドレス。</param>
      /// <returns>EEPROM情報のバイト配列</returns>
      public byte[] ReadEeprom(ushort address)
      {
         // Addresses at or beyond the 32768-byte EEPROM are rejected without contacting the
         // device.
         if(address >= Command.EEPROM_SIZE)
         {
            return null;
         }
         // The address is sent as four uppercase hex digits, e.g. 0x0100 becomes RD_EEP 0100.
         string str = GetData("RD_EEP " + address.ToString("X4"));
         if(str != null)
         {
            if(str.Contains(Command.SEPARATOR_ARG))
            {
               string[] strs = str.Split(Command.SEPARATOR_ARG.ToCharArray());
               // A valid reply has exactly 17 comma-separated fields: the first is skipped and the
               // other 16 are hex bytes. A byte field that fails to parse leaves 0 in its slot
               // rather than failing the read.
               if(strs.Length == 17)
               {
                  byte[] dat = new byte[strs.Length - 1];
                  for(int i = 1;i < strs.Length;i++)
                  {
                     byte tmp = 0;
                     if(Byte.TryParse(strs[i], NumberStyles.HexNumber, null, out tmp))
                     {
                        dat[i - 1] = tmp;
                     }
                  }
                  return dat;
               }
            }
         }
         return null;
      }

      /// <summary>
      /// EEPROMを書き込む。
      /// </summary>
      /// <param name="arg">EEPROM文字列(RD_EEPが返す文字列)。</param>
      /// <returns>書き込みの結果UTMが返す文字列。</returns>
      public string WriteEeprom(string arg)
      {
         // Only an address plus 16 hex byte fields (the layout GetUserMessurantString produces) is
         // sent, with at least 1000 ms allowed for the reply; anything else returns null without
         // contacting the device.
         if(IsSveepArg(arg))
         {
            return GetData(1000, "SV_EEP " + arg);
         }
         return null;
      }

      /// <summary>
      /// ユーザー保存領域から次に書き込むアドレスと計測データ数を取得する。
      /// </summary>
      /// <returns>計測データ数。<br/>
      ///          -1以下の場合は取得に失敗した。
      /// </returns>
      public int GetRafNumberOfUserStorage()
      {
         // ユーザー保存領域の先頭アドレスを取得する
         int startAddress = GetStartOfUserStorage(-1);
         // With no timeout (-1) the scan ends only on a non-0xFF record, a read error or overflow;
         // overflow means no record was found and is reported as zero records.
         if(startAddress == Command.US_OVERFLOW)
         {
            return 0;
         }
         else if(startAddress == Command.US_READERROR)
         {
            return -1;
         }
         ushort address;
         // Any other negative code also reports failure; a found start address is passed on with
         // the default step of one.
         if(startAddress >= 0)
         {
            address = (ushort)startAddress;
         }
         else
         {
            return -1;
         }

         return GetRafNumberOfUserStorage(address);
      }

      /// <summary>
      /// ユーザー保存領域から指定したアドレスの次に書き込むアドレスと計測データ数を取得する。
      /// </summary>
      /// <param name="startAddress">探索を開始するユーザー保存領域のアドレス</param>
      /// <returns>計測データ数。<br/>
      ///          -1以下の場合は取得に失敗した。
      /// </returns>
      public int GetRafNumberOfUserStorage(ushort startAddress)
      {
         return GetRafNumberOfUserStorage(startAddress, 1);
      }

      /// <summary>
      /// ユーザー保存領域から指定したアドレスの次に書き込むアドレスと計測データ数を取得する。
      /// </summary>
      /// <param name="startAddress">探索を開始するユーザー保存領域のアドレス</param>
      /// <param name="num">1つのの計測データをread_eepで取得するアドレスの数</param>
      /// <returns>次に書き込むアドレスと計測データ数。<br/>
      ///          引数の書き込みの書き込みの結果<br/>
      ///          次に書き込むアドレスと計測データ数を調べることに失敗すると-1<br/>
      ///          引数が不正で-4以下
      /// </returns>
      /// <remarks>
      /// RD_EEP {startAddress}を実行して計測データが取得出来るアドレス
      /// （startAddressから32byteごと）を調べて計測データ数を数える。
      /// </remarks>
      public int GetRafNumberOfUserStorage(ushort startAddress, int num)
      {
         byte[] dat;
         int rtnAddress;
         // The first probed address is startAddress + (num + 1) × 32, e.g. start 0x0100 with num 1
         // probes 0x0140. It must stay inside the EEPROM and not fall below the user area,
         // otherwise US_ARGUMENTERROR is returned.
         if(startAddress + ((num + 1) * Command.USERMESSURANT_BYTENUM) < Command.EEPROM_SIZE)
         {
            rtnAddress = startAddress + ((num + 1) * Command.USERMESSURANT_BYTENUM);
            if(rtnAddress < Command.USERAREA_START_ADDRESS || num < 0)
            {
               return Command.US_ARGUMENTERROR;
            }
         }
         else
         {
            return Command.US_ARGUMENTERROR;
         }

         ushort address = (ushort)rtnAddress;
         while(true)
         {
            // Each probe reads 16 bytes; a first byte of 0xFF ends the search, and a failed read
            // aborts with US_READERROR.
            dat = this.ReadEeprom(address);
            if(dat == null)
            {
               return Command.US_READERROR;
            }
            else if(dat[0] == 0xff)
            {
               break;
            }
            // チップによってページのサイズが違うので場合分け
            if(address < 0x0100)
            {
               // A probe that is not empty jumps to a fixed address near the top of the range
               // holding the current address instead of stepping by 32 bytes. Each jump lands in a
               // later range, so at most eight jumps occur before an address at or above 0x6000
               // ends the loop.
               address = 0x01f0;
            }
            else if(address < 0x0200)
            {
               address = 0x03f0;
            }
            else if(address < 0x0400)
            {
               address = 0x07f0;
            }
            else if(address < 0x0800)
            {
               address = 0x0ff0;
            }
            else if(address < 0x1000)
            {
               address = 0x1ff0;
            }
            else if(address < 0x2000)
            {
               address = 0x3ff0;
            }
            else if(address < 0x4000)
            {
               address = 0x5ff0;
            }
            else if(address < 0x6000)
            {
               address = 0x7ff0;
            }
            // アドレスが見つからずにWRITE_EEPROM_ADDRESSが書き込める上限を超えた場合は処理を終了する。
            else
            {
               break;
            }
         }

         // The result is the distance from startAddress in whole 32-byte records, minus one. E.g.
         // start 0x0100 stopping at 0x0140 gives 64 / 32 - 1 = 1, and stopping at 0x03F0 gives 752
         // / 32 - 1 = 22 with integer division.
         return ((address - startAddress) / Command.USERMESSURANT_BYTENUM) - 1;
      }

      /// <summary>
      /// Scans user storage from 0x0100 in 32-byte steps while the first byte read is 0xFF, and
      /// returns the address of the first record whose first byte is not 0xFF. A timeout in
      /// milliseconds is enforced only when it is positive.
      /// </summary>
      public int GetStartOfUserStorage(int timeout)
      {
         ushort address = USERAREA_START_ADDRESS;
         byte[] dat;
         DateTime dateTime = DateTime.Now;
         do
         {
            dat = ReadEeprom(address);
            if(dat == null)
            {
               return Command.US_READERROR;
            }

            address += Command.USERMESSURANT_BYTENUM;
            // Reaching the end of the EEPROM without a match returns US_OVERFLOW; the lower-bound
            // test catches ushort wrap-around.
            if((address >= Command.EEPROM_SIZE) || (address < Command.USERAREA_START_ADDRESS))
            {
               return Command.US_OVERFLOW;
            }

            if(timeout > 0)
            {
               if((DateTime.Now - dateTime).TotalMilliseconds > timeout)
               {
                  return Command.US_TIMEOUT;
               }
            }
         } while(dat[0] == 0xFF);
         // The address was already advanced past the matching record, so one step is taken back;
         // e.g. a match on the first read at 0x0100 returns 0x0100.
         return address - Command.USERMESSURANT_BYTENUM;
      }

      /// <summary>
      /// ユーザー領域のキャッシュをリロードする。
      /// </summary>
      /// <returns></returns>
      public string ReloadUserStorage()
      {
         return GetData("RL_US");
      }

      public static bool IsSveepArg(string arg)
      {
         // The pattern is four hex digits followed by sixteen ",XX" byte fields, checked after
         // upper-casing; this is the line format GetUserMessurantString produces.
         string pattern = "^[0-9A-F]{4}";
         pattern += String.Concat(Enumerable.Repeat<string>(",[0-9A-F]{2}", 0x10));
         pattern += "$";
         Regex regex = new Regex(pattern);
         return regex.IsMatch(arg.ToUpper());
      }

      public static bool IsUserMessurant(string arg)
      {
         // Accepts six digits, an optionally negative 5- or 6-digit field, a 5-digit field, a
         // yy/MM/dd date, an HH:mm:ss time and a two-digit hex field, all comma-separated.
         Regex regex = new Regex("^[0-9]{6},\\-{0,1}[0-9]{5,6},[0-9]{5},[0-9]{2}/[0-9]{2}/[0-9]{2},[0-9]{2}:[0-9]{2}:[0-9]{2},[0-9A-Fa-f]{2}$");
         return regex.IsMatch(arg);
      }

      public static bool IsLastUserMessurant(string arg)
      {
         // The final field must be 20 or 00; any other ending throws, and only 20 returns true.
         if(!arg.EndsWith(",20") && !arg.EndsWith(",00"))
         {
            throw new Exception("Return value error(RD_US):0x" + arg);
         }

         return arg.EndsWith(",20");
      }

      public bool PowerOff()
      {
         // POFFは専用処理なので、SendData()で送る。
         SendData("POFF");
         // The POFF reply is not parsed. The result is whatever WaitForRead reports, and in that
         // case pending input is discarded so it is not mixed into the next command's reply.
         bool isWrite = comPort.WaitForRead();
         if(isWrite)
         {
            comPort.port1.DiscardInBuffer();
         }
         return isWrite;
      }

      private DateTime? _AccessRTC(string cmdtxt)
      {
         string ret = GetData(cmdtxt);
         DateTime t;
         // The comma between date and time is replaced with a space and the text is parsed
         // exactly, so any other reply, including an empty one, yields null.
         if(ret.Contains(",") && DateTime.TryParseExact(ret.Replace(',', ' '), "yy/MM/dd HH:mm:ss", CultureInfo.InvariantCulture, DateTimeStyles.None, out t))
         {
            return t;
         }

         return null;
      }

      /// <summary>
      /// Ackチェック
      /// </summary>
      /// <param name="retry">リトライ回数</param>
      /// <returns></returns>
      public bool GetAck(int retry)
      {
         // Tries up to retry times. Any non-empty VER reply counts as acknowledged, and
         // MajorInterval is slept after each unanswered attempt.
         for(; retry != 0;retry--)
         {
            if(GetVersion() != "")
            {
               return true;
            }
            System.Threading.Thread.Sleep(comPort.setting.MajorInterval);
         }
         return false;
      }

      /// <summary>
      /// maincomで得られるADデータ(3つ)
      /// </summary>
      /// <returns></returns>
      public int[] GetAd()
      {
         // Each of the three values stays -1 unless the reply has at least three comma-separated
         // fields and that field parses as an integer; extra fields are ignored.
         int[] ret = new int[] { -1, -1, -1 };
         string str = GetData("AD");
         if(str.Contains(SEPARATOR_ARG))
         {
            string[] strs = str.Split(SEPARATOR_ARG.ToCharArray());
            int adInt;
            if(strs.Length >= ret.Length)
            {
               for(var i = 0;i < ret.Length;i++)
               {
                  if(Int32.TryParse(strs[i], out adInt))
                  {
                     ret[i] = adInt;
                  }
               }
            }
         }
         return ret;
      }

      /// <summary>
      /// データをコマンドに投げる
      /// 返戻値はヘッダーをのぞいた部分
      /// </summary>
      /// <param name="cmd">コマンド</param>
      /// <returns>コマンドの返戻値</returns>
      public string GetData(string cmd)
      {
         // Only the text after the first space is returned, e.g. a reply "X 1,2" yields "1,2". A
         // reply with no space yields an empty string, which GetAck and the parsers treat as no
         // answer.
         string ret = comPort.WriteAndRead(cmd);
         if(ret.Contains(SEPARATOR_CMD))
         {
            return ret.Substring(ret.IndexOf(" ") + 1);
         }
         return "";
      }


      /// <summary>
      /// ユーザー計測値を読み込む。
      /// </summary>
      /// <returns>[時刻],[校正後厚さ×1000],[音速],[補正値],[調整ボリューム],[ロック状態]。<br/>
      ///          失敗した場合は空文字。
      /// </returns>
      public string GetUserMeasurant()
      {
         return GetData("RD_US");
      }
      /// <summary>
      /// 計測ポインターを１つ前の計測データに移動させる。<br/>
      /// </summary>
      /// <returns>移動後の能計測ポインターが示す計測データを書式化した文字列</returns>
      public string MoveTopUserMeasurant()
      {
         // At least 5000 ms is allowed for the reply.
         return GetData(5000, "MVTP_US");
      }
      /// <summary>
      /// 計測ポインターが示すアドレスの次のアドレスに計測データを保存する。
      /// </summary>
      /// <returns>[アドレス]を文字列にして返す。
      /// </returns>
      public string SaveUserMeasurant()
      {
         return GetData("SV_US");
      }

      /// <summary>
      /// 最終計測データを２つのデータに分割して指す
      /// </summary>
      /// <returns>空文字は失敗を示す。<br/>
      ///          １０秒でタイムアウト。
      /// </returns>
      public string DeleteUserMeasurant()
      {
         return GetData(10000, "IN_US");
      }


      /// <summary>
      /// 指定した番号の計測データを削除する。削除した計測データ以降につめる。
      /// </summary>
      /// <param name="arg">"<注目エリアの開始>,<注目エリアの終了>"。</param>
      /// <returns>削除に失敗するとnull。</returns>
      public string DeleteUserMeasurant(string arg)
      {
         int[] nIdx;
         // The range must be two non-negative integers with start ≤ end and end below 1008. The
         // wait is 200 ms per entry with a 7500 ms floor, e.g. 0,49 covers 50 entries and waits
         // 10000 ms.
         if(TryParseDeleteArgument(arg, out nIdx) && IsDeleteArgument(nIdx))
         {
            int wait = Math.Max(200 * (nIdx[1] - nIdx[0] + 1), 7500); // 200msec/回と7.5秒より長い方をウェイト時間とする。
            return GetData(wait, "DL_US " + arg);
         }

         return null;
      }


      /// <summary>
      /// 指定した番号の計測データ群を削除する。削除した計測データ以降につめる。
      /// </summary>
      /// <param name="args">"<注目エリアの開始>,<注目エリアの終了>"の配列。</param>
      /// <returns>各削除の結果の配列。argsがnullならnull。
      /// </returns>
      public string[] DeleteUserMeasurant(string[] args)
      {
         if(args != null)
         {
            List<string> rets = new List<string>();
            foreach(string arg in args)
            {
               // Ranges are sent one at a time in the given order; a rejected range puts null in
               // its slot without stopping the rest.
               rets.Add(this.DeleteUserMeasurant(arg));
            }
            return rets.ToArray();
         }
         return null;
      }


      /// <summary>
      /// Eepromをチェックする
      /// </summary>
      /// <returns>全部「0」ならば「0000」、しないならば文字列</returns>
      public string CheckEeprom()
      {
         return GetData(10000, "EEP");
      }

      /// <summary>
      /// Eepromをチェックする
      /// </summary>
      /// <returns>全部「0」ならば「0000」、しないならば文字列</returns>
      public string CheckEeprom(int interval)
      {
         return GetData(interval, "EEP");
      }

      public void SendData(string myCmd)
      {
         comPort.WriteLine(myCmd);
      }

      public void CheckKeyMode()
      {
         SendData("Key");
      }

      public bool TryReadLine(out string line)
      {
         line = string.Empty;
         // Returns false at once when no bytes are waiting; line is then empty.
         if(comPort.HasBytesToRead())
         {
            line = comPort.ReadLine();
            return true;
         }

         return false;
      }

      public string GetData(int wait, string myCmd)
      {
         // MinorInterval is raised to wait for this one command only and then restored, so later
         // commands keep their usual interval; a wait below the current value leaves it unchanged.
         int putWait = comPort.setting.MinorInterval;
         if(comPort.setting.MinorInterval < wait)
         {
            comPort.setting.MinorInterval = wait;
         }
         string rettxt = GetData(myCmd);
         comPort.setting.MinorInterval = putWait;
         return rettxt;
      }

      public string SetLcd(bool b)
      {
         return GetData("LCD " + (b ? "1" : "0"));
      }

      public void Dispose()
      {
         Dispose(true);
         GC.SuppressFinalize(this);
      }

      /// <summary>
      /// The port is released only on an explicit Dispose; the finalizer path skips it because
      /// managed objects may already have been finalized.
      /// </summary>
      protected virtual void Dispose(bool disposing)
      {
         if(!_disposed)
         {
            if(disposing)
            {
               comPort.Dispose();
            }
         }
         _disposed = true;
      }

      ~Command()
      {
         Dispose(false);
      }

      private bool _disposed = false;
      #endregion

      #region static 関数

      public static ushort CalculateCRC(ushort crc, byte[] data)
      {
         // Reflected CRC-16 with polynomial 0xA001. The running value is complemented on entry and
         // on exit, so a seed of 0 starts from 0xFFFF. Each byte is XORed into the low bits and
         // shifted out right eight times, XORing the polynomial whenever a 1 bit drops off.
         // Because the complements pair up, passing a previous result as crc continues the same
         // CRC over more data.
         ushort lcrc = (ushort)~crc;
         foreach(byte b in data)
         {
            lcrc = (ushort)(lcrc ^ b);
            for(int i = 0;i < 8;i++)
            {
               if((lcrc & 0x01) != 0)
               {
                  lcrc = (ushort)((lcrc >> 1) ^ Command.CRC16POLY);
               }
               else
               {
                  lcrc >>= 1;
               }
            }
         }

         return (ushort)~lcrc;
      }



      public static byte[] ToByte(uint val)
      {
         // Little-endian: byte 0 holds the lowest 8 bits, e.g. 0x12345678 gives 78 56 34 12.
         byte[] bytes = new byte[4];
         bytes[0] = (byte)(val & 0xFF);
         bytes[1] = (byte)((val >> 8) & 0xFF);
         bytes[2] = (byte)((val >> 16) & 0xFF);
         bytes[3] = (byte)((val >> 24) & 0xFF);
         return bytes;
      }

      public static byte[] ToByte(int val)
      {
         // The cast keeps the two's-complement bits, so -1 becomes FF FF FF FF.
         return ToByte((uint)val);
      }


      public static byte[] ToByte(ushort val)
      {
         // Little-endian, e.g. 0x1234 gives 34 12.
         return new byte[] { (byte)(val & 0xFF), (byte)((val >> 8) & 0xFF) };
      }

      public static byte[] ToByte(short val)
      {
         return ToByte((ushort)val);
      }

      ///<summary>
      ///ユーザー保存領域に保存する計測データを作る。
      ///</summary>
      ///<param name="address">[IN]書き込むユーザー保存領域のアドレス。</param>
      ///<param name="preAd">[IN]直前の計測データのアドレス。</param>
      ///<param name="nextAd">[IN]次の計測データのアドレス。</param>
      ///<param name="dt">[IN]計測した日時。</param>
      ///<param name="messurant">[IN]計測した値。</param>
      ///<param name="rp">[IN]計測値の補正値。</param>
      ///<param name="sv">[IN]計測値の補正時に使われた音速。</param>
      ///<returns>[0]前半部分,[1]後半部分のUTMに保存する文字列の配列。<br/>
      ///         途中で計算に失敗するとnull。
      ///</returns>
      public static string[] GetUserMessurantString(ushort address, ushort preAd, ushort nextAd, DateTime dt, uint messurant, int rp, uint sv)
      {
         // The 32-byte record is split into two 16-byte halves. Each line is a hex address
         // (address for the first half, address + 16 for the second) followed by 16 two-digit hex
         // bytes, the form that IsSveepArg accepts and WriteEeprom sends.
         byte[] bytes = GetUserMessurant(preAd, nextAd, dt, messurant, rp, sv);
         string[] rets = new string[2];
         for(int i = 0;i < rets.Length;i++)
         {
            int dLen = (bytes.Length / rets.Length); // データの長さ
            string[] args = new string[dLen + 1]; //アドレスを入れるので+1 

            args[0] = (address + (i * Command.USERMESSURANT_BYTENUM / 2)).ToString("X4");
            for(int j = 0;j < dLen;j++)
            {
               args[1 + j] = bytes[i * dLen + j].ToString("X2");
            }

            rets[i] = String.Join(Command.SEPARATOR_ARG, args);
         }

         return rets;
      }

      private static byte[] GetUserMessurant(ushort preAd, ushort nextAd, DateTime dt, uint messurant, int rp, uint sv)
      {
         // The 32 bytes interleave header and data: header 0–3, data 0–11, header 4–7, data 12–23.
         // The CRC in header bytes 6–7 therefore lands at record bytes 18–19.
         byte[] dat = GetUMData(preAd, nextAd, dt, messurant, rp, sv);
         byte[] header = GetUMHeader(dat);
         byte[] strbyte = new byte[Command.USERMESSURANT_BYTENUM];
         Array.Copy(header, 0, strbyte, 0, 4);
         Array.Copy(dat, 0, strbyte, 4, 12);
         Array.Copy(header, 4, strbyte, 16, 4);
         Array.Copy(dat, 12, strbyte, 20, 12);
         return strbyte;
      }

      private static byte[] GetUMHeader(byte[] dat) //STRのBIN32byte(Stは後ろ12byteのみ)
      {
         if(dat == null)
            return null;
         // The first six header bytes are fixed. The last two hold the CRC over the 24 data bytes,
         // low byte first, computed from a seed of 0.
         byte[] CHCODE = new byte[] { 0x1, 0, 0, 0, 15, 0 };
         ushort crc = Command.CalculateCRC(0, dat);
         byte[] CRC = ToByte(crc);

         byte[] strHeader = new byte[8];
         Array.Copy(CHCODE, 0, strHeader, 0, 6);
         Array.Copy(CRC, 0, strHeader, 6, 2);

         return strHeader;
      }

      ///<summary>
      ///ユーザー計測値の共通部(前後16byte毎に使われる情報)
      ///</summary>
      ///<remarks>
      ///ユーザ測定値、修正値、音速、日時データと
      ///次の領域へのポインタ、直前の測定データへのポインタから構成されている。
      ///CRCの対象データ
      ///</remarks>
      private static byte[] GetUMData(ushort preAd,
                                       ushort nextAd,
                                       DateTime dt,
                                       uint messurant,
                                       int rp,
                                       uint sv)
      {
         // Layout, all little-endian: 0–1 preAd, 2–3 nextAd, 4–5 year minus 2000, 6–10 month, day,
         // hour, minute and second, 11 left zero, 12–15 messurant, 16–19 rp, 20–23 sv.
         byte[] dtData = new byte[24];

         Array.Copy(ToByte(preAd), 0, dtData, 0, 2);
         Array.Copy(ToByte(nextAd), 0, dtData, 2, 2);

         Array.Copy(ToByte((short)(dt.Year - 2000)), 0, dtData, 4, 2);
         dtData[6] = (byte)dt.Month;
         dtData[7] = (byte)dt.Day;
         dtData[8] = (byte)dt.Hour;
         dtData[9] = (byte)dt.Minute;
         dtData[10] = (byte)dt.Second;

         Array.Copy(ToByte(messurant), 0, dtData, 12, 4);
         Array.Copy(ToByte(rp), 0, dtData, 16, 4);
         Array.Copy(ToByte(sv), 0, dtData, 20, 4);

         return dtData;
      }

      /// <summary>
      /// リトルエンディアンのバイト配列を数値に変換する。
      /// </summary>
      /// <param name="bs">変換するバイト配列。</param>
      /// <returns>変換した数値。</returns>
      public static ushort ToUInt16(byte[] bs)
      {
         // Uses the first two bytes only, so bs must hold at least two.
         return (ushort)((bs[1] << 8) | bs[0]);
      }

      /// <summary>
      /// リトルエンディアンのバイト配列を数値に変換する。
      /// </summary>
      /// <param name="bs">変換するバイト配列。</param>
      /// <returns>変換した数値。</returns>
      public static uint ToUInt32(byte[] bs)
      {
         byte[] b1 = new byte[2];
         byte[] b2 = new byte[2];
         // Bytes 0–1 form the low half and bytes 2–3 the high half, e.g. 78 56 34 12 gives
         // 0x12345678.
         Array.Copy(bs, 0, b2, 0, 2);
         Array.Copy(bs, 2, b1, 0, 2);
         return (uint)((ToUInt16(b1) << 16) | ToUInt16(b2));
      }



      ///<summary>
      ///削除する範囲の文字列をインデックスの配列に変換する。
      ///</summary>
      ///<param name="arg">削除する範囲の文字列。</param>
      ///<returns>"#,#"でTrue。
      ///</returns>
      public static bool TryParseDeleteArgument(string arg, out int[] nIdx)
      {
         // Both indices start at -1, so a failed parse leaves invalid values. The regex guarantees
         // two digit runs, but TryParse still fails on values too large for int.
         nIdx = new int[] { -1, -1 };
         if(IsDeleteArgument(arg))
         {
            string[] strs = arg.Split(",".ToCharArray());
            if(Int32.TryParse(strs[0], out nIdx[0]) && Int32.TryParse(strs[1], out nIdx[1]))
            {
               return true;
            }
         }
         return false;
      }


      ///<summary>
      ///削除する範囲の文字列の書式を検査する。
      ///</summary>
      ///<param name="arg">削除する範囲の文字列。</param>
      ///<returns>"#,#"ならTrue。</returns>
      public static bool IsDeleteArgument(string arg)
      {
         // Only two non-negative digit runs separated by a single comma pass, so spaces or a minus
         // sign are rejected.
         if(arg != null && new Regex("^[0-9]+,[0-9]+$").IsMatch(arg))
         {
            return true;
         }
         return false;
      }


      ///<summary>
      ///削除するインデックスが正常値ならTrue
      ///</summary>
      ///<param name="idx">削除するインデックスの配列。</param>
      ///<returns>有効ならTrue。</returns>
      public static bool IsDeleteArgument(int[] idx)
      {
         // Start and end may be equal for a single entry; the end must be below 1008.
         if(idx != null && idx.Length == 2 && idx[0] >= 0 && idx[1] >= 0 && idx[1] >= idx[0] && idx[1] < 1008)
         {
            return true;
         }
         return false;
      }


      ///<summary>
      ///厚みから分解能を取得
      ///</summary>
      ///<param name="thickness">厚み[mm]</param>
      ///<param name="type">UTMの型番</param>
      ///<returns>分解能[mm]。分解能が存在しないなら−1.0。
      ///</returns>
      public static double GetResolution(double thickness, string type)
      {
         // Models numbered 200 to 299 use the finer table. Any other number, including -1 for an
         // unparsable string, uses the 1XX table.
         if(IsType2XX(GetTypeNumber(type)))
         {
            return Command.Get2XXResolution(thickness);
         }
         else
         {
            return Command.Get1XXResolution(thickness);
         }
      }

      private static bool IsType2XX(int typeNum)
      {
         return typeNum >= 200 && typeNum < 300;
      }

      /// <summary>
      /// GetVersionで返されるUTMの型番部分を抽出して番号を返す。
      /// </summary>
      /// <param name="type">GetVersionで返されるUTMの型番</param>
      /// <returns>UTMの番号。取れなかったら-1</returns>
      public static int GetTypeNumber(string type)
      {
         int typeNum = -1;
         if(type != null)
         {
            Regex regex = new Regex("[0-9]+");
            if(regex.IsMatch(type))
            {
               // Only the first run of digits counts, e.g. "X215 3" gives 215.
               typeNum = int.Parse(regex.Matches(type)[0].Value);
            }
         }

         return typeNum;
      }

      ///<summary>
      ///厚みから分解能を取得
      ///</summary>
      ///<param name="thickness">厚み[mm]</param>
      ///<returns>分解能[mm]。分解能が存在しないなら−1.0。
      ///</returns>
      public static double Get1XXResolution(double thickness)
      {
         // 0.1 mm from 0.7 mm up to below 100 mm, then 0.5 % of the thickness up to 250 mm (e.g.
         // 200 mm gives 1.0); outside 0.7–250 the result is -1.0.
         if(thickness < 100.0 && thickness >= 0.7)
         {
            return 0.1;
         }
         else if(thickness >= 100.0 && thickness <= 250.0)
         {
            return thickness * 0.005;
         }
         else
         {
            return -1.0;
         }
      }

      ///<summary>
      ///厚みから分解能を取得
      ///</summary>
      ///<param name="thickness">厚み[mm]</param>
      ///<returns>分解能[mm]。分解能が存在しないなら−1.0。
      ///</returns>
      public static double Get2XXResolution(double thickness)
      {
         // Same shape as the 1XX table, but 0.05 mm below 80 mm, e.g. 80 mm gives 0.4.
         if(thickness < 80.0 && thickness >= 0.7)
         {
            return 0.05;
         }
         else if(thickness >= 80.0 && thickness <= 250.0)
         {
            return thickness * 0.005;
         }
         else
         {
            return -1.0;
         }
      }

      ///<summary>
      ///GetVersionで返されるバージョン情報を評価
      ///</summary>
      ///<param name="str">バージョン情報の文字列</param>
      ///<returns>"### # Mmm d yyyy,hh:mm:ss"の形式ならTrueを返す。</returns>
      public static bool IsVersion(string str)
      {
         // Requires three leading digits, a number, a capitalized word, a number, a four-digit
         // field, then a comma and an HH:mm:ss time, separated by single spaces.
         Regex regex = new Regex("^[0-9]{3} [0-9]+ [A-Z][a-z]+ [0-9]+ [0-9]{4},[0-9]{2}:[0-9]{2}:[0-9]{2}$");
         return regex.IsMatch(str);
      }

      ///<summary>
      ///GetVersionで返されるバージョン情報から先頭の2項目を抽出
      ///</summary>
      ///<param name="ver">バージョン情報の文字列全体</param>
      ///<returns>バージョン情報の先頭2項目を空白でつないだ文字列。</returns>
      public static string GetBuildFromVersion(string ver)
      {
         if(!IsVersion(ver))
         {
            return String.Empty;
         }
         // Returns the first two space-separated fields: the three digits and the number that
         // follows them.
         return ver.Split(' ')[0] + " " + ver.Split(' ')[1];
      }

      /// <summary>
      /// UTMからの文字列がダミーの計測データか判定
      /// </summary>
      /// <param name="arg"></param>
      /// <returns>先頭3項目が全て0ならTrue</returns>
      public static bool IsDummyUM(string arg)
      {
         // Matches when each of the first three comma-separated fields consists only of zeros.
         Regex regex = new Regex("^[0]+,[0]+,[0]+,");
         return regex.IsMatch(arg);
      }

      public static bool IsEepromOK(string arg)
      {
         return arg == "0000";
      }

      public static bool IsRtcOK(DateTime dt)
      {
         return Command.IsRtcOK(dt, 60);
      }

      public static bool IsRtcOK(DateTime dt, uint threshold)
      {
         // The difference is checked in either direction, so the device clock may be ahead or
         // behind by up to threshold seconds; the one-argument form uses 60.
         TimeSpan tmps = DateTime.Now.Subtract(dt);
         return threshold >= Math.Abs(tmps.TotalSeconds);
      }

      public static string ThicknessToString(uint thickness, Command.UTM_UNIT unit)
      {
         // thickness is divided by 1000 before rounding, e.g. 12345 gives 12.345, shown as 12.3,
         // as 12.35 (midpoint rounded away from zero), or as 12.345 / 25.4 = 0.486 in inches.
         decimal tmp = thickness / 1000.0m;
         switch(unit)
         {
         case Command.UTM_UNIT._0R1MM:
            {
               tmp = Math.Round(tmp, 1, MidpointRounding.AwayFromZero);
               return tmp.ToString("F1", CultureInfo.InvariantCulture);
            }
         case Command.UTM_UNIT._0R01MM:
            {
               tmp = Math.Round(tmp, 2, MidpointRounding.AwayFromZero);
               return tmp.ToString("F2", CultureInfo.InvariantCulture);
            }
         case Command.UTM_UNIT._0R01INCH:
            {
               tmp = tmp / 25.4m;
               tmp = Math.Round(tmp, 3, MidpointRounding.AwayFromZero);
               return tmp.ToString("F3", CultureInfo.InvariantCulture);
            }
         default:
            return null;
         }
      }

      public static string ThicknessToString(uint thickness, int typeNum, bool isImperial)
      {
         // Unlike the unit-based overload, millimetres are rounded to the model's resolution
         // before conversion to inches, so 12345 on a 1XX model gives 12.3 mm and then 0.484 in,
         // not 0.486.
         decimal mm = Command.ThicknessToMili(thickness, typeNum);
         if(isImperial)
         {
            return Command.MiliToInch(mm).ToString("F3", CultureInfo.InvariantCulture);
         }
         else
         {
            if(IsType2XX(typeNum))
            {
               return mm.ToString("F2", CultureInfo.InvariantCulture);
            }
            else
            {
               return mm.ToString("F1", CultureInfo.InvariantCulture);
            }
         }
      }

      public static decimal ThicknessToMili(uint thickness, int type)
      {
         // 2XX models keep two decimals and all others one, midpoint rounded away from zero.
         decimal tmp = thickness / 1000.0m;
         if(IsType2XX(type))
         {
            return Math.Round(tmp, 2, MidpointRounding.AwayFromZero);
         }
         return Math.Round(tmp, 1, MidpointRounding.AwayFromZero);
      }

      public static decimal MiliToInch(decimal mm)
      {
         decimal tmp = mm / 25.4m;
         return Math.Round(tmp, 3, MidpointRounding.AwayFromZero);
      }

      public static string SonicVelocityToString(uint sv, Command.UTM_UNIT unit)
      {
         switch(unit)
         {
         case Command.UTM_UNIT._0R1MM:
         case Command.UTM_UNIT._0R01MM:
            {
               return sv.ToString();
            }
         case Command.UTM_UNIT._0R01INCH:
            {
               // Divides by 0.0254 and by 1,000,000, then keeps four decimals, e.g. 5900 gives
               // 0.2323.
               decimal tmp = sv / 0.0254m;
               tmp /= 1000000.0m;
               tmp = Math.Round(tmp, 4, MidpointRounding.AwayFromZero);

               return tmp.ToString("F4", CultureInfo.InvariantCulture);
            }
         default:
            return null;
         }
      }

      ///<summary>
      ///true/falseの配列から、deleteコマンドの引数を作る
      ///</summary>
      ///<param name="bs">刷新の配列。</param>
      ///<returns>刷新の配列に入っている"true"を削除するための文字列の配列。</returns>
      public static string[] ToDeleteArgument(bool[] bs)
      {
         if(bs == null)
         {
            return null;
         }

         List<string> ret = new List<string>();

         // The scan runs from the last index down, and oldTorf true means outside a run. A true
         // value opens a run and records its end, and the next false value closes the run with
         // start i + 1.
         bool oldTorf = true;

         string[] strs = new string[2];
         for(int i = bs.Length - 1;0 <= i;i--)
         {
            if(oldTorf == true && bs[i] == oldTorf)
            {
               strs[1] = i.ToString();
               oldTorf = false;
            }
            if(oldTorf == false && bs[i] == oldTorf)
            {
               strs[0] = (i + 1).ToString();
               ret.Add(string.Join(",", strs));
               oldTorf = true;
               strs = new string[2];
            }

         }
         // A run still open at index 0 starts at 0. E.g. F,T,T,F,T yields 4,4 then 1,2. Ranges
         // come out highest first, so when each deletion closes up the entries after it, ranges
         // still waiting to be sent keep their indices.
         if(oldTorf == false)
         {
            strs[0] = "0";
            ret.Add(string.Join(",", strs));
         }
         return ret.ToArray();
      }

      ///<summary>
      ///true/falseの配列から、max個ごとに分割したdeleteコマンドの引数を作る
      ///</summary>
      ///<param name="bs">刷新の配列。</param>
      ///<returns>刷新の配列に入っている"true"を削除するための文字列の配列。bsがnullならnull。</returns>
      public static string[] ToDeleteArgument(bool[] bs, int max)
      {
         //まずは連続しているところ群を作る。
         string[] selectedBlockArgs = ToDeleteArgument(bs);
         if(selectedBlockArgs == null)
         {
            return null;
         }

         List<string> argList = new List<string>();
         // Each block comes back from SplitDeleteArgument highest first, and the blocks are
         // already in descending order, so the whole list stays descending.
         foreach(string selected in selectedBlockArgs)
         {
            //分割できない群はそのまま渡す(範囲外の群はDeleteUserMeasurantが削除しない)。
            foreach(string item in SplitDeleteArgument(selected, max) ?? new string[] { selected })
            {
               argList.Add(item);
            }
         }
         return argList.ToArray();
      }

      public static string[] SplitDeleteArgument(string arg, int packet)
      {
         // A non-positive packet or an invalid range returns null, which ToDeleteArgument(bs, max)
         // replaces with the unsplit range.
         if(packet <= 0)
         {
            return null;
         }
         int[] nIdx;
         if(Command.TryParseDeleteArgument(arg, out nIdx))
         {
            if(Command.IsDeleteArgument(nIdx))
            {
               //連続している分がpacket超えていたら分割する。
               if((nIdx[1] - nIdx[0] + 1) > packet)
               {
                  List<string> selectedArgList = new List<string>();

                  // Chunks of packet entries are built from the start, and each is inserted at the
                  // front, so the result runs highest first; e.g. 0,9 with packet 4 gives 8,9 then
                  // 4,7 then 0,3.
                  int offset = nIdx[0];
                  do
                  {
                     int oldOffset = offset;
                     offset = offset + packet;
                     selectedArgList.Insert(0, oldOffset + "," + Math.Min(offset - 1, nIdx[1]));
                  } while(offset <= nIdx[1]);

                  return selectedArgList.ToArray();
               }
               else
               {
                  //そのまま配列渡す
                  return new string[] { arg };
               }
            }
         }
         return null;
      }

      #endregion
   }
}
