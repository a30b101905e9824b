/*
 * Logs a snapshot of the current process's name, thread count, CPU times and memory counters as
 * one trace entry through TraceLogging. Two static fields keep the virtual-memory and working-set
 * sizes from the previous call, so each report also shows the change since then.
 */
using System;
using System.Diagnostics;
using Utilities.Logging;

namespace Utilities.Performance
{
    public class Performance
    {
        /// <summary>
        /// Both fields hold the sizes read by the last LogTheMemory call and start at zero, so the
        /// first report's differences equal the full current sizes.
        /// </summary>
        static long previousWorkingSet64 = 0;
        static long previousVirtualMemory64 = 0;

        /// <summary>
        /// The optional str starts the report. Each row is a label padded right to 25 characters,
        /// then "= ", then the value padded left to 30. A doubled newline closes each group of
        /// rows.
        /// </summary>
        public static void LogTheMemory(string str="")
        {
            Process currentProcess = Process.GetCurrentProcess();
            System.Text.StringBuilder sb = new System.Text.StringBuilder(str);
            sb.AppendFormat("{0}** Process info ** {0}{0}", Environment.NewLine);
            sb.AppendFormat("{2}= {1}{0}", Environment.NewLine, currentProcess.ProcessName.PadLeft(30), "ProcessName".PadRight(25));
            sb.AppendFormat("{2}= {1}{0}{0}", Environment.NewLine, currentProcess.Threads.Count.ToString().PadLeft(30),  "Threads.Count".PadRight(25));
            sb.AppendFormat("{2}= {1}{0}", Environment.NewLine, currentProcess.UserProcessorTime.ToString().PadLeft(30), "UserProcessorTime".PadRight(25));
            sb.AppendFormat("{2}= {1}{0}", Environment.NewLine, currentProcess.TotalProcessorTime.ToString().PadLeft(30), "TotalProcessorTime".PadRight(25));
            sb.AppendFormat("{2}= {1}{0}{0}", Environment.NewLine, currentProcess.PagedSystemMemorySize64.ToString().PadLeft(30), "PagedSystemMemorySize64".PadRight(25));
            sb.AppendFormat("{2}= {1}{0}", Environment.NewLine, currentProcess.PagedMemorySize64.ToString().PadLeft(30), "PagedMemorySize64".PadRight(25));
            sb.AppendFormat("{2}= {1}{0}{0}", Environment.NewLine, currentProcess.PeakPagedMemorySize64.ToString().PadLeft(30), "PeakPagedMemorySize64".PadRight(25));
            sb.AppendFormat("{2}= {1}{0}", Environment.NewLine, currentProcess.PeakVirtualMemorySize64.ToString().PadLeft(30), "PeakVirtualMemorySize64".PadRight(25));
            sb.AppendFormat("{2}= {1}{0}", Environment.NewLine, currentProcess.VirtualMemorySize64.ToString().PadLeft(30), "VirtualMemorySize64".PadRight(25));
            sb.AppendFormat("{2}= {1}{0}", Environment.NewLine, previousVirtualMemory64.ToString().PadLeft(30), "previousVirtualMemory64".PadRight(25));
            // Current minus previous: for example, 120000000 now after 100000000 last time gives
            // 20000000, and a negative value means the size shrank.
            sb.AppendFormat("{2}= {1}{0}{0}", Environment.NewLine, (currentProcess.VirtualMemorySize64 - previousVirtualMemory64).ToString().PadLeft(30), "Difference VR mem".PadRight(25));

            sb.AppendFormat("{2}= {1}{0}", Environment.NewLine, currentProcess.PeakWorkingSet64.ToString().PadLeft(30), "PeakWorkingSet64".PadRight(25));
            sb.AppendFormat("{2}= {1}{0}", Environment.NewLine, currentProcess.WorkingSet64.ToString().PadLeft(30), "WorkingSet64".PadRight(25));
            sb.AppendFormat("{2}= {1}{0}", Environment.NewLine, previousWorkingSet64.ToString().PadLeft(30), "previousWorkingSet64".PadRight(25));
            sb.AppendFormat("{2}= {1}{0}{0}", Environment.NewLine, (currentProcess.WorkingSet64 - previousWorkingSet64).ToString().PadLeft(30), "Difference WS mem".PadRight(25));

            // Saved only after the report is built, so the differences above use the earlier
            // values and the next call measures from this point.
            previousVirtualMemory64 = currentProcess.VirtualMemorySize64;
            previousWorkingSet64 = currentProcess.WorkingSet64;

            str = sb.ToString();
            Utilities.Logging.TraceLogging.WriteTraceLogging(str);
        }
    }
}
