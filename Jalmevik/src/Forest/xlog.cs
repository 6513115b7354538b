using System.Diagnostics;

namespace Jalmevik.Forest
{
    public static class xlog
    {
        /// <summary>Hands every log line to the trace listeners.</summary>
        public static void write(LogLevel level, string text)
        {
            Trace.WriteLine(text, level.ToString());
        }
    }
}
