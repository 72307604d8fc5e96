/*
 * Wraps a delegate and the arguments it should receive into an ICallback, so the call can be
 * stored and run later through a parameterless Execute. The arguments are captured when the object
 * is built and passed unchanged to the delegate on every Execute.
 */
using System;
using Brimeto.GalneNix.Core;

internal sealed class ActionCallback : ICallback
{
    #region Fields
    private Action action;
    #endregion

    #region Public Interface
    public ActionCallback(Action ac)
    {
        action = ac;
    }

    public void Execute()
    {
        action.Invoke();
    }
    #endregion
}

internal sealed class EventCallback<T0> : CallbackBase<T0>, ICallback
{
    #region Fields
    private ProtectedEventHandler<T0> action;
    private T0 value1;
    #endregion

    #region Public Interface
    public EventCallback(ProtectedEventHandler<T0> ac, T0 val1)
    {
        action = ac;
        value1 = val1;
    }

    public void Execute()
    {
        // Invokes the handler with the value1 stored at construction.
        action.Invoke(value1);
    }
    #endregion
}

internal sealed class EventCallback<T0, T1> : CallbackBase<T0, T1>, ICallback
{
    #region Fields
    private ProtectedEventHandler<T0, T1> action;
    private T0 value1;
    private T1 value2;
    #endregion

    #region Public Interface
    public EventCallback(ProtectedEventHandler<T0, T1> ac, T0 val1, T1 val2)
    {
        action = ac;
        value1 = val1;
        value2 = val2;
    }

    public void Execute()
    {
        action.Invoke(value1, value2);
    }
    #endregion
}
