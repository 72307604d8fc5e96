using System;

namespace Brimeto.GalneNix.Data.XBO
{
    /// <summary>
    /// Provides the ability to reference a value of a data set, its type, its name, its value, and its child-values.
    /// </summary>
    public interface IXBODataValue
    {
        /// <summary>
        /// Used to acquire the type of the underlying value.
        /// </summary>
        XBODataSet.ValueType Type { get; }

        /// <summary>
        /// Used to acquire the name of the value.
        /// </summary>
        string Name { get; }

        /// <summary>
        /// Used to acquire the object/value of the underlying value.
        /// </summary>
        object Object { get; }

        /// <summary>
        /// Used to acquire the set of child values.
        /// </summary>
        XBODataSet Values { get; }

        /// <summary>
        /// Used to acquire the specific value for the object.
        /// </summary>
        /// <typeparam name="U">The type of value to acquire.</typeparam>
        /// <returns>The object that has been translated to the value.</returns>
        U ToSpecifcValue<U>();
    }
}
