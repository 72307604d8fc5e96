/*
 * Declares state-machine contracts: a context holds its current state and a Change method, each
 * state takes that context in its own Change, and the generic variants add a typed Param.
 */
namespace Brimeto.GalneNix.Core
{
    public interface IStateMachineContext
    {
        IStateMachineState State { get; set; }

        void Change();
    }

    public interface IStateMachineContext<ParamType>
    {
        IStateMachineState<ParamType> State { get; set; }

        void Change();
    }

    public interface IStateMachineState
    {

        void Change(IStateMachineContext context);
        void OnFinished();
    }

    public interface IStateMachineState<ParamType>
    {
        /// <summary>
        /// Typed value carried by the state; the non-generic state interface has no counterpart.
        /// </summary>
        ParamType Param { get; set; }

        void Change(IStateMachineContext<ParamType> context);
        void OnFinished();
    }
}
