namespace Brimeto.GalneNix.Device.Framework.Frame
{
    /// <summary>
    /// The result of handing one byte to an input converter (<see cref="IFrameInputConverter.Process"/>).
    /// </summary>
    public enum FrameBuildState
    {
        /// <summary>
        /// The converter has no frame to build, or has not yet seen the start of one.
        /// </summary>
        None,
        WaitingStart = None,
        /// <summary>
        /// The byte was not taken into a frame.
        /// </summary>
        InvalidData,
        /// <summary>
        /// The byte was taken into a frame that is not yet complete.
        /// </summary>
        Started,
        InProgress = Started,
        /// <summary>
        /// The byte completed a frame.
        /// </summary>
        Completed,
        Complete = Completed
    }
}
