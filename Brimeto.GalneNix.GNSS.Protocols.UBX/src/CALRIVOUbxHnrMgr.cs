/*
 * Plain data types: an integer pair, a category-tagged object, and permission values.
 */
using System.ComponentModel;

internal struct IntPair
{
    public int Low;
    public int High;
};


internal enum Category
{
    Kind0 = 0,
    Kind1,
    Kind2,
    Kind3,
};

internal struct TaggedValue
{
    public Category Category;
    public object Payload;
};


internal enum Permission
{
    None = 0,
    Read,
    Write,
    /// <summary>
    /// Read is 1, Write 2 and Execute 4, so each uses a separate bit.
    /// </summary>
    Execute = 4,
};
