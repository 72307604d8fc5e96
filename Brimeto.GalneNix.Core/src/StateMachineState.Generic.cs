/*
 * Base class for states carrying a ParamType value in Param, left at its default unless given to
 * the constructor; subclasses supply OnFinished and Change, which
 * StateMachineContext<ParamType>.Change calls in that order.
 */
namespace Brimeto.GalneNix.Core
{
	public abstract class StateMachineState<ParamType> 
        : IStateMachineState<ParamType>
	{
		#region IStateMachineState<ParamType> Implementation

		public abstract void Change(IStateMachineContext<ParamType> context);
		public abstract void OnFinished();

		#endregion
	
		#region Private Implementation

		private ParamType stateParam = default(ParamType);

		#endregion

		#region Public Interface

		public ParamType Param
		{
			get { return stateParam; }
			set { stateParam = value; }
		}

		#endregion

		#region Construction

		public StateMachineState()
		{
		}
		public StateMachineState(ParamType stateData)
		{
			Param = stateData;
		}

		#endregion
	}
}
