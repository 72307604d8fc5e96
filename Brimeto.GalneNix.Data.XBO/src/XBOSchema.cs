using System;
using System.Collections;
using System.Collections.Generic;

namespace Brimeto.GalneNix.Data.XBO
{
    /// <summary>
    /// Used to define the schema of an XBO data set.
    /// </summary>
    public class XBOSchema : IEnumerable<XBOSchemaValue>
    {
        /// <summary>
        /// Holds the index -> value mappings.
        /// </summary>
        private Dictionary<UInt16, XBOSchemaValue> indexedValues;

        /// <summary>
        /// Holds the name -> value mappings.
        /// </summary>
        private Dictionary<string, XBOSchemaValue> namedValues;

        /// <summary>
        /// Enumerates the data types used to define values.
        /// </summary>
        public enum ValueType : UInt16
        {
            /// <summary>
            /// Undefined value, often used to signify a problem encountered.
            /// </summary>
            None = 0,

            /// <summary>
            /// Defines a boolean value where true or false is discrete.
            /// </summary>
            BoolValue,

            /// <summary>
            /// Defines an 8 bit signed integer value.
            /// </summary>
            Int8Value,

            /// <summary>
            /// Defines an 8 bit unsigned integer value.
            /// </summary>
            UInt8Value,

            /// <summary>
            /// Defines a 16 bit signed integer value.
            /// </summary>
            Int16Value,

            /// <summary>
            /// Defines a 16 bit unsigned integer value.
            /// </summary>
            UInt16Value,

            /// <summary>
            /// Defines a 32 bit signed integer value.
            /// </summary>
            Int32Value,

            /// <summary>
            /// Defines a 32 bit unsigned integer value.
            /// </summary>
            UInt32Value,

            /// <summary>
            /// Defines a 64 bit signed integer value.
            /// </summary>
            Int64Value,

            /// <summary>
            /// Defines a 64 bit unsigned integer value.
            /// </summary>
            UInt64Value,

            /// <summary>
            /// Defines a 32 bit floating point value.
            /// </summary>
            FloatValue,

            /// <summary>
            /// Defines a 64 bit floating point value.
            /// </summary>
            DoubleValue,

            /// <summary>
            /// Defines a string value.  Can be ASCII or UTF8 or custom pre-arranged format.
            /// </summary>
            StringValue,

            /// <summary>
            /// Defines a date and time value.
            /// </summary>
            DateTimeValue,

            /// <summary>
            /// Defines an AST Type 1 UUID.  OSF RFC 4122 Standard.
            /// </summary>
            UUIDValue,

            /// <summary>
            /// Defines an array of simple values with the same array value type.
            /// </summary>
            ArrayValue,

            /// <summary>
            /// Defines a new object that contains one or more default value definitions.
            /// </summary>
            ObjectValue = 16,
        }

        /// <summary>
        /// Enumerates the tags that open a value record in XBO data.
        /// </summary>
        public enum UnitTag : Byte
        {
            /// <summary>
            /// Opens a simple value: the tag, the 16 bit value index, then the value.
            /// </summary>
            PrimitiveTag = 192,

            /// <summary>
            /// Opens an object value: the tag, the 16 bit value index, then its child values.
            /// </summary>
            PrimitiveListTag = 192,
        }

        /// <summary>
        /// Enumerates the tags that close a value record in XBO data.
        /// </summary>
        public enum PrimitiveTags : Byte
        {
            /// <summary>
            /// Closes a simple value.
            /// </summary>
            PrimitiveEndTag = 222,

            /// <summary>
            /// Closes an object value after its child values.
            /// </summary>
            PrimitiveListEndTag = 222,
        }

        /// <summary>
        /// Provides the number of values within the schema.
        /// </summary>
        public int Count
        {
            get
            {
                // Both maps are created together in Add, so checking one is enough.
                if (indexedValues == null)
                {
                    return 0;
                }

                return indexedValues.Count;
            }
        }

        /// <summary>
        /// Adds a new value to the schema.
        /// </summary>
        /// <param name="value">The new value.</param>
        public void Add(XBOSchemaValue value)
        {
            if (indexedValues == null)
            {
                indexedValues = new Dictionary<UInt16, XBOSchemaValue>();
            }

            if (namedValues == null)
            {
                namedValues = new Dictionary<string, XBOSchemaValue>();
            }

            // An index or name already present throws, and if only the name clashes the index
            // entry has already been stored, leaving the two maps out of step.
            indexedValues.Add(value.Index, value);
            namedValues.Add(value.Name, value);
        }

        /// <summary>
        /// Used to return a specific value by index.
        /// </summary>
        /// <param name="valueIndex">The index of the value to attempt to locate.</param>
        /// <returns>The definition of the specific value, otherwise null if not found.</returns>
        public XBOSchemaValue ValueByIndex(UInt16 valueIndex)
        {
            if (indexedValues == null)
            {
                return null;
            }

            XBOSchemaValue result = null;
            if (!indexedValues.TryGetValue(valueIndex, out result))
            {
                return null;
            }

            return result;
        }

        /// <summary>
        /// Used to return a specific value by name.
        /// </summary>
        /// <param name="valueName">The name of the value to attempt to locate.</param>
        /// <returns>The definition of the specific value, otherwise null if not found.</returns>
        public XBOSchemaValue ValueByName(string valueName)
        {
            if (namedValues == null)
            {
                return null;
            }

            XBOSchemaValue result = null;
            if (!namedValues.TryGetValue(valueName, out result))
            {
                return null;
            }

            return result;
        }

        /// <summary>
        /// Used to return an enumerator for the child values.
        /// </summary>
        /// <returns>An enumerator for the child values, empty if there are none.</returns>
        public IEnumerator<XBOSchemaValue> GetEnumerator()
        {
            // An empty schema yields an empty enumerator.
            if (indexedValues == null)
            {
                return new List<XBOSchemaValue>().GetEnumerator();
            }

            return indexedValues.Values.GetEnumerator();
        }

        /// <summary>
        /// Used to return an enumerator for the child values.
        /// </summary>
        /// <returns>An enumerator for the child values, empty if there are none.</returns>
        IEnumerator IEnumerable.GetEnumerator()
        {
            if (indexedValues == null)
            {
                return new List<XBOSchemaValue>().GetEnumerator();
            }

            return indexedValues.Values.GetEnumerator();
        }
    }
}
