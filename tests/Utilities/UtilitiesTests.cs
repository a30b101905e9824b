/*
 * Checks three utilities on their own. CountDown runs on WinForms timer ticks during a pumped
 * message loop. TraceLogging writes stamped lines. Performance.LogTheMemory reports each call
 * against the figures of the one before. Trace output is caught by a listener added to the global
 * Trace.Listeners for the length of one action. The WinForms collection keeps these tests from
 * running in parallel with the other classes in it.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.IO;
using System.Text.RegularExpressions;
using System.Windows.Forms;
using Utilities.Logging;
using Utilities.Timers;
using Xunit;

namespace Tests.Utilities
{
    [Collection("WinForms")]
    public class UtilitiesTests
    {
        private static string CaptureTrace(Action action)
        {
            // Removing the listener in finally keeps it from catching later output even when the
            // action throws.
            StringWriter writer = new StringWriter();
            TextWriterTraceListener listener = new TextWriterTraceListener(writer);
            Trace.Listeners.Add(listener);
            try
            {
                action();
            }
            finally
            {
                Trace.Listeners.Remove(listener);
            }
            // The writer is read only after the listener has been removed.
            return writer.ToString();
        }

        [Fact]
        public void CountDownReportsFallingTextsAndFinishesOnceAtZero()
        {
            List<string> texts = new List<string>();
            List<int> textsAtFinish = new List<int>();
            // A three-second countdown. Its texts go to texts, and the finish callback records how
            // many texts had arrived by then.
            CountDown countDown = new CountDown(3);
            countDown.SetTimerText = texts.Add;
            countDown.CallBackWhenFinishedCountDown = () => textsAtFinish.Add(texts.Count);
            countDown.StartTimer();
            countDown.Timer.Enabled = true;

            Stopwatch watch = Stopwatch.StartNew();
            // Five seconds of pumping, well past the three-second countdown, so a second finish
            // call would show up.
            while (watch.ElapsedMilliseconds < 5000)
            {
                Application.DoEvents();
                System.Threading.Thread.Sleep(10);
            }

            // Called once, right after the last text, which is "00:00".
            Assert.Equal(new List<int> { texts.Count }, textsAtFinish);
            Assert.Equal("00:00", texts[texts.Count - 1]);
            Assert.NotEqual("00:00", texts[0]);
            for (int i = 1; i < texts.Count; i++)
            {
                // Every later text stays between 00:03 and 00:00; an ordinal comparison of these
                // fixed-width strings checks that none goes up.
                Assert.Matches(@"^00:0[0-3]$", texts[i]);
                Assert.True(string.CompareOrdinal(texts[i], texts[i - 1]) <= 0, string.Join(",", texts));
            }
        }

        [Fact]
        public void TraceLoggingWritesStampedLinesWithSourceAndException()
        {
            string output = CaptureTrace(() =>
            {
                TraceLogging.WriteTraceLogging("plain line");
                TraceLogging.WriteTraceLogging("sourced line", "SomeClass");
                TraceLogging.WriteTraceExeption(new InvalidOperationException("boom"));
            });

            // The stamp is a date, three spaces and a time with four fractional digits, between <<
            // and >>.
            string stamp = @"<< \d{4}-\d{2}-\d{2}   \d{2}:\d{2}:\d{2}\.\d{4} >> ";
            Assert.Matches(stamp + "plain line", output);
            Assert.Matches(stamp + "SomeClass: sourced line", output);
            // The exception line may start with white space after the stamp.
            Assert.Matches(stamp + @"\s*ExceptionName: System.InvalidOperationException: boom", output);
        }

        [Fact]
        public void LogTheMemoryMeasuresTheSecondReportAgainstTheFirst()
        {
            // The first call sets the baseline that the second reports against.
            string first = CaptureTrace(() => global::Utilities.Performance.Performance.LogTheMemory("first"));
            string second = CaptureTrace(() => global::Utilities.Performance.Performance.LogTheMemory("second"));

            Assert.Contains("first", first);
            Assert.Contains("** Process info **", second);
            // Mono reads the memory figures afresh at each access, so they may move a little within a report.
            AssertClose(Value(first, "VirtualMemorySize64"), Value(second, "previousVirtualMemory64"));
            AssertClose(Value(first, "WorkingSet64"), Value(second, "previousWorkingSet64"));
            AssertClose(Value(second, "WorkingSet64") - Value(second, "previousWorkingSet64"), Value(second, "Difference WS mem"));
            AssertClose(Value(second, "VirtualMemorySize64") - Value(second, "previousVirtualMemory64"), Value(second, "Difference VR mem"));
        }

        private static void AssertClose(long expected, long actual)
        {
            // 8 << 20 bytes, which is 8 MiB of allowed drift.
            Assert.InRange(actual, expected - (8 << 20), expected + (8 << 20));
        }

        private static long Value(string report, string label)
        {
            // Multiline makes ^ match at every line start, so a label counts only where a line
            // begins with it; the first such line wins.
            Match match = Regex.Match(report, "^" + Regex.Escape(label) + @"\s*=\s*(-?\d+)", RegexOptions.Multiline);
            Assert.True(match.Success, label + " missing");
            return long.Parse(match.Groups[1].Value);
        }
    }
}
