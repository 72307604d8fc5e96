using System;


namespace Brimeto.GalneNix.Data.XBO
{
    /// <summary>
    /// Encapsulates an XBOSchema value definition
    /// </summary>
    public class XBOSchemaValue
    {
        /// <summary>
        /// The Index number for the value
        /// </summary>
        public ushort Index { get; private set; }

        /// <summary>
        /// The name of the value in the schema
        /// </summary>
        public string Name { get; private set; }

        /// <summary>
        /// The type of value
        /// </summary>
        public XBOSchema.ValueType Type { get; private set; }

        /// <summary>
        /// If the value is a scalar or array of values, this defines the type of elements in the 
        /// array.
        /// </summary>
        public XBOSchema.ValueType ArrayType { get; private set; }

        /// <summary>
        /// If the value is a group of values, they are contained here in a separate Schema object.
        /// </summary>
        public XBOSchema Values { get; private set; }

        /// <summary>
        /// Initializes a new instance of the <see cref="XBOSchemaValue"/> class.
        /// </summary>
        /// <param name="valueIndex">Index of the value.</param>
        /// <param name="valueName">Name of the value.</param>
        /// <param name="valueType">Type of the value.</param>
        public XBOSchemaValue(ushort valueIndex, string valueName, XBOSchema.ValueType valueType)
            : this(valueIndex, valueName, valueType, XBOSchema.ValueType.None, null)
        {
        }

        /// <summary>
        /// Initializes a new instance of the <see cref="XBOSchemaValue"/> class.
        /// </summary>
        /// <param name="valueIndex">Index of the value.</param>
        /// <param name="valueName">Name of the value.</param>
        /// <param name="valueType">Type of the value.</param>
        /// <param name="arrayType">Type of the array.</param>
        public XBOSchemaValue(ushort valueIndex, string valueName, XBOSchema.ValueType valueType, XBOSchema.ValueType arrayType)
            : this(valueIndex, valueName, valueType, arrayType, null)
        {
        }

        /// <summary>
        /// Initializes a new instance of the <see cref="XBOSchemaValue"/> class.
        /// </summary>
        /// <param name="valueIndex">Index of the value.</param>
        /// <param name="valueName">Name of the value.</param>
        /// <param name="valueType">Type of the value.</param>
        /// <param name="values">The values.</param>
        public XBOSchemaValue(ushort valueIndex, string valueName, XBOSchema.ValueType valueType, XBOSchema values)
            : this(valueIndex, valueName, valueType, XBOSchema.ValueType.None, values)
        {
        }

        /// <summary>
        /// Initializes a new instance of the <see cref="XBOSchemaValue"/> class.
        /// </summary>
        /// <param name="valueIndex">Index of the value.</param>
        /// <param name="valueName">Name of the value.</param>
        /// <param name="valueType">Type of the value.</param>
        /// <param name="arrayType">Type of the array.</param>
        /// <param name="values">The values.</param>
        public XBOSchemaValue(ushort valueIndex, string valueName, XBOSchema.ValueType valueType, XBOSchema.ValueType arrayType, XBOSchema values)
        {
            // Properties are set only here, so a value definition cannot change after it is built
            // and can be shared between schemas.
            this.Index = valueIndex;
            this.Name = valueName;
            // Type decides how the converter encodes the value. ValuesList needs Values to hold
            // the nested schema.
            this.Type = valueType;
            // ArrayType is None unless a caller supplies it. The converter shown never reads it.
            this.ArrayType = arrayType;
            // Values may be null. The converter passes it as the schema for child elements of a
            // ValuesList, so a list definition needs a non-null Values.
            this.Values = values;
        }
    }
}
