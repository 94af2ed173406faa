// Stand-in for the UTM ultrasonic thickness meter, a device that is not rebuilt here.
// It reads the meter's command lines on standard input and answers each on standard
// output, so that UTMLink's own Port and Command code runs unchanged over a serial
// line (stubs/start-meter.sh joins it to a pseudo-terminal).
// Usage: UTMStub.exe <measurements.csv> [model type, 210 when none is given]
// The CSV holds one stored measurement a line, as RD_US answers it without the flag:
// thickness in um, correction, sonic velocity in m/s, yy/MM/dd, HH:mm:ss.
// The measurements live in a 32 KB EEPROM image: the user area from 0x0100, one
// measurement in each 32-byte slot (as UTM.Command.GetUserMessurantString lays it out),
// 0xFF where empty. Byte 0x14 is the unit: 0 metric until SV_EEP writes it.
using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Linq;
using UTM;

namespace UTMStub
{
    class Program
    {
        private const string DATE_FORMAT = "yy/MM/dd,HH:mm:ss";

        private static readonly byte[] eeprom = new byte[Command.EEPROM_SIZE];
        private static string type = "210";
        private static TimeSpan clockOffset = TimeSpan.Zero;
        private static int pointer;

        static void Main(string[] args)
        {
            if (args.Length > 1)
            {
                type = args[1];
            }
            for (int i = 0; i < eeprom.Length; i++)
            {
                eeprom[i] = (byte)(i < Command.USERAREA_START_ADDRESS ? 0x00 : 0xFF);
            }
            List<string> measurants = new List<string>();
            foreach (string line in File.ReadAllLines(args[0]))
            {
                if (line.Trim() != "")
                {
                    measurants.Add(line.Trim());
                }
            }
            Store(measurants);

            string cmd;
            while ((cmd = Console.In.ReadLine()) != null)
            {
                cmd = cmd.Trim();
                if (cmd == "")
                {
                    continue;
                }
                Console.Out.Write(Answer(cmd) + "\n");
                Console.Out.Flush();
            }
        }

        /// <summary>
        /// コマンド1行に対する応答1行
        /// </summary>
        private static string Answer(string line)
        {
            int sp = line.IndexOf(' ');
            string word = sp < 0 ? line : line.Substring(0, sp);
            string arg = sp < 0 ? "" : line.Substring(sp + 1);
            List<string> measurants = Load();
            switch (word)
            {
            case "VER":
                return "VER " + type + " 1 Nov 20 2026,10:30:00";
            case "RTC":
                DateTime set;
                if (arg != "" && DateTime.TryParseExact(arg, DATE_FORMAT, CultureInfo.InvariantCulture, DateTimeStyles.None, out set))
                {
                    clockOffset = set - DateTime.Now;
                }
                return "RTC " + (DateTime.Now + clockOffset).ToString(DATE_FORMAT, CultureInfo.InvariantCulture);
            case "RD_EEP":
                int address;
                if (!int.TryParse(arg, NumberStyles.HexNumber, null, out address) || address < 0 || address + 16 > eeprom.Length)
                {
                    return "RD_EEP ERROR";
                }
                return "RD_EEP " + address.ToString("X4") + "," + string.Join(",", eeprom.Skip(address).Take(16).Select(b => b.ToString("X2")));
            case "SV_EEP":
                if (!Command.IsSveepArg(arg))
                {
                    return "SV_EEP ERROR";
                }
                WriteEeprom(arg);
                return "SV_EEP " + arg.Substring(0, 4);
            case "MVTP_US":
                pointer = 0;
                return "MVTP_US " + Measurant(measurants, pointer);
            case "RD_US":
                string ret = Measurant(measurants, pointer);
                pointer = Math.Min(pointer + 1, Math.Max(measurants.Count - 1, 0));
                return "RD_US " + ret;
            case "DL_US":
                int[] idx;
                if (!Command.TryParseDeleteArgument(arg, out idx) || idx[1] >= measurants.Count || idx[0] > idx[1])
                {
                    return "DL_US ERROR";
                }
                measurants.RemoveRange(idx[0], idx[1] - idx[0] + 1);
                Store(measurants);
                return "DL_US " + arg;
            case "IN_US":
                Store(new List<string>());
                return "IN_US 0";
            case "SV_US":
                // 現在の表示値(10.00mm, 5920m/s)を計測ポインターの次に保存する
                int at = Math.Min(pointer + 1, measurants.Count);
                measurants.Insert(at, "010000,000000,05920," + (DateTime.Now + clockOffset).ToString(DATE_FORMAT, CultureInfo.InvariantCulture));
                Store(measurants);
                return "SV_US " + (Command.USERAREA_START_ADDRESS + at * Command.USERMESSURANT_BYTENUM).ToString("X4");
            case "RL_US":
                pointer = 0;
                return "RL_US " + measurants.Count;
            case "EEP":
                return "EEP 0000";
            case "AD":
                // This stub gives the same three fixed readings on every AD call, whereas a meter
                // reports whatever its converter reads at the time.
                return "AD 352,480,479";
            case "LCD":
                return "LCD " + arg;
            case "POFF":
                return "POFF";
            case "Key":
                return "Key 0";
            default:
                return "ERROR";
            }
        }

