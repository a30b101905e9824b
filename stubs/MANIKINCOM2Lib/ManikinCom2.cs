// STAND-IN for the manikin driver MANIKINCOM2Lib (a device). A plain stand-in with only the members
// the code calls: no manikin is driven, the manikins and what they send come from a session file.
//
// Session file: plain text named by the environment variable MANIKINCOM2_SESSION, read at each
// search (initAllKeepOpen, StartSearchForNetworkedManikins). Unset: no manikins are found.
// Blank lines and lines starting with '#' are skipped; fields are separated by blanks.
//   manikin <type> <port> [<ip> [<variant> [<name>]]]   starts a manikin; '-' leaves a field empty.
//       type: RAMS, BLS2010_Adult, BLS2010_Adult_TCP, BLS2010_Infant or BLS2010_Infant_TCP.
//       port: 0 = USB, n = COMn, or the TCP port of a networked manikin.
//       Without ip the manikin is found by a search once AllowManikin has named its type; with ip
//       it is a networked manikin, listed
//       by StartSearchForNetworkedManikins (id = name) and found only once AllowNetworkManikin
//       names its id, ip and port.
//   <msgid> <data> <time>   a message of the manikin above, sent <time> ms after ReStartTimeStamp:
//       1027 ventilation volume (ml), 1028 compression depth (mm), 1031 hand position (0 ok,
//       2 wrong), 1032 status (bit 0 low battery), 1036 firmware version part.
//       Lines come in time order; times rise strictly per channel; the first sample must come
//       at 1..20 ms (samples every 20 ms, as a manikin sends them).
// getManikinDatasEx hands out each message once its time has come. The stand-in keeps no CPR
// score: GetCPRScore and the statistics calls answer false.
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.IO;

namespace MANIKINCOM2Lib
{
    public struct ManikinData
    {
        public int msgid;
        public int manikinid;
        public int data;
        public int timestamp;
        public int fromlog;
    }

    public delegate void NetworkedManikinsFoundEventHandler(int numManikins);

    public interface IManikinFactory
    {
        ZalrevelManikin getManikin(int index);
        void getProgress(ref int progress, ref int total);
        void StartSearchForNetworkedManikins();
        bool GetNetworkedManikinInfo(int index, out string id, out string ip, out int port);
        bool AllowNetworkManikin(string id, string ip, int port);
        void ShowDebug(bool show);
        void SetMaxNumberOfManikins(int max);
        void AllowManikin(string manikinType);
        bool initAllKeepOpen(int mode);
        int getNumberOfManikins();
        bool CancelInitialisation();
    }

    public class ManikinFactory : IManikinFactory
    {
        public const string SESSION_VARIABLE = "MANIKINCOM2_SESSION";
        private const int PROGRESS_STEPS = 5;

        public event NetworkedManikinsFoundEventHandler NetworkedManikinsFound;

        private readonly List<ZalrevelManikin> found = new List<ZalrevelManikin>();
        private List<ZalrevelManikin> networked = new List<ZalrevelManikin>();
        private readonly List<string> allowedNetworked = new List<string>();
        private readonly List<string> allowedTypes = new List<string>();
        private int maxManikins = int.MaxValue;
        private int step = -1;

        public bool initAllKeepOpen(int mode)
        {
            found.Clear();
            foreach (ZalrevelManikin m in ReadSession())
            {
                bool use = m.GetIpAddress().Length == 0 ? allowedTypes.Contains(m.getType()) : allowedNetworked.Contains(m.NetworkKey);
                if (use && found.Count < maxManikins)
                {
                    found.Add(m);
                    m.SetId(found.Count);
                }
            }
            step = 0;
            return true;
        }

        public void getProgress(ref int progress, ref int total)
        {
            total = PROGRESS_STEPS;
            progress = step;
            if (step >= 0) { step = step < PROGRESS_STEPS ? step + 1 : -1; }
        }

        public bool CancelInitialisation()
        {
            step = -1;
            return false;
        }

        public int getNumberOfManikins() { return found.Count; }

        public ZalrevelManikin getManikin(int index) { return found[index - 1]; }

        public void StartSearchForNetworkedManikins()
        {
            networked = ReadSession().FindAll(m => m.GetIpAddress().Length > 0);
            if (NetworkedManikinsFound != null) { NetworkedManikinsFound(networked.Count); }
        }

        public bool GetNetworkedManikinInfo(int index, out string id, out string ip, out int port)
        {
            bool ok = index >= 0 && index < networked.Count;
            id = ok ? networked[index].GetManikinUserDefinedName() : "";
            ip = ok ? networked[index].GetIpAddress() : "";
            port = ok ? networked[index].getPort() : 0;
            return ok;
        }

        public bool AllowNetworkManikin(string id, string ip, int port)
        {
            ZalrevelManikin m = networked.Find(n => n.NetworkKey == id + "@" + ip + ":" + port);
            if (m == null) { return false; }
            if (!allowedNetworked.Contains(m.NetworkKey)) { allowedNetworked.Add(m.NetworkKey); }
            return true;
        }

