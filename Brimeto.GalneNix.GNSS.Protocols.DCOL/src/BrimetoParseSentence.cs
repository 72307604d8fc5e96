/*
 * Declares shared internal types for a device data layer: two interfaces that combine framework
 * data contracts, a static table mapping five-character names to indexes, several enums for
 * directions, stages, phases, states, source kinds, access flags and reply and command codes, and
 * two small structs. Only the lookup table holds data; the rest are contracts and values.
 */
using System;
using System.Collections.Generic;
using Brimeto.GalneNix.Core;
using Brimeto.GalneNix.Core.Framing;
using Brimeto.GalneNix.Device.Framework.Basic;
using Brimeto.GalneNix.Device.Framework.Frame;

/// <summary>
/// Combines the basic data contracts, including received-data contracts for both FrameParser and
/// ReceivedFrame, and adds Kind to tell which DataSourceKind supplies the data.
/// </summary>
internal interface IDeviceDataReceiver : IBasicData, IBasicDataSource, IBasicReceivedData<FrameParser>, IBasicReceivedData<ReceivedFrame>, IBasicReceivedData { DataSourceKind Kind { get; } }
internal interface IFrameMessage : IPublishable, IFrameReceivedData, IFrameData
{
    /// <summary>
    /// FillPayload takes the array by ref, so an implementation may hand back a different array
    /// rather than only writing into the caller's one.
    /// </summary>
    void SetFrameType(byte frameType); void FillPayload(ref byte[] payload);
}
internal class NameLookup
{
    /// <summary>
    /// Maps 21 names to the consecutive indexes 0 to 20; indexing with an unknown name throws
    /// KeyNotFoundException, so TryGetValue suits input that may not match.
    /// </summary>
    internal static Dictionary<string, int> IndexByName = new Dictionary<string, int>()
    {
        { "HRDWR",0 }, { "PRCSR",1  }, { "FRMWR",2  }, { "CHASS",3},
        { "DICE0",4 }, { "DICE1",5  }, { "DICE2",6  }, { "DICE3",7},
        { "MODEL",8 }, { "STOTL",9  }, { "SUSED",10 }, { "GLOEL",11},
        { "GLOUS",12}, { "GALEL",13 }, { "GALUS",14 }, { "BDSEL",15},
        { "BDSUS",16}, { "QZSEL",17 }, { "QZSUS",18 }, { "IRNEL",19},
        { "IRNUS",20}
    };
}
internal enum Direction
{
    Forward = 1,
    Reverse = 2
}
internal enum PipelineStage : byte
{
    Stage0 = 0,
    Stage1 = 1,
    Stage2 = 2,
    Stage3 = 3,
    Stage4 = 4,
    Stage5 = 5,
    Stage6 = 6,
    Stage7 = 7,
    Stage8 = 8,
    Stage9 = 9,
    Stage10 = 10,
    Stage11 = 11,
    Stage12 = 12,
    Stage13 = 13,
    Stage14 = 14,
    Stage15 = 15,
    Stage16 = 16
}
internal enum TransferPhase
{
    Initial = 0,
    Started = 1,
    Paused = 2,
    /// <summary>
    /// Stopped is 4, not 3, so an integer 3 cast to TransferPhase is not a defined member.
    /// </summary>
    Stopped = 4
}
internal enum WorkState
{
    Idle = 0,
    Ready = 1,
    Busy = 2,
    Completed = 3,
    Failed = 4
}
internal enum DataSourceKind
{
    Primary = 0,
    /// <summary>
    /// Values are not consecutive, and a default-initialized DataSourceKind is Primary.
    /// </summary>
    Alternate = 6,
    Backup = 7
}
/// <summary>
/// The low three bits, selected by Mask, hold the access combination, and Hidden through Temporary
/// lie above them; for example 0x25 &amp; Mask gives 0x5, ReadExecute.
/// </summary>
[Flags]
internal enum AccessFlags
{
    Mask = 0x7,
    None = 0,
    Read = 0x1,
    Write = 0x2,
    ReadWrite = 0x3,
    Execute = 0x4,
    ReadExecute = 0x5,
    WriteExecute = 0x6,
    Hidden = 0x10,
    Shared = 0x20,
    Archive = 0x40,
    Temporary = 0x80
}
internal enum ReplyCode : ushort
{
    Reply0 = 0,
    Reply7 = 0x07,
    Reply9 = 0x09,
    Reply51 = 0x33,
    Reply64 = 0x40,
    Reply65 = 0x41,
    Reply75 = 0x4b,
    Reply87 = 0x57,
    Reply110 = 0x6e,
    Reply119 = 0x77,
    Reply173 = 0xad,
    Reply182 = 0xb6,
    Reply193 = 0xc1,
    Reply65286 = 0xfee6,
    Reply65288 = 0xfee8,
    Reply65301 = 0xfef5
}
internal enum CommandCode : ushort
{
    Command0 = 0,
    Command6 = 0x06,
    Command8 = 0x08,
    Command50 = 0x32,
    Command65 = 0x41,
    Command73 = 0x49,
    Command74 = 0x4a,
    Command79 = 0x4f,
    Command82 = 0x52,
    Command83 = 0x53,
    Command88 = 0x58,
    Command90 = 0x5a,
    Command100 = 0x64,
    Command101 = 0x65,
    Command111 = 0x6f,
    Command119 = 0x77,
    Command132 = 0x84,
    Command153 = 0x99,
    Command163 = 0xa3,
    Command173 = 0xad,
    Command182 = 0xb6,
    Command193 = 0xc1,
    Command65285 = 0xfee5,
    Command65287 = 0xfee7
}
/// <summary>
/// Closed is 0, so a default StateEntry has State Closed and a null Value.
/// </summary>
internal enum ConnectionState { Closed = 0, Opening, Open, Closing }
internal struct StateEntry { public ConnectionState State; public object Value; }
internal struct IndexRange { public int Start; public int End; }
