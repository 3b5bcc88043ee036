using System;
using System.Diagnostics;

namespace RennoZa.Common.Logger
{
    /// <summary>
    /// Writes log lines through System.Diagnostics.Trace. The level follows the engine's log
    /// levels: 1 errors, 2 warnings, 3 and up debug lines. Nothing but errors is written until
    /// Setup is called.
    /// </summary>
    public static class CommonLogger
    {
        private static int level = 1;

        public static void Setup(int debugLevel)
        {
            level = debugLevel;
        }

        public static void Debug(string message, Exception ex = null)
        {
            write(3, "DEBUG", message, ex);
        }

        public static void Warn(string message, Exception ex = null)
        {
            write(2, "WARN", message, ex);
        }

        public static void Error(string message, Exception ex = null)
        {
            write(1, "ERROR", message, ex);
        }

        private static void write(int minLevel, string kind, string message, Exception ex)
        {
            if (level < minLevel)
                return;
            Trace.WriteLine(DateTime.Now.ToString("yyyy-MM-dd HH:mm:ss.fff") + " " + kind + " " + message
                + (ex != null ? " | " + ex : ""));
        }
    }
}
