/*
 * Drives ManikinCommunicationWrapper end to end. Each test writes a session file of manikin
 * headers and timed messages, connects, starts polling, pumps the WinForms message loop so timers
 * fire, and then checks what reached the three callbacks. The constructor hooks those callbacks
 * into three lists stamped with a stopwatch. Poll restarts that stopwatch, so event times count
 * from the start of polling, close to the times in the file. Connect must come before Poll, and
 * the test calls only act once polling runs. Settings are reset in both the constructor and
 * Dispose, because some tests save a shorter test time or another CPR mode.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Diagnostics;
using System.IO;
using System.Linq;
using System.Threading;
using System.Windows.Forms;
using ManikinCommunication;
using Xunit;

namespace Tests.ManikinCommunication
{
    // The manikin jobs through ManikinCommunicationWrapper, down to the MANIKINCOM2Lib stand-in,
    // which replays session files written here (MANIKINCOM2_SESSION) in real time. Timers tick
    // while the test pumps messages.
    [Collection("WinForms")]
    public class ManikinJobsTests : IDisposable
    {
        /// <summary>
        /// Connect allows every one of these types, so which manikins connect depends only on the
        /// session file and, for networked ones, on AddAllowedNetworkedManikin.
        /// </summary>
        private static readonly string[] Types = { "RAMS", "BLS2010_Adult", "BLS2010_Adult_TCP", "BLS2010_Infant", "BLS2010_Infant_TCP" };

        /// <summary>
        /// Path.GetTempFileName creates this file empty; Dispose deletes it.
        /// </summary>
        private readonly string sessionFile = Path.GetTempFileName();
        private readonly Stopwatch clock = new Stopwatch();
        /// <summary>
        /// Each live event with its arguments and the stopwatch time it arrived at; the asserts
        /// read the arguments as manikin id, sample time, value and, for peaks, a flag.
        /// </summary>
        private readonly List<Tuple<ManikinEvents, object[], long>> data = new List<Tuple<ManikinEvents, object[], long>>();
        /// <summary>
        /// Countdown texts as (time, manikin id, text), in arrival order.
        /// </summary>
        private readonly List<Tuple<long, int, string>> timer = new List<Tuple<long, int, string>>();
        /// <summary>
        /// Results as (payload, event kind, manikin id); TEST_RESULT payloads are dictionaries,
        /// HIGHSCORE_LIST payloads ArrayLists of rows.
        /// </summary>
        private readonly List<Tuple<object, ManikinEvents, int>> results = new List<Tuple<object, ManikinEvents, int>>();
        private readonly ManikinCommunicationWrapper wrapper;

        public ManikinJobsTests()
        {
            // The first callback takes an event kind and its arguments, the second a manikin id
            // and a timer text, the third a result, its kind and an id.
            wrapper = new ManikinCommunicationWrapper((e, a) => data.Add(Tuple.Create(e, a, clock.ElapsedMilliseconds)),
                (id, t) => timer.Add(Tuple.Create(clock.ElapsedMilliseconds, id, t)),
                (r, e, id) => results.Add(Tuple.Create(r, e, id)));
            // Clears adult settings that an earlier test or run may have saved to the settings
            // store.
            wrapper.ResetSettingsToDefault(false);
            // Each test instance gets its own file, so one test's session never replays in
            // another.
            Environment.SetEnvironmentVariable("MANIKINCOM2_SESSION", sessionFile);
        }

        public void Dispose()
        {
            // Disconnect before deleting the file the connected manikins replay from.
            wrapper.DisconnectManikins();
            wrapper.ResetSettingsToDefault(false);
            File.Delete(sessionFile);
        }

        // Messages {msgid, data, time} of compressions to `depth` mm every 560 ms (about 107/min).
        private static IEnumerable<int[]> Comps(int from, int count, int depth = 55)
        {
            // For depth 55, integer division gives 0, 13, 27, 41, 55, 41, 27, 13; at one sample
            // every 20 ms, the peak lands 80 ms into each compression.
            int[] shape = { 0, depth / 4, depth / 2, 3 * depth / 4, depth, 3 * depth / 4, depth / 2, depth / 4 };
            // Each compression spans 28 samples of 20 ms, which is 560 ms: the first 8 follow the
            // shape and the other 20 are zero, leaving a release between compressions. 60000 / 560
            // ≈ 107 per minute. Comps(20, 4) ends with a sample at 20 + 20 · 111 = 2240 ms.
            for (int i = 0; i < count * 28; i++) { yield return new[] { 1028, i % 28 < 8 ? shape[i % 28] : 0, from + 20 * i }; }
        }

        // One ventilation of `volume` ml lasting 800 ms.
        private static IEnumerable<int[]> Vent(int from, int volume = 550)
        {
            // 41 samples 20 ms apart form a triangle that rises to the full volume at i = 20 (400
            // ms in) and falls back to zero at i = 40; for 550 ml, i = 10 gives 275.
            for (int i = 0; i <= 40; i++) { yield return new[] { 1027, volume * (20 - Math.Abs(20 - i)) / 20, from + 20 * i }; }
        }

        /// <summary>
        /// Builds one manikin block: a "manikin" header line, then every message of all parts as
        /// "msgid data time", merged by time. The tests read the header fields back as type, a
        /// number (the port of a TCP manikin), an address, a variant and a name, with "-" where one
        /// is unset.
        /// </summary>
        private static string Manikin(string header, params IEnumerable<int[]>[] parts)
        {
            // OrderBy is stable, so messages with equal times keep their part order.
            var lines = parts.SelectMany(p => p).OrderBy(m => m[2]).Select(m => string.Join(" ", m));
            return "manikin " + header + Environment.NewLine + string.Join(Environment.NewLine, lines);
        }

        /// <summary>
        /// Writes the session only when manikins are given, so a later Connect with none replays
        /// the file already written, as the networked test needs.
        /// </summary>
        private void Connect(int expected, params string[] manikins)
        {
            if (manikins.Length > 0) { File.WriteAllLines(sessionFile, manikins); }
            foreach (string type in Types) { wrapper.AddAllowedManikin(type); }
            // Fast detection here; the first test tries the slow mode.
            Assert.True(wrapper.ConnectManikins(ManikinDetectMode.MAN_DETECT_FAST));
            Assert.Equal(expected, wrapper.GetNumberOfManikinsConnected());
        }

        private void Poll()
        {
            // Polling starts first and the clock restarts after it, so recorded times are measured
            // from the start of polling.
            wrapper.StartPollingTheManikins();
            clock.Restart();
        }

        private void Pump(int ms, Func<bool> until = null)
        {
            Stopwatch watch = Stopwatch.StartNew();
            // Runs for up to ms milliseconds and leaves early once until returns true; because
            // until is checked before each round, a condition already met pumps nothing.
            while (watch.ElapsedMilliseconds < ms && (until == null || !until()))
            {
                // DoEvents lets WinForms timers and the callbacks they trigger run; the 5 ms sleep
                // keeps the loop from spinning.
                Application.DoEvents();
                Thread.Sleep(5);
            }
        }

        /// <summary>
        /// The argument arrays of one event kind, in arrival order.
        /// </summary>
        private List<object[]> Events(ManikinEvents e)
        {
            return data.Where(d => d.Item1 == e).Select(d => d.Item2).ToList();
        }

        private List<Dictionary<string, object>> TestResults(int id = 1)
        {
            // Only TEST_RESULT entries for the given manikin id, cast to the dictionary that
            // carries the scores.
            return results.Where(r => r.Item2 == ManikinEvents.TEST_RESULT && r.Item3 == id).Select(r => (Dictionary<string, object>)r.Item1).ToList();
        }

        private static void AssertScored(Dictionary<string, object> result, int minCompressions)
        {
            // Good compressions at 55 mm: ScoringLibrary gives a clearly positive score.
            Assert.InRange(Convert.ToDouble(result["TotalCprScore"]), 50, 100);
            Assert.InRange(Convert.ToDouble(result["CompressionScore"]), 50, 100);
            Assert.InRange((int)result["TotalCompressions"], minCompressions, 1000);
            // Every Comps compression peaks at exactly 55, so the mean depth is exact.
            Assert.Equal(55.0, Convert.ToDouble(result["CompressionMeanDepth"]));
        }

        private void SetTestTime(int seconds)
        {
            // The value goes in as a string into the adult set (false); the settings tests show
            // such a value loading back as a number.
            wrapper.SaveSettings(new Hashtable { { "TestTime", seconds.ToString() } }, false);
        }

        [Fact]
        public void ConnectFindsTheAllowedTypesBehindTheProgressDialogAndDisconnectDropsThem()
        {
            // Two USB manikins of different types; neither connects until its type is allowed.
            File.WriteAllLines(sessionFile, new[] { Manikin("BLS2010_Adult 0 - - Anne"), Manikin("RAMS 3 - - Ram") });
            wrapper.ShowDebug(true);
            // No type is allowed yet, so connecting fails.
            Assert.False(wrapper.ConnectManikins(ManikinDetectMode.MAN_DETECT_SLOW));

            wrapper.AddAllowedManikin("RAMS");
            Assert.True(wrapper.ConnectManikins(ManikinDetectMode.MAN_DETECT_SLOW));
            Assert.Equal(1, wrapper.GetNumberOfManikinsConnected());
            Assert.Equal("Ram", wrapper.GetManikinUserdefinedName(1));
            // The slow detection's progress dialog must be gone by the time ConnectManikins
            // returns.
            Assert.Empty(Application.OpenForms.Cast<Form>());

            wrapper.AddAllowedManikin("BLS2010_Adult");
            // A new connect replaces the previous set; the asserted names follow the file order,
            // adult first.
            Assert.True(wrapper.ConnectManikins(ManikinDetectMode.MAN_DETECT_FAST));
            Assert.Equal(new[] { "Anne", "Ram" }, new[] { wrapper.GetManikinUserdefinedName(1), wrapper.GetManikinUserdefinedName(2) });

            wrapper.DisconnectManikins();
            Assert.Equal(0, wrapper.GetNumberOfManikinsConnected());
        }

        [Fact]
        public void NetworkedManikinsAreFoundListedAndConnectedOnceAllowed()
        {
            // Only the _TCP manikin shows up in the network search.
            File.WriteAllLines(sessionFile, new[] { Manikin("BLS2010_Adult_TCP 5000 127.0.0.1 - Net1"), Manikin("BLS2010_Adult 0 - - Usb") });
            int found = -1;
            // The callback must have run before StartSearchForNetworkedManikins returns, because
            // found is asserted right after.
            wrapper.StartSearchForNetworkedManikins(n => found = n);
            Assert.Equal(1, found);

            NetworkedManikinInfo info;
            // The index is zero-based; past the end of the found list the call answers false.
            Assert.False(wrapper.GetNetworkedManikinInfo(1, out info));
            Assert.True(wrapper.GetNetworkedManikinInfo(0, out info));
            Assert.Equal(new object[] { "Net1", "127.0.0.1", 5000 }, new object[] { info.Id, info.Ip, info.Port });

            // Although Connect allows BLS2010_Adult_TCP, the networked manikin connects only after
            // AddAllowedNetworkedManikin.
            Connect(1);
            Assert.True(wrapper.AddAllowedNetworkedManikin(info));
            wrapper.DisconnectManikins();
            // Reuses the session file written above; now both connect, the networked one as id 1.
            Connect(2);
            Assert.Equal(new[] { "127.0.0.1", "" }, new[] { wrapper.GetIpAddress(1), wrapper.GetIpAddress(2) });
        }

        [Fact]
        public void PollingSendsSamplesAndEventsUntilStopped()
        {
            // Timeline: four compressions from 20 to 2240 ms, ventilations at 2300–3100 and
            // 3200–4000 ms, and the 1031 and 1032 messages between 600 and 1000 ms.
            Connect(1, Manikin("BLS2010_Adult 0 - - Anne", Comps(20, 4), Vent(2300), Vent(3200),
                new[] { new[] { 1031, 2, 600 }, new[] { 1031, 0, 1000 }, new[] { 1032, 3, 700 }, new[] { 1032, 2, 800 } }));
            Poll();
            // Waits for the second ventilation to complete, at about 4 s, with a second of slack.
            Pump(5000, () => Events(ManikinEvents.LM_VENT_COMPLETE).Count == 2);
            wrapper.StopPollingTheManikins();

            // Peak values arrive boxed as short, so they are unboxed as short before widening to
            // int.
            Assert.Equal(new[] { 55, 55, 55, 55 }, Events(ManikinEvents.LM_COMP_PEAK).Select(a => (int)(short)a[2]));
            Assert.Equal(4, Events(ManikinEvents.LM_COMP_ATTEMPT).Count);
            Assert.Equal(4, Events(ManikinEvents.LM_COMP_COMPLETE).Count);
            Assert.Equal(4, Events(ManikinEvents.LM_HANDSOFF).Count);
            // The 560 ms period gives about 107 per minute, checked against 100–115.
            Assert.All(Events(ManikinEvents.LM_COMP_RATE), a => Assert.InRange((int)a[2], 100, 115));
            Assert.Equal(new[] { 550, 550 }, Events(ManikinEvents.LM_VENT_PEAK).Select(a => (int)(short)a[2]));
            Assert.Equal(2, Events(ManikinEvents.LM_VENT_ATTEMPT).Count);
            Assert.Equal(55, Events(ManikinEvents.LM_COMP).Max(a => (int)a[2]));
            Assert.Equal(550, Events(ManikinEvents.LM_VENT).Max(a => (int)a[2]));
            // Flattened (id, time, value) triples: the 1031 message with data 2 comes out true,
            // the one with 0 false.
            Assert.Equal(new object[] { 1, 600, true, 1, 1000, false }, Events(ManikinEvents.LM_HANDPOS_EVENT).SelectMany(a => a));
            // The two 1032 messages yield a single status event, at 700 ms.
            Assert.Equal(new object[] { 1, 700, 1 }, Events(ManikinEvents.LM_STATUS).Single());

            // After StopPollingTheManikins no further non-zero ventilation samples arrive, though
            // the loop keeps pumping for 300 ms.
            int count = data.Count(d => d.Item1 == ManikinEvents.LM_VENT && (int)d.Item2[2] > 0);
            Pump(300);
            Assert.Equal(count, data.Count(d => d.Item1 == ManikinEvents.LM_VENT && (int)d.Item2[2] > 0));
        }

        [Fact]
        public void OnlyStrictlyRisingTimestampsPassPerChannel()
        {
            // A raw session joined with "\n": compression times 20, 40, 40, 30, 60 and ventilation
            // times 20, 40, 20, 60, each channel judged on its own.
            Connect(1, "manikin RAMS 0\n1028 1 20\n1027 1 20\n1028 2 40\n1028 3 40\n1027 2 40\n1028 4 30\n1027 3 20\n1028 5 60\n1027 4 60");
            Poll();
            Pump(300);
            // Zeros left out: the stall watchdog may add one.
            Assert.Equal(new object[] { 20, 1, 40, 2, 60, 5 }, Events(ManikinEvents.LM_COMP).Where(a => (int)a[2] > 0).SelectMany(a => a.Skip(1)));
            // Compression value 3 (40 again) and value 4 (30, going back) are dropped, as is
            // ventilation value 3 (20 after 40). The shared times 20 and 40 still pass on the
            // other channel. Skip(1) drops the id, leaving time and value.
            Assert.Equal(new object[] { 20, 1, 40, 2, 60, 4 }, Events(ManikinEvents.LM_VENT).Where(a => (int)a[2] > 0).SelectMany(a => a.Skip(1)));
        }

        [Fact]
        public void ManikinInformationComesFromTheConnectedManikins()
        {
            // The fourth header field is the variant and the last is the name.
            Connect(2, Manikin("BLS2010_Adult 0 - Adult-variant Anne"), Manikin("BLS2010_Infant 2 - - Baby"));
            Assert.True(wrapper.HasInfantManikin());
            Poll();

            ManikinInfoStruct adult = wrapper.GetManikinInfo(1), infant = wrapper.GetManikinInfo(2);
            // The type comes back without its BLS2010_ prefix.
            Assert.Equal(new[] { "Adult", "Adult-variant", "Anne" }, new[] { adult.manikinType, adult.manikinVariant, adult.manikinUserDefinedName });
            Assert.Equal(new[] { "Infant", "Baby" }, new[] { infant.manikinType, infant.manikinUserDefinedName });
            Assert.Equal("", wrapper.GetIpAddress(1));

            // Connecting again with only a RAMS replaces both manikins, and HasInfantManikin
            // follows the new set.
            Connect(1, Manikin("RAMS 0"));
            Assert.False(wrapper.HasInfantManikin());
        }

        [Fact]
        public void IdsOutsideOneToTheConnectedCountAnswerNothing()
        {
            // The file holds seven manikins but six connect, so ids run from 1 to 6.
            Connect(6, Enumerable.Range(1, 7).Select(i => Manikin("RAMS " + i + " - - M" + i)).ToArray());
            Assert.Equal("M6", wrapper.GetManikinUserdefinedName(6));
            // Ids 0 and 7 give an empty name; -1 gives an info struct with a null type.
            Assert.Equal("", wrapper.GetManikinUserdefinedName(7));
            Assert.Equal("", wrapper.GetManikinUserdefinedName(0));
            Assert.Null(wrapper.GetManikinInfo(-1).manikinType);
        }

        [Fact]
        public void SpecificOrderMovesTheListedIdsToTheFrontInTurn()
        {
            Connect(3, Manikin("RAMS 0 - - A"), Manikin("RAMS 0 - - B"), Manikin("RAMS 0 - - C"));
            // Trace: 3 moves to the front (C, A, B), 1 takes the next place (still C, A, B), and
            // the unlisted B follows.
            wrapper.SetManikinsIdInSpecificOrder(new List<int> { 3, 1 });
            Assert.Equal(new[] { "C", "A", "B" }, Enumerable.Range(1, 3).Select(wrapper.GetManikinUserdefinedName));
        }

        // The ids that the peaks of compressions to `depth` mm came with since the last Clear.
        private IEnumerable<int> PeakIds(int depth)
        {
            // Each peak carries the manikin id in a[0] and the depth, boxed as short, in a[2];
            // Distinct keeps each id once.
            return Events(ManikinEvents.LM_COMP_PEAK).Where(a => (short)a[2] == depth).Select(a => (int)a[0]).Distinct();
        }

        [Fact]
        public void InactiveManikinsAreTerminatedTheRestRenumberedAndANewOrderRenumbersLaterCallbacks()
        {
            // Idle sends a single zero sample. Active compresses to 55 mm and Deep to 60 mm, each
            // for 12 · 560 = 6720 ms, long enough for every Pump below.
            Connect(3, Manikin("RAMS 0 - - Idle", new[] { new[] { 1028, 0, 20 } }), Manikin("RAMS 0 - - Active", Comps(20, 12)),
                Manikin("RAMS 0 - - Deep", Comps(20, 12, 60)));
            Poll();
            // Waits until Deep has peaked; by then Active's peaks have come with id 2.
            Pump(2000, () => PeakIds(60).Any());
            Assert.Equal(new[] { 2 }, PeakIds(55));
            // Idle never compressed and is dropped. Active becomes id 1 and Deep id 2, also in the
            // ids that later callbacks carry.
            wrapper.TerminateTheManikinsThatAreNotActivated();

            Assert.Equal(2, wrapper.GetNumberOfManikinsConnected());
            Assert.Equal(new[] { "Active", "Deep" }, new[] { wrapper.GetManikinUserdefinedName(1), wrapper.GetManikinUserdefinedName(2) });
            data.Clear();
            Pump(1200);
            Assert.Equal(new[] { 1 }, PeakIds(55));
            Assert.Equal(new[] { 2 }, PeakIds(60));
            // Id 2 now means Deep, so this test's mean depth is 60.
            wrapper.StartTest(2);
            Pump(1200);
            wrapper.StopTest(2);
            Assert.Equal(60.0, Convert.ToDouble(TestResults(2).Single()["CompressionMeanDepth"]));

            // Listing 2 first swaps them, so later callbacks carry Deep as 1 and Active as 2.
            wrapper.SetManikinsIdInSpecificOrder(new List<int> { 2 });
            data.Clear();
            Pump(1200);
            Assert.Equal(new[] { 1 }, PeakIds(60));
            Assert.Equal(new[] { 2 }, PeakIds(55));
        }

        [Fact]
        public void PracticeKeepsTheLiveDataFlowingWithoutATest()
        {
            // Five compressions run until 2820 ms. The first 600 ms of pumping covers only the
            // peak at 100 ms, leaving the peaks at 660 and 1220 ms for practice.
            Connect(1, Manikin("RAMS 0", Comps(20, 5)));
            Poll();
            Pump(600);
            wrapper.StartPractice();
            data.Clear();
            Pump(2500, () => Events(ManikinEvents.LM_COMP_PEAK).Count >= 2);
            Assert.Equal(2, Events(ManikinEvents.LM_COMP_PEAK).Count);
            // Practice passes live peaks on but starts no countdown and produces no result.
            Assert.Empty(timer);
            Assert.Empty(results);
        }

        [Fact]
        public void CountdownStartsAtTheFirstAttemptAndItsEndSendsTheScoredResult()
        {
            // A two-second test in the adult settings; Dispose resets it.
            SetTestTime(2);
            // A zero sample at 20 ms, then compressions from 500 to 3840 ms, outlasting the
            // two-second countdown that starts with the first attempt.
            Connect(1, Manikin("BLS2010_Adult 0", new[] { new[] { 1028, 0, 20 } }, Comps(500, 6)));
            Poll();
            wrapper.StartTest(1);
            Pump(5000, () => TestResults().Count > 0);

            // The full time is sent first and "00:00" last.
            Assert.Equal("00:02", timer[0].Item3);
            Assert.Equal("00:00", timer.Last().Item3);
            // Each second from the first attempt on (a tick that comes early adds one more).
            long attempt = data.First(d => d.Item1 == ManikinEvents.LM_COMP_ATTEMPT).Item3;
            // Offsets of the later ticks from the first attempt, in whole seconds: ticks at about
            // 1000 and 2000 ms round to 1 and 2.
            List<int> seconds = timer.Skip(1).Select(t => (int)Math.Round((t.Item1 - attempt) / 1000.0)).ToList();
            Assert.InRange(seconds.Count, 2, 3);
            Assert.Equal(Enumerable.Range(1, seconds.Count), seconds);
            // Two seconds at 560 ms per compression hold at least three.
            AssertScored(TestResults().Single(), 3);
            // No ventilations were given: their volume percentages say "no data".
            Assert.Equal(new object[] { -1, -1, -1 }, ((Dictionary<string, object>)TestResults().Single()["VentilationVolumeStatsPercentage"]).Values);
        }

        [Fact]
        public void StopTestSendsTheScoredResultOfTheSessionSoFar()
        {
            // A RAMS manikin: its hand position goes through the observer into the result.
            Connect(1, Manikin("RAMS 0", Comps(20, 2), Comps(3600, 2), Vent(1400), new[] { new[] { 1031, 2, 560 }, new[] { 1031, 0, 1000 } }));
            // Timeline: two compressions from 20 to 1120 ms, a ventilation from 1400 to 2200 ms,
            // and two more compressions from 3600 to 4700 ms; the 1031 messages come at 560 and
            // 1000 ms.
            Poll();
            wrapper.StartTest(1);
            // Waits for the fourth compression to complete, at about 4.7 s.
            Pump(5000, () => Events(ManikinEvents.LM_COMP_COMPLETE).Count == 4);
            wrapper.StopTest(1);

            Assert.Contains(Events(ManikinEvents.LM_HANDSOFF), a => (int)a[2] >= 2);
            // The fourth argument of each peak is a flag; only the second compression, which peaks
            // at 660 ms between the two 1031 messages, has it false.
            Assert.Equal(new[] { true, false, true, true }, Events(ManikinEvents.LM_COMP_PEAK).Select(a => (bool)a[3]));
            Dictionary<string, object> result = TestResults().Single();
            // Three of the four peaks flagged true give 75 %.
            Assert.Equal(75.0, Convert.ToDouble(result["CorrectHandPosition"]));
            AssertScored(result, 4);
            Assert.Equal(1, (int)result["TotalVentilations"]);
            // The gap from 1120 to 3600 ms keeps the average hands-off time at 2 s or more.
            Assert.True(Convert.ToDouble(result["AverageHandsOffTime"]) >= 2);
            // The 2.9 s pause and the one going on at the stop leave about a third of the 4.7 s
            // between the first and the last compression sample to the compressions.
            Assert.InRange(Convert.ToDouble(result["FlowFractionPercent"]), 25, 45);
        }

        [Fact]
        public void VentilationOnlyTestIsScoredWithoutCompressionsAndRateSamples()
        {
            // Cpr is set to 2 in the adult set, the mode number that ScoringTests uses for
            // ventilations alone.
            wrapper.SaveSettings(new Hashtable { { "Cpr", 2 } }, false);
            // A zero compression sample at 20 ms and one ventilation from 40 to 840 ms, with no
            // compressions.
            Connect(1, Manikin("RAMS 0", new[] { new[] { 1028, 0, 20 } }, Vent(40)));
            Poll();
            wrapper.StartTest(1);
            Pump(3000, () => Events(ManikinEvents.LM_VENT_COMPLETE).Count == 1);
            wrapper.StopTest(1);

            Dictionary<string, object> result = TestResults().Single();
            Assert.InRange(Convert.ToDouble(result["TotalCprScore"]), 50, 100);
            Assert.Equal(1, (int)result["TotalVentilations"]);
            // One ventilation gives no rate: its percentages say "no data".
            Assert.Equal(new object[] { -1, -1, -1 }, ((Dictionary<string, object>)result["VentilationRateStatsPercentage"]).Values);
        }

        [Fact]
        public void TestStoppedBeforeAnyAttemptOrCancelledSendsNoResult()
        {
            // A three-second test. The compressions begin only at 1500 ms, so the first StopTest,
            // at about 400 ms, comes before any attempt.
            SetTestTime(3);
            Connect(1, Manikin("RAMS 0", new[] { new[] { 1028, 0, 20 } }, Comps(1500, 6)));
            Poll();
            wrapper.StartTest(1);
            Pump(400);
            wrapper.StopTest(1);
            wrapper.StartTest(1);
            // Waits for more than two countdown texts, meaning the start text and at least two
            // ticks.
            Pump(4000, () => timer.Count > 2);
            wrapper.CancelTest(1);
            int ticks = timer.Count;
            // Two and a half more seconds would reach the end of the countdown had it kept
            // running; no tick and no result may come.
            Pump(2500);

            Assert.Empty(results);
            Assert.Equal(ticks, timer.Count);
        }

        [Fact]
        public void AllVariantsActOnEveryManikin()
        {
            // Both manikins compress for 8 · 560 = 4480 ms, which covers both rounds below.
            Connect(2, Manikin("RAMS 0", Comps(20, 8)), Manikin("BLS2010_Adult 0", Comps(20, 8)));
            Poll();
            wrapper.StartTestAll();
            Pump(1000);
            wrapper.StopTestAll();
            // One second at 560 ms per compression leaves at least one compression in each result.
            AssertScored(TestResults(1).Single(), 1);
            AssertScored(TestResults(2).Single(), 1);

            wrapper.StartTestAll();
            Pump(800);
            // The cancelled round adds nothing, so the two results are still those of the stopped
            // round.
            wrapper.CancelTestAll();
            Pump(500);
            Assert.Equal(2, results.Count);
        }

        [Fact]
        public void SavedTestReachesTheHighScoreListHighlighted()
        {
            Connect(1, Manikin("BLS2010_Adult 0", Comps(20, 2)));
            Poll();
            wrapper.StartTest(1);
            Pump(1500, () => Events(ManikinEvents.LM_COMP_PEAK).Count == 2);
            wrapper.StopTest(1);
            string score = Convert.ToString(TestResults().Single()["TotalCprScore"]);

            // A fresh name, so that Single finds exactly this test's row even if the list holds
            // others.
            string name = "Jobs" + Guid.NewGuid().ToString("N").Substring(0, 8);
            wrapper.SaveTest(1, name);
            // SaveTest answers through the result callback with a HIGHSCORE_LIST; the last such
            // entry is used.
            ArrayList list = (ArrayList)results.Last(r => r.Item2 == ManikinEvents.HIGHSCORE_LIST).Item1;
            ArrayList row = list.Cast<ArrayList>().Single(r => (string)r[0] == name);
            // Row layout as read here: name at 0, the score at 3 as the same string as in the
            // result, and the highlight flag at 4.
            Assert.Equal(score, row[3]);
            Assert.Equal(true, row[4]);
        }
    }
}
