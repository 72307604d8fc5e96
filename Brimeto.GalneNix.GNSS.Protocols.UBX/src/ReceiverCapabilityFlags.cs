using System;
using Brimeto.GalneNix.GNSS.System.GNSS.Data;

/// <summary>
/// Capability record that adds input and output message support flags to the base capabilities.
/// </summary>
internal sealed class ReceiverCapabilityFlags : ReceiverCapabilities
{
    #region Fields

    private bool mInputMessages;
    private bool mOutputMessages;

    #endregion

    #region Properties


    /// <summary>
    /// Gets or sets the input message support indication.
    /// </summary>
    public bool SupportsInputMessages
    {
        get { return this.mInputMessages; }
        set { this.mInputMessages = value; }
    }

    /// <summary>
    /// Gets or sets the output message support indication.
    /// </summary>
    public bool SupportsOutputMessages
    {
        get { return this.mOutputMessages; }
        set { this.mOutputMessages = value; }
    }

    #endregion

    /// <summary>
    /// Initialises a new instance of the ReceiverCapabilityFlags.
    /// </summary>
    public ReceiverCapabilityFlags()
    {
        // Both flags start false, so support is only reported once it has been set explicitly.
        this.SupportsInputMessages = false;
        this.SupportsOutputMessages = false;
    }

    /// <summary>
    /// Clones this instance of the ReceiverCapabilityFlags.
    /// </summary>
    public override object Clone()
    {
        // The clone copies the base capabilities and both flags through the private copy
        // constructor.
        return new ReceiverCapabilityFlags(this);
    }

    private ReceiverCapabilityFlags(ReceiverCapabilityFlags that)
        : base(that)
    {
        // This null check runs after the base constructor has already received the same argument.
        if (that == null)
        {
            throw new ArgumentNullException(nameof(that));
        }

        this.SupportsInputMessages = that.SupportsInputMessages;
        this.SupportsOutputMessages = that.SupportsOutputMessages;
    }
}
