using System;
using System.Collections.Concurrent;
using Brimeto.GalneNix.Core;
using Brimeto.GalneNix.Core.Framing;
using Brimeto.GalneNix.Device.Framework.Basic;

#region FrameFilter

/// <summary>
/// Turns each received frame into a typed message object, drops it if it fails its own validity
/// check, and publishes the rest to DataReceived subscribers.
/// </summary>
internal sealed class ReceivedDataFactory :
    IBasicReceivedDataFactory<UBXFrameReceiver, IReceivedMessage>
{
    public event ProtectedEventHandler<IReceivedMessage>
        DataReceived;

    public ReceivedDataFactory ()
    {
    }

    public void OnDataReceived (UBXFrameReceiver frame)
    {
        IReceivedMessage m = null;

        try
        {
            // Dispatch is by the frame ID truncated to 16 bits, and compares it against
            // BitReader.bas values, so changing any of those values reroutes messages.
            ushort id = (ushort) frame.ID;

            if (id <= (uint) BitReader.bas (15))
            {
                if (id <= (uint) BitReader.bas (17))
                {
                    if (id == BitReader.bas (2))
                    {
                        // This ID is rejected outright; the throw is caught below, so it only logs
                        // an error and nothing is published.
                        throw new InvalidOperationException (ResourceText.bao (16235));
                    }

                    // The cases are offsets from a base ID, so a case label must stay the distance
                    // from that base, not an absolute ID.
                    switch (id - BitReader.bas (13))
                    {
                        case 0:

                            m = new PositionMessage (frame);

                            break;
                        case 1:

                            m = new TimeFrame (frame);

                            break;
                        case 2:

                            m = new CountersMessage (frame);

                            break;
                        case 4:

                            m = new PositionFrame (frame);

                            break;
                    }
                }
                else if (id == BitReader.bas (21))
                {
                    m = new ChannelReport (frame);
                }
                else
                {
                    switch (id - BitReader.bas (20))
                    {
                        case 0:

                            m = new StatusReport (frame);

                            break;
                        case 2:

                            m = new CounterMessage (frame);

                            break;
                        case 1:

                            // Offset 1 from this base is recognised but deliberately produces no
                            // message.
                            break;
                        default:

                            // IDs in this range that match no offset above are tried again against
                            // a second base.
                            switch (id - BitReader.bas (19))
                            {
                                case 0:

                                    m = new TrackFrame (frame);

                                    break;
                                case 1:

                                    m = new GroupedFrameMessage (frame);

                                    break;
                                case 2:

                                    m = new ChannelStatusFrame (frame);

                                    break;
                            }

                            break;
                    }
                }
            }
            else if (id <= (uint) BitReader.bas (4))
            {
                if (id == BitReader.bas (14))
                {
                    m = new TrackMessage (frame);
                }
                else if (id == BitReader.bas (22))
                {
                    m = new SatelliteReport (frame);
                }
                else if (id == BitReader.bas (4))
                {
                    m = new TrackMessage2 (frame);
                }
            }
            else if (id == BitReader.bas (1))
            {
                m = new ZoneListMessage (frame);
            }
            else if (id == BitReader.bas (5))
            {
                m = new TextMessage (frame);
            }
            else if (id == BitReader.bas (0))
            {
                m = new SensorMessage (frame);
            }
        }
        catch (Exception ex)
        {
            Log.Instance<ReceivedDataFactory> (this).
                Error (ex.Message, ex);
        }

        // Messages that parsed but report IsValid false are logged with their frame ID and
        // discarded instead of published.
        if ((m != null) &&
            (!m.IsValid))
        {
            Log.Instance<ReceivedDataFactory> (this).
                ErrorFormat (
                    ResourceText.bao (16248),
                    (FrameId) (ushort) frame.ID);

            m = null;
        }

        if (m != null)
        {
            // Reached only for a non-null, valid message; unknown IDs fall through with m null and
            // are ignored silently.
            DataReceived.Publish (m);
        }
    }

    public void Reset ()
    {
    }
}

#endregion
