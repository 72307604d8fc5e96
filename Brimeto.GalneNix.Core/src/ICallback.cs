/// <summary>
/// One item of work that a WorkQueue runs on its thread.
/// </summary>
internal interface ICallback
{
    void Execute();
}

/// <summary>
/// Base of the callbacks that carry one event argument.
/// </summary>
internal abstract class CallbackBase<T0>
{
}

/// <summary>
/// Base of the callbacks that carry two event arguments.
/// </summary>
internal abstract class CallbackBase<T0, T1>
{
}
