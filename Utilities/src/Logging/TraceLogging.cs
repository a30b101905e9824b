/*
 * Writes timestamped entries to the System.Diagnostics trace listeners. Each public method first
 * writes a local-time prefix with Trace.Write, then writes the message on the same line, then
 * flushes.
 */
using System;
using System.Diagnostics;

namespace Utilities.Logging
{

	public class TraceLogging
	{
		public TraceLogging()
		{
		}

		public static void WriteTraceLogging(string strLog)
		{
            WriteDateTimeNow();
			Trace.WriteLine(strLog);
		    Trace.Flush();
		}

		public static void WriteTraceLogging(string strLog, string srcClass)
		{
			WriteDateTimeNow();
			Trace.WriteLine(strLog, srcClass);
			Trace.Flush();
		}

		public static void WriteTraceExeption(Exception exc)
		{
			WriteDateTimeNow();
			// exc.ToString() includes type, message and stack trace, framed by a line break on
			// each side; a null exc throws here.
			string strLog = String.Format("{0}ExceptionName: {1} {0}",Environment.NewLine, exc.ToString());
			Trace.WriteLine(strLog);
			Trace.Flush();
		}

		private static void WriteDateTimeNow()
		{
			// Define Format to display ...
			string format="yyyy-MM-dd   HH:mm:ss.ffff";
			DateTime now = DateTime.Now;


			Trace.Write("<< " + now.ToString(format) + " >> ");
		}

		public static TraceSwitch generalTraceSwitch= new TraceSwitch("TraceLevelSwitch",
			"Switch in App.config file");
	}
}
