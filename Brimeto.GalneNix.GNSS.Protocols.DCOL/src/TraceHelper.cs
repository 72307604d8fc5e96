using System.Diagnostics;

/// <summary>
/// Called by DiagnosticsTask, under the unreadable name it is called by, when the identification
/// ends in diagnostics: it flushes the trace listeners so that what was traced so far is written
/// out.
/// </summary>
internal static class TraceHelper
{
    public static void __n258cf5fc0db750e348b7ab62()
    {
        Trace.Flush();
    }
}
