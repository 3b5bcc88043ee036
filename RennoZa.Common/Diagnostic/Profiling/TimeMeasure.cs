/*
 * Times a run of steps using one lazily created shared instance: Start records the first
 * timestamp, each SubMeasure adds another, and Stop adds the last one, prints the intervals and
 * resets. SubMeasure and Stop before any Start record nothing.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text;

namespace RennoZa.Common.Diagnostic.Profiling
{
    public class TimeMeasure
    {
        static TimeMeasure instance;
        public static TimeMeasure I
        {
            get
            {
                if (instance == null)
                {
                    instance = new TimeMeasure();
                }
                return instance;
            }
        }

        private List<DateTime> measures;
        public void Start()
        {
            measures = new List<DateTime>();
            measures.Add(DateTime.Now);
        }
        public void SubMeasure()
        {
            if (measures != null)
            {
                measures.Add(DateTime.Now);
            }
        }
        /// <summary>
        /// Prints one line per interval: the time since the previous mark and since the start. For
        /// example, marks at 0, 40 and 100 ms print "40 ms 40 ms" and "60 ms 100 ms". Setting
        /// measures to null means a new Start is needed before the next run.
        /// </summary>
        public void Stop()
        {
            if (measures != null)
            {
                measures.Add(DateTime.Now);
            }
            ShowResult(measures);
            measures = null;
        }

        private void ShowResult(List<DateTime> measures)
        {
            if (measures != null)
            {
                StringBuilder sb = new StringBuilder();
                for (int i = 1; i < measures.Count(); i++)
                {
                    double msSpan = (measures[i] - measures[i - 1]).TotalMilliseconds;
                    double msTotal= (measures[i] - measures[0]).TotalMilliseconds;
                    sb.AppendLine(string.Format("{0} ms \t {1} ms", msSpan.ToString(), msTotal.ToString()));
                }
                Console.Write(sb.ToString());
            }
        }
    }
}
