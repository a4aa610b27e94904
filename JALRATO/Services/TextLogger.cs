using System;
using System.IO;

namespace JALRATO.Services
{
    /// <summary>Appends dated lines to a text log file.</summary>
    public static class TextLogger
    {
        private static readonly object _lock = new object();

        /// <summary>The log file; by default jalrato.log next to the program.</summary>
        public static string LogFile { get; set; } = Path.Combine(AppContext.BaseDirectory, "jalrato.log");

        public static void Log(string pMessage)
        {
            lock (_lock)
                File.AppendAllText(LogFile, $"{DateTime.Now:yyyy-MM-dd HH:mm:ss} {pMessage}{Environment.NewLine}");
        }

        public static void Log(Exception ex) => Log(ex?.ToString());
    }
}
