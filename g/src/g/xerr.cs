using System;
using System.IO;
using System.Threading;

namespace g
{
    /// <summary>
    /// Saves exceptions as *.xerr files in the program's logs folder, where F's upload picks them
    /// up. A catch_filter handler that returns true marks an exception as expected: it is not saved.
    /// </summary>
    public static class xerr
    {
        public class state
        {
            public Exception exception { get; set; }
        }

        public delegate bool filter(state state);

        public static event filter catch_filter;

        public static void catch_unhandled_exception()
        {
            AppDomain.CurrentDomain.UnhandledException += (s, e) => save_exception(e.ExceptionObject as Exception);
            System.Windows.Forms.Application.ThreadException += (s, e) => save_exception(e.Exception);
        }

        public static void save_exception(Exception e)
        {
            save_exception(e, false);
        }

        /// <summary>
        /// With always set, the exception is saved whatever the filters say.
        /// </summary>
        public static void save_exception(Exception e, bool always)
        {
            if (e == null) return;
            var handlers = catch_filter;
            if (!always && handlers != null)
            {
                var st = new state { exception = e };
                foreach (filter f in handlers.GetInvocationList())
                    if (f(st)) return;
            }
            var logs = Path.Combine(xapi.application_path, "logs");
            Directory.CreateDirectory(logs);
            var name = Path.Combine(logs, DateTime.Now.Ticks + "." + Interlocked.Increment(ref counter) + ".xerr");
            File.WriteAllText(name, "---- " + DateTime.Now.ToString("yyyy-MM-dd HH:mm:ss") + " ----\r\n" + e + "\r\n");
        }

        static int counter = 0;
    }
}
