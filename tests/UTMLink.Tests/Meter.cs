using System;
using System.Diagnostics;
using System.IO;
using System.Threading;
using UTM;

[assembly: Xunit.CollectionBehavior(DisableTestParallelization = true)]

namespace UTMLink.Tests
{
    /// <summary>
    /// The stand-in meter (stubs/UTMStub) on a pseudo-terminal linked at PORT, as stubs/start-meter.sh starts it.
    /// </summary>
    sealed class Meter : IDisposable
    {
        /// <summary>
        /// Every test shares this one link, which is why test parallelization is turned off for the
        /// assembly.
        /// </summary>
        public const string PORT = "/dev/ttyUSB9";
        private readonly Process socat;
        private readonly string data = Path.GetTempFileName();

        /// <summary>
        /// The {0} is left for the constructor to fill with the measurants file; the meter type
        /// follows it.
        /// </summary>
        private static readonly string STUB = "mono " + Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "UTMStub.exe") + " {0} ";

        public Meter(string type, params string[] measurants)
            : this(measurants, STUB + type, true)
        {
        }

        /// <summary>Another program behind the port in place of the meter</summary>
        public static Meter Answering(string exec)
        {
            return new Meter(new string[0], exec, false);
        }

        /// <summary>The stand-in meter (type 210) that answers nothing from the first DL_US on</summary>
        public static Meter DeafFromDelete(params string[] measurants)
        {
            // sed passes lines to the stub until the first DL_US line, then quits without passing
            // it on; cat then swallows the rest of the input so the port stays open but nothing
            // answers.
            return new Meter(measurants, "sed -u /^DL_US/Q | " + STUB + "210; cat >/dev/null", true);
        }

        /// <param name="exec">the shell command behind the port; {0} is a CSV file of the measurants</param>
        private Meter(string[] measurants, string exec, bool answers)
        {
            File.WriteAllLines(data, measurants);
            // raw,echo=0 passes bytes unchanged and does not echo the program's own sends back to
            // it.
            socat = Process.Start(new ProcessStartInfo("socat", "PTY,link=" + PORT + ",raw,echo=0 \"SYSTEM:" + string.Format(exec, data) + "\"") { UseShellExecute = false });
            // Waits up to 200 × 50 ms = 10 s for socat to create the link.
            for (int i = 0; i < 200 && !File.Exists(PORT); i++) Thread.Sleep(50);
            if (answers)
            {
                // the meter answers once mono has started it
                using (Command cmd = Connect())
                {
                    cmd.GetData(10000, "VER");
                }
            }
        }

        public static string[] Measurants(int count)
        {
            string[] lines = new string[count];
            for (int i = 0; i < count; i++)
            {
                // i = 12 gives "001120,000000,05920,26/11/04,10:12:00". The first field rises by
                // 10 each line, the day cycles 01–09, the hour 10–21, the minute 00–59.
                lines[i] = (1000 + i * 10).ToString("D6") + ",000000,05920,26/11/0" + (1 + i % 9) + "," + (10 + i % 12) + ":" + (i % 60).ToString("D2") + ":00";
            }
            return lines;
        }

        public Command Connect()
        {
            return new Command(new cscom.Setting() { PortName = PORT });
        }

        /// <summary>What the meter holds: every RD_US answer from the top to the last</summary>
        public string[] Stored()
        {
            using (Command cmd = Connect())
            {
                cmd.MoveTopUserMeasurant();
                var rets = new System.Collections.Generic.List<string>();
                string rcv;
                do
                {
                    rcv = cmd.GetUserMeasurant();
                    rets.Add(rcv);
                }
                while (!Command.IsLastUserMessurant(rcv));
                // A dummy first answer means the meter holds nothing. Otherwise the last answer is
                // kept as well.
                return Command.IsDummyUM(rets[0]) ? new string[0] : rets.ToArray();
            }
        }

        public void Dispose()
        {
            Process.Start("kill", socat.Id.ToString()).WaitForExit();
            socat.WaitForExit();
            // The next Meter waits for PORT to appear, so a link left over from this one would let
            // it go on too early.
            for (int i = 0; i < 200 && File.Exists(PORT); i++) Thread.Sleep(50);
            File.Delete(data);
        }
    }
}