        public void SetMaxNumberOfManikins(int max) { maxManikins = max; }

        public void AllowManikin(string manikinType)
        {
            if (!allowedTypes.Contains(manikinType)) { allowedTypes.Add(manikinType); }
        }

        public void ShowDebug(bool show) { }

        private static List<ZalrevelManikin> ReadSession()
        {
            List<ZalrevelManikin> list = new List<ZalrevelManikin>();
            string path = Environment.GetEnvironmentVariable(SESSION_VARIABLE);
            if (string.IsNullOrEmpty(path)) { return list; }

            foreach (string line in File.ReadAllLines(path))
            {
                string[] f = line.Split(new[] { ' ', '\t' }, StringSplitOptions.RemoveEmptyEntries);
                if (f.Length == 0 || f[0].StartsWith("#")) { continue; }
                if (f[0] == "manikin")
                {
                    list.Add(new ZalrevelManikin(f[1], int.Parse(f[2]), Field(f, 3), Field(f, 4), Field(f, 5)));
                }
                else
                {
                    list[list.Count - 1].AddMessage(int.Parse(f[0]), int.Parse(f[1]), int.Parse(f[2]));
                }
            }
            return list;
        }

        private static string Field(string[] f, int i)
        {
            return (f.Length > i && f[i] != "-") ? f[i] : "";
        }
    }

    public interface IZalrevelManikin
    {
        int getPort();
        string getType();
        void Terminate();
    }

    public class ZalrevelManikin : IZalrevelManikin
    {
        private const int MAX_BATCH = 999;

        private readonly string type, ip, variant, name;
        private readonly int port;
        private readonly List<ManikinData> messages = new List<ManikinData>();
        private readonly Stopwatch clock = new Stopwatch();
        private int next;

        internal ZalrevelManikin(string type, int port, string ip, string variant, string name)
        {
            this.type = type;
            this.port = port;
            this.ip = ip;
            this.variant = variant;
            this.name = name;
        }

        internal string NetworkKey { get { return name + "@" + ip + ":" + port; } }

        internal void AddMessage(int msgid, int data, int time)
        {
            messages.Add(new ManikinData { msgid = msgid, data = data, timestamp = time });
        }

        internal void SetId(int id)
        {
            for (int i = 0; i < messages.Count; i++)
            {
                ManikinData m = messages[i];
                m.manikinid = id;
                messages[i] = m;
            }
        }

        public int getPort() { return port; }
        public string getType() { return type; }
        public string getVariant() { return variant; }
        public string GetIpAddress() { return ip; }
        public string GetManikinUserDefinedName() { return name; }

        public void Terminate() { clock.Reset(); }

        public bool ReStartTimeStamp()
        {
            next = 0;
            clock.Restart();
            return true;
        }

        public int getManikinDatasEx(out Array data)
        {
            List<ManikinData> due = new List<ManikinData>();
            while (clock.IsRunning && next < messages.Count && due.Count < MAX_BATCH
                   && messages[next].timestamp <= clock.ElapsedMilliseconds)
            {
                due.Add(messages[next++]);
            }
            data = due.ToArray();
            return due.Count;
        }

        public bool GetCPRScore(ref int overallScore, ref int compressionScore, ref int ventilationScore,
            ref int flowFractionScore, ref int flowFractionPercentage, ref bool isAEDModeScoring)
        {
            return false;
        }

        public bool GetGuidelineIndependentStatistics(ref int a, ref int b, ref int c, ref int d, ref int e,
            ref int f, ref int g, ref int h, ref int i, ref int j, ref int k, ref int l, ref int m, ref int n)
        {
            return false;
        }

        public bool GetGuidelineDependentStatistics(ref int a, ref int b, ref int c, ref int d, ref int e,
            ref int f, ref int g, ref int h, ref int i, ref int j, ref int k, ref int l, ref int m)
        {
            return false;
        }

        public bool StopMetronom() { return true; }
        public bool PowerOn() { return true; }
        public bool CompSamplingOn() { return true; }
        public bool CompSamplingOff() { return true; }
        public bool VentSamplesOn() { return true; }
        public bool VentSamplesOff() { return true; }
        public bool PollRequest() { return true; }
        public bool LogStart() { return true; }
        public bool LogStop() { return true; }
        public bool SetCprProtocolType(byte protocol) { return true; }
        public bool SetTrainingMode(byte mode) { return true; }

        public bool SetLimitsEx(short ventAttempt, short ventLow, short ventHigh, short a4, short a5,
            short a6, short a7, short a8, short a9, short a10, short a11, short a12, short a13,
            short compLeaning, short a15, short compAttempt, short compLow, short compHigh,
            short compRateMin, short compRateMax, short compsOneRescuer, short compsTwoRescuer,
            short ff1, short ff2, short ff3, short a26, short a27, short a28, short a29, short a30,
            bool b31, bool b32, string guidelineName)
        {
            return true;
        }
    }
}
