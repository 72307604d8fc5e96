namespace Brimeto.GalneNix.Device.Framework.Frame
{
    /// <summary>
    /// The state of a received frame after <see cref="IFrameReceivedData.Build"/> took one byte.
    /// The frame's IsComplete tells whether that byte finished it.
    /// </summary>
    public enum FrameReceivedState
    {
        None,
        /// <summary>
        /// The byte was taken into the frame.
        /// </summary>
        ValidData,
        Receiving = ValidData,
        WaitingData = ValidData,
        ID_FRAME_RECEIVED = ValidData,
        /// <summary>
        /// The byte was not taken; the frame was reset.
        /// </summary>
        InvalidData,
        Failed = InvalidData,
        Discarding = InvalidData,
        InvalidID,
        InvalidLength,
        InvalidChecksum,
        ChecksumError = InvalidChecksum,
        ChecksumMismatch,
        MissingTerminator
    }
}
