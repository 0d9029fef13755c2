/*
 * Extension methods that treat a DateTime as a start time and report progress since it. Each
 * GetTimeSpanString overload measures wall-clock time as DateTime.Now minus the start and formats
 * a text block. Each matching OutputTimeSpan overload builds that same string and passes it, with
 * the ProcessingObject, to Program.ConsoleWriteLine. Overloads taking a TimeSpan also report
 * processor time, and the one taking a total record count adds remaining-time and end-time
 * estimates.
 */
using System;
using System.Diagnostics;

namespace BTermDiscovery
{
        public static class ExtensionMethods_DateTime
        {
                public static void OutputTimeSpan(this DateTime dt, ProcessingObject procs)
                {
                        Program.ConsoleWriteLine(procs, dt.GetTimeSpanString());
                }
                public static string GetTimeSpanString(this DateTime dt)
                {
                        // Elapsed time is measured against DateTime.Now, so dt has to be a
                        // local-time value captured when the work began.
                        TimeSpan ts = new TimeSpan((DateTime.Now.Ticks - dt.Ticks));
                        return string.Format("  Time needed: {0}", ts.ToString());
                }
                public static void OutputTimeSpan(this DateTime dt, string sMsg, ProcessingObject procs)
                {
                        Program.ConsoleWriteLine(procs, dt.GetTimeSpanString(sMsg));
                }
                public static string GetTimeSpanString(this DateTime dt, string sMsg)
                {
                        TimeSpan ts = new TimeSpan((DateTime.Now.Ticks - dt.Ticks));
                        // {1} is sMsg and {0} the elapsed time, so the message reads first
                        // although it is the second argument.
                        return string.Format("Time needed to {1}: {0}", ts.ToString(), sMsg);
                }
                public static void OutputTimeSpan(this DateTime dt, string sMsg, long lCount, ProcessingObject procs)
                {
                        Program.ConsoleWriteLine(procs, dt.GetTimeSpanString(sMsg, lCount));
                }
                public static string GetTimeSpanString(this DateTime dt, string sMsg, long lCount)
                {
                        TimeSpan ts = new TimeSpan((DateTime.Now.Ticks - dt.Ticks));
                        string format = "Statistics to {1}:" + Environment.NewLine
                                + "  time needed: {0}," + Environment.NewLine
                                + "    processed: {2} records," + Environment.NewLine
                                + "        speed: {3} rec/s";
                        // Speed is records per elapsed second; the "#,###" format rounds to whole
                        // numbers and prints nothing for zero, so 0 records or a rate below 0.5
                        // shows as an empty field.
                        return string.Format(
                                        format,
                                        ts.ToString(), sMsg, lCount.ToString("#,###"), ((double)lCount / ts.TotalSeconds).ToString("#,###"));
                }
                public static void OutputTimeSpan(this DateTime dt, string sMsg, long lCount, TimeSpan tsTotalStartTime, ProcessingObject procs)
                {
                        Program.ConsoleWriteLine(procs, dt.GetTimeSpanString(sMsg, lCount, tsTotalStartTime));
                }
                public static string GetTimeSpanString(this DateTime dt, string sMsg, long lCount, TimeSpan tsTotalStartTime)
                {
                        // tsTotalStartTime has to be this process's TotalProcessorTime read when
                        // timing began; the difference is CPU time summed over all threads, so it
                        // can exceed wall-clock time.
                        TimeSpan tsProc_now = Process.GetCurrentProcess().TotalProcessorTime;
                        TimeSpan ts = new TimeSpan((DateTime.Now.Ticks - dt.Ticks));
                        TimeSpan tsProc = tsProc_now - tsTotalStartTime;

                        string format = "Statistics to {1}:" + Environment.NewLine
                                + "    processed: {2} records," + Environment.NewLine
                                + "  time needed: {0} s," + Environment.NewLine
                                + "        speed: {3} rec/s," + Environment.NewLine
                                + "    proc time: {4} s," + Environment.NewLine
                                + "   proc speed: {5} rec/s";
                        return string.Format(
                                        format,
                                        ts.ToString(), sMsg, lCount.ToString("#,###"), ((double)lCount / ts.TotalSeconds).ToString("#,###"),
                                        tsProc.ToString(), ((double)lCount / tsProc.TotalSeconds).ToString("#,###"));

                }

                public static void OutputTimeSpan(this DateTime dt, string sMsg, long lCount, long lAll, TimeSpan tsTotalStartTime, ProcessingObject procs)
                {
                        Program.ConsoleWriteLine(procs, dt.GetTimeSpanString(sMsg, lCount, lAll, tsTotalStartTime));
                }
                public static string GetTimeSpanString(this DateTime dt, string sMsg, long lCount, long lAll, TimeSpan tsTotalStartTime)
                {
                        // A zero count becomes 1 so the long tick divisions below never divide by
                        // zero; the report then shows 1 processed record.
                        if (lCount == 0) lCount = 1;

                        TimeSpan tsProc_now = Process.GetCurrentProcess().TotalProcessorTime;
                        TimeSpan ts = new TimeSpan((DateTime.Now.Ticks - dt.Ticks));
                        TimeSpan tsProc = tsProc_now - tsTotalStartTime;

                        long lRemaining = lAll - lCount;

                        // Time per record so far is scaled to the full and the remaining counts.
                        // Example: 2 of 10 records in 4 s gives 2 s per record, a 20 s total and
                        // 16 s left.
                        TimeSpan tsTotal = new TimeSpan((ts.Ticks / lCount) * lAll);
                        TimeSpan tsRemain = new TimeSpan((ts.Ticks / lCount) * lRemaining);

                        // Estimated finish is now plus the remaining time, printed in the current
                        // culture's date format.
                        DateTime endEstimated = DateTime.Now.AddTicks(tsRemain.Ticks);

                        // Placeholders follow the argument order of the call below, not the line
                        // order: {0} elapsed, {1} sMsg, {2} count, {3} speed, {4} CPU time, {5}
                        // CPU speed, {6} remaining records, {7} remaining time, {8} end time, {9}
                        // total estimate.
                        string format = "Statistics to {1}:         " + Environment.NewLine
                                + "    processed: {2} records,         " + Environment.NewLine
                                + "  time needed: {0} s,         " + Environment.NewLine
                                + "        speed: {3} rec/s,         " + Environment.NewLine
                                + "    proc time: {4} s,         " + Environment.NewLine
                                + "   proc speed: {5} rec/s,         " + Environment.NewLine
                                + "    remaining: {6} records,         " + Environment.NewLine
                                + " remain. time: {7} s,         " + Environment.NewLine
                                + "     end time: {8},         " + Environment.NewLine
                                + "   total time: {9}         ";
                        return string.Format(
                                        format,
                                        ts.ToString(), sMsg, lCount.ToString("#,###"), ((double)lCount / ts.TotalSeconds).ToString("#,###"),
                                        tsProc.ToString(), ((double)lCount / tsProc.TotalSeconds).ToString("#,###"), lRemaining.ToString("#,###"),
                                        tsRemain.ToString(), endEstimated.ToString(), tsTotal.ToString());

                }

        }

}
