// Example of the calling program's part: it creates ManikinCommunicationWrapper with callbacks that
// print what they receive, connects the manikins of the MANIKINCOM2Lib stand-in's session file
// (MANIKINCOM2_SESSION), polls them, runs a test to its result, saves it, prints the high-score
// list and exits.
using System;
using System.Collections;
using System.Collections.Generic;
using System.Windows.Forms;
using ManikinCommunication;

namespace Example
{
    static class Program
    {
        private static ManikinCommunicationWrapper wrapper;
        private static int samples;
        private static bool gotResult;

        [STAThread]
        static int Main()
        {
            wrapper = new ManikinCommunicationWrapper(UpdateData, UpdateTimer, UpdateTestResult, Console.WriteLine);
            foreach (string type in new[] { "RAMS", "BLS2010_Adult", "BLS2010_Adult_TCP", "BLS2010_Infant", "BLS2010_Infant_TCP" })
            {
                wrapper.AddAllowedManikin(type);
            }
            // The scenario runs inside the message loop: the library's timers tick only there.
            After(100, Start);
            // Ends the run even if a modal error box of the library waits for a click.
            After(60000, Application.Exit);
            Application.Run();
            return gotResult ? 0 : 1;
        }

        private static void Start()
        {
            if (!wrapper.ConnectManikins(ManikinDetectMode.MAN_DETECT_FAST))
            {
                Console.WriteLine("No manikin found (is MANIKINCOM2_SESSION set to a session file?)");
                Application.Exit();
                return;
            }
            for (int id = 1; id <= wrapper.GetNumberOfManikinsConnected(); id++)
            {
                Console.WriteLine("Manikin {0}: {1}", id, wrapper.GetManikinUserdefinedName(id));
            }
            wrapper.StartPollingTheManikins();
            ManikinInfoStruct info = wrapper.GetManikinInfo(1);
            Console.WriteLine("Manikin 1 info: {0} {1}", info.manikinType, info.manikinVariant);
            // The countdown starts at the first compression; the session's CPR ends after about
            // 12 s, so the test is stopped then, before the countdown of the settings runs out.
            wrapper.StartTest(1);
            After(13000, () => wrapper.StopTest(1));
        }

        private static void UpdateData(ManikinEvents manikinEvent, object[] args)
        {
            // Raw depth and volume samples come every 20 ms: they are only counted.
            if (manikinEvent == ManikinEvents.LM_COMP || manikinEvent == ManikinEvents.LM_VENT) { samples++; return; }
            Console.WriteLine("{0}({1})", manikinEvent, string.Join(", ", args));
        }

        private static void UpdateTimer(int id, string time)
        {
            Console.WriteLine("Manikin {0} test time left {1}", id, time);
        }

        private static void UpdateTestResult(object result, ManikinEvents manikinEvent, int id)
        {
            if (manikinEvent == ManikinEvents.TEST_RESULT)
            {
                gotResult = true;
                Dictionary<string, object> dict = (Dictionary<string, object>)result;
                Console.WriteLine("{0} samples received", samples);
                Console.WriteLine("Test result of manikin {0}:", id);
                foreach (KeyValuePair<string, object> pair in dict)
                {
                    if (!(pair.Value is ICollection)) { Console.WriteLine("  {0} = {1}", pair.Key, pair.Value); }
                }
                // Saved once the result has been handed out.
                After(100, () => wrapper.SaveTest(id, "Example"));
            }
            else if (manikinEvent == ManikinEvents.HIGHSCORE_LIST)
            {
                Console.WriteLine("High-score list:");
                foreach (ArrayList row in (ArrayList)result)
                {
                    Console.WriteLine("  {0}", string.Join("  ", row.ToArray()));
                }
                wrapper.DisconnectManikins();
                Application.Exit();
            }
        }

        private static void After(int ms, Action action)
        {
            Timer timer = new Timer { Interval = ms };
            timer.Tick += (s, e) => { timer.Dispose(); action(); };
            timer.Start();
        }
    }
}
