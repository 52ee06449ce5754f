using System;

namespace REDLib.Debugging
{
    /// <summary>Writes the server's log lines to the console.</summary>
    public static class Log
    {
        private static readonly object Sync = new object();

        public static void Write(string level, string category, string message)
        {
            lock (Sync)
                Console.WriteLine(category == null
                    ? $"[{DateTime.Now:HH:mm:ss}] [{level}] {message}"
                    : $"[{DateTime.Now:HH:mm:ss}] [{level}] [{category}] {message}");
        }

        public static void Info(string message) => Write("Info", null, message);

        public static void Info(string format, params object[] args) => Write("Info", null, string.Format(format, args));

        public static void Warn(string message) => Write("Warn", null, message);

        public static void Warn(string format, params object[] args) => Write("Warn", null, string.Format(format, args));

        public static void Error(string message) => Write("Error", null, message);

        public static void Error(string format, params object[] args) => Write("Error", null, string.Format(format, args));

        public static void Error(Exception exception) => Write("Error", null, exception.ToString());

        public static void Fatal(string message) => Write("Fatal", null, message);

        public static void Fatal(string category, string message, bool writeStack = false, bool pause = false)
        {
            Write("Fatal", category, writeStack ? message + Environment.NewLine + Environment.StackTrace : message);
        }

        public static void Print(string category, string message) => Write("Print", category, message);
    }
}
