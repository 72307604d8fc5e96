/*
 * Holds the current state of a state machine whose states carry a ParamType value.
 */
namespace Brimeto.GalneNix.Core
{
	public class StateMachineContext<ParamType>
        : IStateMachineContext<ParamType>
	{
		#region Private Implmentation

		IStateMachineState<ParamType> state = null;

		#endregion

		#region Public Interface

		public IStateMachineState<ParamType> State
		{
			get { return state; }
			set { state = value; }
		}

		#endregion

		#region Construction

		public StateMachineContext(IStateMachineState<ParamType> state)
		{
			State = state;
		}

		#endregion

		#region IStateMachineContext Implementation

		public virtual void Change()
		{
			// OnFinished runs before Change, and Change receives this context so the state can
			// assign the next State.
			State.OnFinished();
			State.Change(this);
		}
		#endregion
	}
}
