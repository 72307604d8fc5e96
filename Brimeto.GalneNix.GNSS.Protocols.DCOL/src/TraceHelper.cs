using System.Diagnostics;

/// <summary>
/// Called by DiagnosticsTask when the identification
/// ends in diagnostics: it flushes the trace listeners so that what was traced so far is written
/// out.
/// </summary>
internal static class TraceHelper
{
    public static void FlushTrace()
    {
        Trace.Flush();
    }
}
