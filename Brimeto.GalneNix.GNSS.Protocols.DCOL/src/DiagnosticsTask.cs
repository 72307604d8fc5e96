/*
 * On entering the view, flushes pending trace output through TraceHelper between two debug log
 * lines whose text comes from StringTable, so the log shows when the flush started and whether it
 * returned.
 */
using System.Diagnostics;
using System.Diagnostics.CodeAnalysis;
using System.Runtime.CompilerServices;
using System.Runtime.Versioning;
using System.Security.Cryptography;
using Brimeto.GalneNix.GNSS.System.Core;
using Brimeto.GalneNix.GNSS.System.GNSS;
using Brimeto.GalneNix.GNSS.System.GNSS.Data;
using Brimeto.GalneNix.Core;
using Brimeto.GalneNix.GNSS.Protocols.DCOL;

internal sealed class DiagnosticsTask : ViewBase
{
    public override void Enter()
    {
        Log.Instance<DiagnosticsTask>(this).Debug(StringTable.GetString2(31296));
        TraceHelper.FlushTrace();
        Log.Instance<DiagnosticsTask>(this).Debug(StringTable.GetString2(31332));
    }
}
