internal class FlaggedItem : ItemBase
{
    public ItemFlags flags;
    public ItemParameter[] inputs;
    public ItemParameter[] outputs;
    public ItemParameter returnValue;

    public bool IsEnabled
    {
        get { return (flags & ItemFlags.Enabled) == ItemFlags.Enabled; }
        set
        {
            if (value) flags |= ItemFlags.Enabled;
            else flags &= ~ItemFlags.Enabled;
        }
    }

    public bool IsHidden
    {
        get { return (flags & ItemFlags.Hidden) == ItemFlags.Hidden; }
        set
        {
            if (value) flags |= ItemFlags.Hidden;
            else flags &= ~ItemFlags.Hidden;
        }
    }

    public FlaggedItem(string name) : base(name)
    {
    }
}