        /// <summary>
        /// RD_USの形式。最後の計測値は20、それ以前は00。無ければ0の計測値に20
        /// </summary>
        private static string Measurant(List<string> measurants, int i)
        {
            if (measurants.Count == 0)
            {
                return "000000,000000,00000,00/01/01,00:00:00,20";
            }
            return measurants[i] + (i == measurants.Count - 1 ? ",20" : ",00");
        }

        private static void WriteEeprom(string arg)
        {
            string[] strs = arg.Split(',');
            int address = int.Parse(strs[0], NumberStyles.HexNumber);
            for (int i = 1; i < strs.Length; i++)
            {
                eeprom[address + i - 1] = byte.Parse(strs[i], NumberStyles.HexNumber);
            }
        }

        /// <summary>
        /// ユーザー保存領域に計測値を書き込む。残りは0xFF
        /// </summary>
        private static void Store(List<string> measurants)
        {
            for (int i = Command.USERAREA_START_ADDRESS; i < eeprom.Length; i++)
            {
                eeprom[i] = 0xFF;
            }
            for (int i = 0; i < measurants.Count; i++)
            {
                string[] f = measurants[i].Split(',');
                ushort address = (ushort)(Command.USERAREA_START_ADDRESS + i * Command.USERMESSURANT_BYTENUM);
                DateTime dt = DateTime.ParseExact(f[3] + "," + f[4], DATE_FORMAT, CultureInfo.InvariantCulture);
                foreach (string half in Command.GetUserMessurantString(address,
                    (ushort)(address - Command.USERMESSURANT_BYTENUM), (ushort)(address + Command.USERMESSURANT_BYTENUM),
                    dt, uint.Parse(f[0]), int.Parse(f[1]), uint.Parse(f[2])))
                {
                    WriteEeprom(half);
                }
            }
        }

        /// <summary>
        /// ユーザー保存領域の計測値を読み出す(0xFFの領域まで)
        /// </summary>
        private static List<string> Load()
        {
            List<string> measurants = new List<string>();
            for (int a = Command.USERAREA_START_ADDRESS; a < eeprom.Length && eeprom[a] != 0xFF; a += Command.USERMESSURANT_BYTENUM)
            {
                DateTime dt = new DateTime(2000 + BitConverter.ToInt16(eeprom, a + 8), eeprom[a + 10], eeprom[a + 11],
                    eeprom[a + 12], eeprom[a + 13], eeprom[a + 14]);
                measurants.Add(BitConverter.ToUInt32(eeprom, a + 20).ToString("D6") + ","
                    + BitConverter.ToInt32(eeprom, a + 24).ToString("000000;-00000") + ","
                    + BitConverter.ToUInt32(eeprom, a + 28).ToString("D5") + ","
                    + dt.ToString(DATE_FORMAT, CultureInfo.InvariantCulture));
            }
            return measurants;
        }
    }
}
