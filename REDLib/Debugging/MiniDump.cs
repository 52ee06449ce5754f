using System;

namespace REDLib.Debugging
{
    /// <summary>The last stop for an exception nothing caught: it is logged with its stack.</summary>
    public static class MiniDump
    {
        public static void TopLevelFilter(object sender, UnhandledExceptionEventArgs e)
        {
            Log.Fatal("Unhandled", e.ExceptionObject?.ToString() ?? "unknown exception");
        }
    }
}
