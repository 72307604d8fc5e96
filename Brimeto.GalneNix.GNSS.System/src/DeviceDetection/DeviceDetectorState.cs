namespace Brimeto.GalneNix.GNSS.System.DeviceDetection
{
    /// <summary>
    /// A state of a <see cref="IDeviceDetectorContext"/> state machine.
    /// </summary>
    public abstract class DeviceDetectorState
    {
        /// <summary>
        /// Gets or sets the state data.
        /// </summary>
        /// <returns>
        /// The <see cref="DeviceDetectorStateData" /> state data associated with
        /// the current state.
        /// </returns>
        public DeviceDetectorStateData Param { get; set; }

        /// <summary>
        /// Initialises a new instance of the <see cref="DeviceDetectorState"/> class
        /// </summary>
        public DeviceDetectorState()
        {}

        /// <summary>
        /// Initialises a new instance of the <see cref="DeviceDetectorState"/> class
        /// </summary>
        public DeviceDetectorState(DeviceDetectorStateData stateData)
        {
            // Param may also be set later by the context's Change, which overwrites whatever was
            // given here.
            Param = stateData;
        }

		/// <summary>
		/// This method is called in the Context.Change method just before the state transition occurs
		/// </summary>
        public virtual void OnFinished ()
        {}

        /// <summary>
        /// Change to the next state.
        /// </summary>
        public abstract void Change(IDeviceDetectorContext context);
    }
}
