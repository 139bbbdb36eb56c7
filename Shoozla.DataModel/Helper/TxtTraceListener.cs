/*
 * Writes trace output to a text file, prefixing each message with the local time and the writing
 * thread's managed id. Constructing one also registers it in the global Trace.Listeners, so every
 * Trace.WriteLine in the program reaches it.
 */
using System;
using System.Diagnostics;
using System.Linq;
using System.Text;
using System.Threading;

namespace Shoozla.DataModel.Helper
{
    public class TxtTraceListener : TextWriterTraceListener
    {
        public TxtTraceListener(string filename):base(filename)
        {
            if (!Trace.Listeners.Contains(this))
                Trace.Listeners.Add(this);
        }


        public override void Write(string o)
        {
            var threadId = Thread.CurrentThread.ManagedThreadId.ToString();

            DateTime now = DateTime.Now;
            var sb = new StringBuilder(now.ToLocalTime().ToString());
            sb.Append("[" + threadId);
            // Pads the thread id with dashes up to five characters: id 7 gives [7----] and id 12
            // gives [12---]; ids of five or more digits get no dashes.
            for (int i = threadId.Length; i <= 4; i++)
            {
                sb.Append("-");
            }
            sb.Append("] | ");
            sb.Append(o);
            Writer.Write(sb);
        }

        public override void WriteLine(string o)
        {

            
            // Goes through Write with the newline appended, so each line gets exactly one time and
            // thread prefix.
            Write(o + Environment.NewLine);
        }
    }

}
