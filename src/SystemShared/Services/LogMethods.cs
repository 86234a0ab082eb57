/*
 * Appends timestamped lines to log files in a Logs folder under the application's base directory.
 * CreateLog only builds the path and creates the folder if needed. AppendToLog writes one
 * "yyyy-MM-dd HH:mm:ss.fff text" line per call, and one static lock keeps concurrent writers in
 * this process from interleaving.
 */
using System;
using System.IO;

namespace SystemShared.Services
{
    public static class LogMethods
    {
        private static readonly object _lock = new object();

        public static string CreateLog(string name)
        {
            var folder = Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "Logs");
            Directory.CreateDirectory(folder);
            return Path.Combine(folder, name + ".log");
        }

        public static void AppendToLog(string log, string text)
        {
            lock (_lock)
            {
                File.AppendAllText(log, string.Format("{0:yyyy-MM-dd HH:mm:ss.fff} {1}{2}", DateTime.Now, text, Environment.NewLine));
            }
        }
    }
}
