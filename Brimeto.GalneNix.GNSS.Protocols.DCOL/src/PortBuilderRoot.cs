using System.Collections.ObjectModel;
using Brimeto.GalneNix.GNSS.System.GNSS.Data;

/// <summary>
/// A port builder as ReceiverInfoReportStage looks it up by product name (PortBuilderBase and its
/// builders).
/// </summary>
internal interface PortBuilderRoot
{
    /// <summary>
    /// Ports with the capability bit that PortBuilderBase.RegisterPort counts, as left by the last
    /// BuildPorts call.
    /// </summary>
    uint SecondaryPortCount { get; }

    ReadOnlyCollection<ReceiverPort> BuildPorts(ReceiverInfo info, byte portId, ReceiverDataView data, out ReceiverPort primaryPort);
}
