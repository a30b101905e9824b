/*
 * Tests the high score list, the result files and the export of ManikinCommunicationWrapper
 * against one finished test. FinishedTestRun replays a session of ten compressions once for the
 * whole class. Each test then saves that same result on manikin 1 under a name of its own. The
 * test constructor deletes both list files and clears the collected callbacks, so a test sees only
 * the events it caused. LastResult picks the newest event of a kind and requires manikin id -1.
 * Some tests write list or result files directly to set up sorting and older formats.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Threading;
using System.Windows.Forms;
using ManikinCommunication;
using ManikinCommunication.HighScore.Export;
using Xunit;

namespace Tests.ManikinCommunication
{
    /// <summary>
    /// One finished test on one manikin, run the way the calling program runs it: the stand-in
    /// driver replays a session file written here, the wrapper connects, polls, starts the test,
    /// pumps messages while the samples arrive, then stops it. Every SaveTest saves this result.
    /// </summary>
    public class FinishedTestRun : IDisposable
    {
        /// <summary>
        /// Every callback the wrapper makes lands here as result, event and manikin id, newest
        /// last.
        /// </summary>
        public readonly List<Tuple<object, ManikinEvents, int>> Results = new List<Tuple<object, ManikinEvents, int>>();
        public readonly ManikinCommunicationWrapper Wrapper;

        public FinishedTestRun()
        {
            // Ten compressions of 55 mm, 20 ms apart, as a manikin sends them.
            var lines = new List<string> { "manikin BLS2010_Adult 0", "1028 0 20", "1027 0 20" };
            // One compression's depth curve is 16 samples rising to 55 and back to 0. Ten repeats
            // give 160 samples at 40, 60 and so on up to 3220 ms, leaving time at 3240.
            int[] depths = { 11, 22, 32, 41, 48, 52, 55, 52, 48, 41, 32, 22, 11, 0, 0, 0 };
            int time = 40;
            for (int i = 0; i < 10; i++)
            {
                foreach (int depth in depths) { lines.Add("1028 " + depth + " " + time); time += 20; }
            }
            string session = Path.Combine(Path.GetTempPath(), "HighScoreTests-session.txt");
            File.WriteAllLines(session, lines);
            // Set before the wrapper is created and connects, so the replay reads this file.
            Environment.SetEnvironmentVariable("MANIKINCOM2_SESSION", session);

            // The callback appends every reported event to Results.
            Wrapper = new ManikinCommunicationWrapper(null, null, (r, e, id) => Results.Add(Tuple.Create(r, e, id)));
            Wrapper.ResetSettingsToDefault(false);
            Wrapper.AddAllowedManikin("BLS2010_Adult");
            Assert.True(Wrapper.ConnectManikins(ManikinDetectMode.MAN_DETECT_FAST));
            Wrapper.StartPollingTheManikins();
            Wrapper.StartTest(1);
            // With time at 3240, the loop pumps messages for about 4.7 s, covering every sample
            // plus 1.5 s for the result to arrive.
            DateTime end = DateTime.Now.AddMilliseconds(time + 1500);
            while (DateTime.Now < end) { Application.DoEvents(); Thread.Sleep(5); }
            Wrapper.StopTest(1);
            // The fixture fails if manikin 1 produced no TEST_RESULT, so every test starts with a
            // finished test to save.
            Assert.Contains(Results, r => r.Item2 == ManikinEvents.TEST_RESULT && r.Item3 == 1);
        }

        public void Dispose()
        {
            Wrapper.DisconnectManikins();
        }
    }

    // The data folder is $HOME/<app folder> (tests.runsettings points HOME at a scratch folder that
    // outlives a run): every test resets the lists it reads and uses names of its own.
    [Collection("WinForms")]
    public class HighScoreTests : IClassFixture<FinishedTestRun>
    {
        /// <summary>
        /// Derived from the settings file's folder, so it follows the HOME redirect described
        /// above.
        /// </summary>
        private static readonly string HighScoreDir = Path.Combine(Path.GetDirectoryName(ManikinSettings.Instance().AbsoluteSettingsFilePath), "HighScore");
        private static readonly string CompetitionList = Path.Combine(HighScoreDir, "CompetitionScore.xml");
        private static readonly string ClassroomList = Path.Combine(HighScoreDir, "ClassroomScore.xml");
        /// <summary>
        /// Static and incremented for every name, so two names made in the same second still
        /// differ.
        /// </summary>
        private static int count;

        private readonly FinishedTestRun run;
        private readonly ManikinCommunicationWrapper wrapper;

        public HighScoreTests(FinishedTestRun run)
        {
            this.run = run;
            wrapper = run.Wrapper;
            // Mode 1 deletes the classroom list, as the reset test below checks. Clearing Results
            // matters because the fixture is shared, so LastResult must see only this test's
            // events.
            wrapper.ResetHighScoreList(0);
            wrapper.ResetHighScoreList(1);
            run.Results.Clear();
        }

        private static string UniqueName(string job)
        {
            // For example, UniqueName("Save") made at 10:15:30 as the third call gives
            // Save1015303.
            return job + DateTime.Now.ToString("HHmmss") + (++count);
        }

        private object LastResult(ManikinEvents manikinEvent)
        {
            var last = run.Results.Last(r => r.Item2 == manikinEvent);
            // List and loaded-result events carry manikin id -1 rather than a manikin number.
            Assert.Equal(-1, last.Item3);
            return last.Item1;
        }

        // Rows are [name, date, time, score, highlight].
        private List<ArrayList> LastList()
        {
            return ((ArrayList)LastResult(ManikinEvents.HIGHSCORE_LIST)).Cast<ArrayList>().ToList();
        }

        private ArrayList Row(string name)
        {
            // Single fails the test if the name is absent or appears twice.
            return LastList().Single(row => (string)row[0] == name);
        }

        private static string ResultFilePath(ArrayList row)
        {
            // A row of Save1, 01.01.2000 and 10:00 maps to Save1_01012000_1000.xml.
            return Path.Combine(HighScoreDir, "CompetitionScore", string.Format("{0}_{1}_{2}.xml",
                row[0], ((string)row[1]).Replace(".", ""), ((string)row[2]).Replace(":", "")));
        }

        private static void WriteList(string path, params string[] nameScoreDateTime)
        {
            // Each argument is split on spaces into name, score, date and time, so names here must
            // not contain spaces.
            string entries = string.Concat(nameScoreDateTime.Select(e => e.Split(' ')).Select(e => string.Format(
                "<highScoreEntry name=\"{0}\" score=\"{1}\" date=\"{2}\" time=\"{3}\" />", e[0], e[1], e[2], e[3])));
            Directory.CreateDirectory(HighScoreDir);
            File.WriteAllText(path, "<data>" + entries + "</data>");
        }

        [Fact]
        public void SaveTestWritesTheResultFileAndSendsTheListWithTheEntryHighlighted()
        {
            string name = UniqueName("Save");
            // Saving highlights the new row at index 4 and writes it into the competition list
            // file.
            wrapper.SaveTest(1, name);

            ArrayList row = Row(name);
            Assert.True((bool)row[4]);
            Assert.Contains("name=\"" + name + "\"", File.ReadAllText(CompetitionList));
            string result = File.ReadAllText(ResultFilePath(row));
            Assert.Contains("<TotalCprScore>" + row[3] + "</TotalCprScore>", result);
            Assert.Contains("<Settings>", result);
        }

        [Fact]
        public void SaveTestAllSavesTheNamedManikinsThatAreConnected()
        {
            string name = UniqueName("All");
            string notConnected = UniqueName("Two");
            // Only manikin 1 is connected, so the name given for manikin 2 must not appear.
            wrapper.SaveTestAll(new Hashtable { { 1, name }, { 2, notConnected } });

            Assert.True((bool)Row(name)[4]);
            Assert.True(File.Exists(ResultFilePath(Row(name))));
            Assert.DoesNotContain(LastList(), row => (string)row[0] == notConnected);
        }

        [Fact]
        public void LoadHighScoreListSendsTheSortedListOfTheCurrentScoringMode()
        {
            // Written out of order: a save sorts the list, best score first, name breaking ties.
            WriteList(CompetitionList, "Z_Low 0 01.01.2000 10:00", "A_High 100 01.01.2000 10:00");
            WriteList(ClassroomList, "Room 80 01.01.2000 10:00");
            // A_High at 100 comes first and Z_Low at 0 last. Even if the new score tied either
            // one, its name starting with Sort would sort between them.
            wrapper.SaveTest(1, UniqueName("Sort"));

            wrapper.LoadHighScoreList();
            List<ArrayList> list = LastList();
            Assert.Equal(3, list.Count);
            Assert.Equal("A_High", list[0][0]);
            Assert.Equal("Z_Low", list[2][0]);
            // Rows are highlighted only by a save; a plain load highlights nothing.
            Assert.All(list, row => Assert.False((bool)row[4]));

            try
            {
                // Scoring 1 switches to the classroom list, which holds only the row written
                // above. The finally block puts competition mode back for later tests.
                wrapper.SaveSettings(new Hashtable { { "Scoring", 1 } }, false);
                wrapper.LoadHighScoreList();
                Assert.Equal(new[] { "Room" }, LastList().Select(row => (string)row[0]));
            }
            finally
            {
                wrapper.ResetSettingsToDefault(false);
            }
        }

        [Fact]
        public void LoadCprResultSendsTheSavedResultWithItsSettings()
        {
            string name = UniqueName("Load");
            try
            {
                // The settings in force at the save are stored with the result.
                wrapper.SaveSettings(new Hashtable { { "TestTime", 95 } }, false);
                wrapper.SaveTest(1, name);
            }
            finally
            {
                // Defaults are restored before the load, so TestTime 95 in the loaded result can
                // only come from the settings stored with it.
                wrapper.ResetSettingsToDefault(false);
            }
            ArrayList row = Row(name);

            wrapper.LoadCprResult(name, (string)row[1], (string)row[2]);

            var result = (Dictionary<string, object>)LastResult(ManikinEvents.TEST_RESULT);
            Assert.Equal(name, result["Name"]);
            Assert.Equal(row[1], result["Date"]);
            // Compared as text: the list's score against the ToString of the loaded score.
            Assert.Equal(row[3], result["TotalCprScore"].ToString());
            Assert.Equal(95, ((Dictionary<string, object>)result["Settings"])["TestTime"]);
        }

        [Fact]
        public void LoadCprResultOfAResultThatDoesNotExistSendsNoResult()
        {
            wrapper.LoadCprResult(UniqueName("Missing"), "01.01.2000", "10:00");

            // Results was cleared in the constructor, so any TEST_RESULT here would have come from
            // this call.
            Assert.DoesNotContain(run.Results, r => r.Item2 == ManikinEvents.TEST_RESULT);
        }

        [Fact]
        public void LoadCprResultDecodesAnOlderFileWithoutSamplesAndDotDecimalsUnderACommaCulture()
        {
            string old = UniqueName("Old");
            string current = UniqueName("Dot");
            string folder = Path.Combine(HighScoreDir, "CompetitionScore");
            Directory.CreateDirectory(folder);
            // This file is named by the name alone, with no date or time, and holds only a total,
            // yet it still loads for the date and time asked.
            File.WriteAllText(Path.Combine(folder, old + ".xml"), "<result>\n  <TotalCprScore>80</TotalCprScore>\n</result>");
            File.WriteAllText(Path.Combine(folder, current + "_01012000_1000.xml"),
                "<result>\n  <TotalCprScore>81.5</TotalCprScore>\n  <Means>\n    <Depth>52.5</Depth>\n  </Means>\n</result>");
            CultureInfo culture = Thread.CurrentThread.CurrentCulture;
            try
            {
                // Under de-DE a comma is the decimal mark, so 81.5 must still be read as 81.5 and
                // not as 815.
                Thread.CurrentThread.CurrentCulture = new CultureInfo("de-DE");
                wrapper.LoadCprResult(old, "01.01.2000", "10:00");
                var result = (Dictionary<string, object>)LastResult(ManikinEvents.TEST_RESULT);
                // Numbers come back as floats, so the total is compared with 80f.
                Assert.Equal(new object[] { old, 80f }, new[] { result["Name"], result["TotalCprScore"] });

                wrapper.LoadCprResult(current, "01.01.2000", "10:00");
                result = (Dictionary<string, object>)LastResult(ManikinEvents.TEST_RESULT);
                Assert.Equal(81.5f, result["TotalCprScore"]);
                Assert.Equal(52.5f, ((Dictionary<string, object>)result["Means"])["Depth"]);
            }
            finally
            {
                Thread.CurrentThread.CurrentCulture = culture;
            }
        }

        [Fact]
        public void DeleteHighScoreEntryRemovesTheEntryAndItsResultFile()
        {
            string gone = UniqueName("Gone");
            string kept = UniqueName("Kept");
            wrapper.SaveTest(1, gone);
            wrapper.SaveTest(1, kept);
            ArrayList row = Row(gone);

            // Returns true when the entry was found and removed.
            Assert.True(wrapper.DeleteHighScoreEntry(gone, (string)row[1], (string)row[2]));

            wrapper.LoadHighScoreList();
            Assert.DoesNotContain(LastList(), r => (string)r[0] == gone);
            Assert.False(File.Exists(ResultFilePath(row)));
            // Deleting one entry leaves the other entry's result file in place.
            Assert.True(File.Exists(ResultFilePath(Row(kept))));
        }

        [Fact]
        public void ResetHighScoreListDeletesOnlyThatListFile()
        {
            string name = UniqueName("Reset");
            wrapper.SaveTest(1, name);
            string resultFile = ResultFilePath(Row(name));
            WriteList(ClassroomList, "Room 80 01.01.2000 10:00");

            wrapper.ResetHighScoreList(1);
            Assert.False(File.Exists(ClassroomList));
            Assert.True(File.Exists(CompetitionList));

            // A value that is no scoring mode resets the competition list; results stay.
            wrapper.ResetHighScoreList(7);
            Assert.False(File.Exists(CompetitionList));
            Assert.True(File.Exists(resultFile));
            wrapper.LoadHighScoreList();
            Assert.Empty(LastList());
        }

        [Fact]
        public void ExportWritesTheListAsCsvAndExcelAndLeavesTheListWritable()
        {
            string first = UniqueName("Csv");
            string second = UniqueName("Xls");
            wrapper.SaveTest(1, first);
            wrapper.SaveTest(1, second);
            ArrayList row = Row(first);
            string csv = Path.Combine(Path.GetTempPath(), "HighScoreTests-export.csv");
            string xls = Path.ChangeExtension(csv, ".xls");

            // ExportHighScoreList asks for this path in a SaveFileDialog, then calls these.
            Export("ToCSV", csv);
            Export("ToExcel", xls);

            string[] csvLines = File.ReadAllLines(csv);
            // The second line holds the header in both files. The CSV separates cells with a comma
            // and a tab, while the Excel stub uses a tab only.
            Assert.Equal("Name,\tScore (%),\tDate,\tTime", csvLines[1]);
            Assert.Contains(string.Format("{0},\t{1},\t{2},\t{3}", row[0], row[3], row[1], row[2]), csvLines);
            string[] xlsLines = File.ReadAllLines(xls);
            Assert.Equal("Name\tScore (%)\tDate\tTime", xlsLines[1]);
            Assert.Contains(string.Format("{0}\t{1}\t{2}\t{3}", row[0], row[3], row[1], row[2]), xlsLines);

            // The export must not keep the list file open: a delete rewrites it.
            Assert.True(wrapper.DeleteHighScoreEntry(first, (string)row[1], (string)row[2]));
            wrapper.LoadHighScoreList();
            Assert.Equal(new[] { second }, LastList().Select(r => (string)r[0]));
        }

        private static void Export(string method, string destination)
        {
            // Deleted first so that a file left by an earlier run cannot pass the checks.
            File.Delete(destination);
            // Reflection reaches the private static exporters, giving them the list path and the
            // destination and skipping the SaveFileDialog.
            typeof(ExportXml).GetMethod(method, BindingFlags.Static | BindingFlags.NonPublic)
                .Invoke(null, new object[] { CompetitionList, destination });
        }
    }
}
