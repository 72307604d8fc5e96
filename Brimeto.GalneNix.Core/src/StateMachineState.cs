/*
 * Base for non-generic states; subclasses supply OnFinished and Change, which
 * StateMachineContext.Change calls in turn.
 */
namespace Brimeto.GalneNix.Core
{
    public abstract class StateMachineState : IStateMachineState
    {
        #region IStateMachineState Members

        public abstract void Change(IStateMachineContext context);
        public abstract void OnFinished();

        #endregion
    }
}
