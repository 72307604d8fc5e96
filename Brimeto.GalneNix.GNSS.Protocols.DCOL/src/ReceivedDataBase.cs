/// <summary>
/// Class ReceivedDataBase.
/// </summary>
internal abstract class ReceivedDataBase : FrameDataBase
{
    /// <summary>
    /// Initializes a new instance of the <see cref="ReceivedDataBase" /> class.
    /// </summary>
    protected ReceivedDataBase() : base()
    {
        // Frames built by the parameterless constructor always start with this fixed reply code.
        this.FrameInfo = (ReplyCode)(ushort)ConstantTable.Get(87);
    }

    /// <summary>
    /// Initializes a new instance of the <see cref="ReceivedDataBase"/> class.
    /// </summary>
    /// <param name="output">The output.</param>
    /// <exception cref="System.ArgumentNullException">output</exception>
    protected ReceivedDataBase(ReceivedDataBase output)
        : base(output)
    {
        // The null check runs after the base copy constructor has already received the argument.
        if (output == null)
            throw new System.ArgumentNullException("output");
    }
}
