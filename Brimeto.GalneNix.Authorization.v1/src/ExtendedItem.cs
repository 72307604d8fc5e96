internal sealed class ExtendedItem : FlaggedItem
{
    public MethodFlags flags2;
    public ItemParameter[] arguments;
    public MethodVariable[] variables;
    public int stackSize;
    public long timestamp;
    public object state;
    internal EmitContext emitContext;

    public bool HasSignature
    {
        get { return (flags2 & MethodFlags.HasSignature) == MethodFlags.HasSignature; }
        set
        {
            if (value) flags2 |= MethodFlags.HasSignature;
            else flags2 &= ~MethodFlags.HasSignature;
        }
    }

    public bool IsWrapped
    {
        get { return (flags2 & MethodFlags.Wrapped) == MethodFlags.Wrapped; }
        set
        {
            if (value) flags2 |= MethodFlags.Wrapped;
            else flags2 &= ~MethodFlags.Wrapped;
        }
    }

    public bool IsDynamicOnly
    {
        get { return (flags2 & MethodFlags.DynamicOnly) == MethodFlags.DynamicOnly; }
        set
        {
            if (value) flags2 |= MethodFlags.DynamicOnly;
            else flags2 &= ~MethodFlags.DynamicOnly;
        }
    }

    public bool IsCacheable
    {
        get { return (flags2 & MethodFlags.Cacheable) == MethodFlags.Cacheable; }
        set
        {
            if (value) flags2 |= MethodFlags.Cacheable;
            else flags2 &= ~MethodFlags.Cacheable;
        }
    }

    public ExtendedItem(string name) : base(name)
    {
        stackSize = 8;
    }
}
