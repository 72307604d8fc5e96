/*
 * Holds the current state of a non-generic state machine; Change first lets the current state
 * finish, then passes this context so that state can assign the next State.
 */
namespace Brimeto.GalneNix.Core
{
    public class StateMachineContext : IStateMachineContext
    {
        #region Private Implementation

        private IStateMachineState state = null;

        #endregion

        #region Public Interface

        public IStateMachineState State
        {
            get { return this.state; }
            set { this.state = value; }
        }

        #endregion

        #region Construction

        public StateMachineContext(IStateMachineState state)
        {
            State = state;
        }

        #endregion

        #region IStateMachineContext Implementation

        public virtual void Change()
        {
            // Throws if State is null, since the constructor accepts any value.
            State.OnFinished();
            State.Change(this);
        }

        #endregion
    }
}
