using System;
using Brimeto.GalneNix.Core;
using Brimeto.GalneNix.Core.Framing;

/// <summary>
/// Represents the session status information for the remote device.
/// </summary>
internal sealed class SessionStatusMessage
    : ReceivedFrameData
{
    /// <summary>
    /// Initializes a new instance of the <see cref="SessionStatusMessage"/> class.
    /// </summary>
    /// <param name="frame">Received frame.</param>
    public SessionStatusMessage(IFrameMessage frame)
        : base(frame, (DataSourceKind)ConstantTable.Get(9))
    {
        // Only the information version is read from this frame; it is logged and not stored on the
        // message.
        Byte versionOfInformation = 0;

        try
        {
            FrameAccessor.GetValue(frame, out versionOfInformation);

            Log.Instance<SessionStatusMessage>(this).DebugFormat(StringTable.GetString2(29043), versionOfInformation);
        }
        catch (Exception x)
        {
            Log.Instance<SessionStatusMessage>(this).Error(x.Message, x);
        }

        // Validity follows the frame regardless of whether the version read succeeded, since the
        // catch does not return.
        IsValid = frame.IsValid;
    }
}
