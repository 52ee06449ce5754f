/*
 * Every public method passes its message to Write, which adds the local time (HH:mm:ss), a level
 * and an optional category and prints one console line. A lock serialises the writes so lines from
 * different threads don't interleave.
 */
using System;

namespace REDLib.Debugging
{
    /// <summary>Writes the server's log lines to the console, each with its level and, where given, its category.</summary>
    public static class Log
    {
        private static readonly object Sync = new object();

        private static void Write(string level, string category, string message, bool writeStack)
        {
            // The stack appended is that of the logging call itself, not of any exception.
            if (writeStack)
                message += Environment.NewLine + Environment.StackTrace;
            lock (Sync)
                Console.WriteLine(category == null
                    ? $"[{DateTime.Now:HH:mm:ss}] [{level}] {message}"
                    : $"[{DateTime.Now:HH:mm:ss}] [{level}] [{category}] {message}");
        }

        public static void Info(string message) => Write("Info", null, message, false);

        public static void Warn(string message) => Write("Warn", null, message, false);

        public static void Warn(string category, string message, bool writeStack = false, bool pause = false) => Write("Warn", category, message, writeStack);

        public static void Error(string message) => Write("Error", null, message, false);

        /// <summary>
        /// Logs the exception's full ToString text, which includes its type, message and stack.
        /// </summary>
        public static void Error(Exception exception) => Write("Error", null, exception.ToString(), false);

        public static void Error(string category, string message, bool writeStack = false, bool pause = false) => Write("Error", category, message, writeStack);

        public static void Fatal(string message) => Write("Fatal", null, message, false);

        public static void Fatal(string category, string message, bool writeStack = false, bool pause = false) => Write("Fatal", category, message, writeStack);

        public static void Print(string message) => Write("Print", null, message, false);

        public static void Print(string category, string message, bool noEndl = false, bool color = false) => Write("Print", category, message, false);
    }
}
