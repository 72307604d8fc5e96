/*
 * Builds the command with code ConstantTable.Get(100). It carries a fixed seven-byte header
 * followed by one seven-byte record per added entry. Callers add entries through the four-byte
 * constructor or through AddEntry, which may be called any number of times before the frame is
 * filled. FillFrame writes the entries in insertion order. The nested enums give names to numeric
 * codes, but the encoding in this file does not read them.
 */
using System.Collections.Generic;
using Brimeto.GalneNix.Core.Framing;

sealed class EntryListCommand : BasicFrameSender
{
    /// <summary>
    /// Stays null until the first AddEntry. The parameterless constructor therefore yields a frame
    /// with the header only.
    /// </summary>
    private List<Entry> entries;

    public EntryListCommand()
        : base((CommandCode)(ushort)ConstantTable.Get(100))
    { }

    public EntryListCommand(byte sensor, byte channel, byte priority, byte level)
        : base((CommandCode)(ushort)ConstantTable.Get(100))
    {
        AddEntry(sensor, channel, priority, level);
    }

    /// <summary>
    /// Entry is a struct, so each call stores its own copy of the four bytes. Duplicates are kept
    /// as separate records, and nothing checks the values against the enums below.
    /// </summary>
    public void AddEntry(byte sensor,
                         byte channel,
                         byte priority,
                         byte level)
    {
        Entry entry = new Entry();
        entry.Sensor = sensor;
        entry.Channel = channel;
        entry.Priority = priority;
        entry.Level = level;
        if (entries == null)
            entries = new List<Entry>();

        entries.Add(entry);

    }

    /// <summary>
    /// Writes seven header bytes from ConstantTable, then the records. With two entries the body is
    /// seven header values plus fourteen record values.
    /// </summary>
    protected override void FillFrame(FrameBuffer data)
    {
        FrameAccessor.Add(data, (byte)ConstantTable.Get(1));
        FrameAccessor.Add(data, (byte)ConstantTable.Get(1));
        FrameAccessor.Add(data, (byte)ConstantTable.Get(1));
        FrameAccessor.Add(data, (byte)ConstantTable.Get(6));
        FrameAccessor.Add(data, (byte)ConstantTable.Get(1));
        FrameAccessor.Add(data, (byte)ConstantTable.Get(0));
        FrameAccessor.Add(data, (byte)ConstantTable.Get(1));
        // With no entries the frame ends after the header instead of throwing on the null list.
        if (entries == null)
            return;
        // The field order on the wire is not the parameter order. It runs two constants, Channel,
        // Sensor, Level, another constant, then Priority. Reordering these calls changes the
        // layout the receiver parses.
        foreach (Entry entry in entries)
        {
            FrameAccessor.Add(data, (byte)ConstantTable.Get(10));
            FrameAccessor.Add(data, (byte)ConstantTable.Get(8));
            FrameAccessor.Add(data, entry.Channel);
            FrameAccessor.Add(data, entry.Sensor);
            FrameAccessor.Add(data, entry.Level);
            FrameAccessor.Add(data, (byte)ConstantTable.Get(1));
            FrameAccessor.Add(data, entry.Priority);
        }
    }

    #region CommandType enum

    public enum CommandType : int
    {
        Value0 = 0,
        Value255 = 255,
        Value6 = 6,
        Value7 = 7,
        Value8 = 8,
        Value12 = 12,
        Value13 = 13,
        Value18 = 18,
        Value38 = 38,
        Value40 = 40,
        Value44 = 44,
        Value50 = 50,
        Value10 = 10
    }

    #endregion

    #region ResultCode enum

    public enum ResultCode : int
    {
        Value0 = 0,
        Value1 = 1,
        Value2 = 2,
        Value3 = 3,
        Value4 = 4,
        Value5 = 5,
        Value6 = 6,
        Value7 = 7,
        Value8 = 8,
        Value9 = 9,
        Value10 = 10,
        Value11 = 11,
        Value12 = 12,
        Value13 = 13,
        Value14 = 14,
        Value15 = 15,
        Value16 = 16,
        Value17 = 17,
        Value18 = 18,
        Value19 = 19,
        Value20 = 20,
        Value23 = 23,
        Value24 = 24,
        Value25 = 25,
        Value26 = 26,
        Value27 = 27,
        Value28 = 28,
        Value29 = 29,
        Value30 = 30,
        Value33 = 33,
        Value34 = 34,
        Value38 = 38,
        Value48 = 48,
        Value254 = 254
    }

    #endregion

    #region ModeCode enum

    public enum ModeCode : int
    {
        Value0 = 0,
        Value1 = 1,
        Value2 = 2,
        Value3 = 3,
        Value4 = 4,
        Value5 = 5,
        Value6 = 6,
        Value7 = 7,
        Value8 = 8,
        Value9 = 9,
        Value10 = 10,
        Value11 = 11,
        Value12 = 12,
        Value13 = 13,
        Value255 = 255
    }

    #endregion

    private enum LegacyMode : int
    {
        Value0 = 0
    }

    private enum ChannelKind : int
    {
        Value0 = 0,
        Value1 = 1
    }

    private enum PriorityLevel : int
    {
        Value0 = 0,
        Value1 = 1
    }

    private enum SensorKind : int
    {
        Value0 = 0,
        Value1 = 1,
        Value2 = 2,
        Value3 = 3,
        Value4 = 4,
        Value5 = 5,
        Value6 = 6,
        Value7 = 7,
        Value8 = 8,
        Value9 = 9,
        Value10 = 10,
        Value11 = 11,
        Value14 = 14,
        Value15 = 15,
        Value16 = 16,
        Value17 = 17,
        Value18 = 18,
        Value19 = 19,
        Value20 = 20,
        Value21 = 21,
        Value22 = 22,
        Value23 = 23,
        Value24 = 24,
        Value25 = 25,
        Value26 = 26,
        Value29 = 29,
        Value30 = 30,
        Value31 = 31,
        Value32 = 32,
        Value33 = 33,
        Value34 = 34,
        Value35 = 35,
        Value36 = 36,
        Value37 = 37,
        Value38 = 38,
        Value39 = 39
    }

    /// <summary>
    /// Holds one record until FillFrame serialises it; it has no behaviour of its own.
    /// </summary>
    private struct Entry
    {
        public byte Sensor;
        public byte Channel;
        public byte Priority;
        public byte Level;
    }
}
