using System;
using System.Collections;
using System.Collections.Generic;

namespace Brimeto.GalneNix.Data.XBO
{
    /// <summary>
    /// Used for mass data.  Supports hundreds of thousands of records.
    /// </summary>
    public class XBODataSet : IEnumerable<IXBODataValue>, IEquatable<XBODataSet>
    {
        /// <summary>
        /// Holds the value definitions.
        /// </summary>
        private Dictionary<string, IXBODataValue> values;

        /// <summary>
        /// Enumerates the data types used to define the value.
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
            ObjectValue = 16
        }

        /// <summary>
        /// Provides the number of values within the data set.
        /// </summary>
        public int Count
        {
            // The backing dictionary is created on the first Add, so an empty set reports zero
            // without allocating one.
            get
            {
                if (values == null)
                {
                    return 0;
                }

                return values.Count;
            }
        }

        /// <summary>
        /// Adds a new value to the data set.
        /// </summary>
        /// <param name="value">The new value.</param>
        public void Add(IXBODataValue value)
        {
            if (values == null)
            {
                values = new Dictionary<string, IXBODataValue>();
            }

            // Names are keyed with the default case-sensitive comparer, and a repeated name throws
            // rather than replacing the earlier value.
            values.Add(value.Name, value);
        }

        /// <summary>
        /// Used to return a specific value.
        /// </summary>
        /// <param name="valueName">The name of the value to attempt to locate.</param>
        /// <returns>The definition of the specific value, otherwise null if not found.</returns>
        public IXBODataValue ValueByName(string valueName)
        {
            // Lookups use exact case, whereas value equality compares names ignoring case.
            if (values == null)
            {
                return null;
            }

            IXBODataValue result = null;
            if (!values.TryGetValue(valueName, out result))
            {
                return null;
            }

            return result;
        }

        /// <summary>
        /// Used to return whether or not this instance equals another object.
        /// </summary>
        /// <param name="other">The object to compare to.</param>
        /// <returns>True if the object is a data set equal to this one.</returns>
        public override bool Equals(object other)
        {
            return Equals(other as XBODataSet);
        }

        /// <summary>
        /// Used to return whether or not two data sets are the same.
        /// </summary>
        /// <param name="other">The data set to compare to.</param>
        /// <returns>True if the data sets contain the same values and value names or are the same reference.</returns>
        public bool Equals(XBODataSet other)
        {
            // Null is never equal, even when this set is empty.
            if (object.ReferenceEquals(other, null))
            {
                return false;
            }

            bool areEqual = true;
            if (!object.ReferenceEquals(this, other))
            {
                // Comparing counts first means the key loop below only has to check one direction.
                if (Count != other.Count)
                {
                    return false;
                }

                // Equal counts with no dictionary here means both sets are empty, so the other
                // set's dictionary is never touched.
                if (values == null)
                {
                    return true;
                }

                IXBODataValue outValue = null;
                foreach (KeyValuePair<string, IXBODataValue> keyValue in values)
                {
                    // Keys must match exactly, so two sets whose names differ only in case are
                    // unequal even though their values would compare equal.
                    if (!other.values.TryGetValue(keyValue.Key, out outValue))
                    {
                        areEqual = false;
                        break;
                    }

                    if (!object.ReferenceEquals(keyValue.Value, outValue))
                    {
                        // Value comparison recurses through nested sets via each value's own
                        // Equals.
                        if (!object.Equals(keyValue.Value, outValue))
                        {
                            areEqual = false;
                            break;
                        }
                    }
                }
            }

            return areEqual;
        }

        /// <summary>
        /// Used to return a hash code for this instance.
        /// </summary>
        /// <returns>A hash code for the current data set.</returns>
        public override int GetHashCode()
        {
            // Every set hashes to zero so equal sets always share a hash; as dictionary keys or in
            // hash sets they all collide and lookups become linear.
            return 0;
        }

        /// <summary>
        /// Used to return an enumerator for the child values.
        /// </summary>
        /// <returns>An enumerator for all the child values.</returns>
        public IEnumerator<IXBODataValue> GetEnumerator()
        {
            // The dictionary is only created by Add, so an empty set yields an empty enumerator.
            if (values == null)
            {
                return new List<IXBODataValue>().GetEnumerator();
            }

            return values.Values.GetEnumerator();
        }

        /// <summary>
        /// Used to return an enumerator for the child values.
        /// </summary>
        /// <returns>An enumerator for all the child values.</returns>
        IEnumerator IEnumerable.GetEnumerator()
        {
            // The non-generic enumerator yields the same bare values as the generic enumerator.
            if (values == null)
            {
                return GetEnumerator();
            }

            return values.Values.GetEnumerator();
        }
    }

    /// <summary>
    /// Provides the ability to reference a value, its name, and its values.
    /// </summary>
    public class XBODataValue : IXBODataValue, IEquatable<IXBODataValue>
    {
        /// <summary>
        /// Contains the name of the value.
        /// </summary>
        private string name;

        /// <summary>
        /// Defines the child values of the value being referenced.
        /// </summary>
        private XBODataSet values;

        /// <summary>
        /// Used to acquire the type of the underlying value.
        /// </summary>
        public XBODataSet.ValueType Type
        {
            get
            {
                return XBODataSet.ValueType.ObjectValue;
            }
        }

        /// <summary>
        /// Used to acquire or assign the name of the value.
        /// </summary>
        public string Name
        {
            get
            {
                return name;
            }

            private set
            {
                name = value;
            }
        }

        /// <summary>
        /// Used to acquire the object of the underlying value.
        /// </summary>
        public object Object
        {
            get
            {
                // Returns null so equality between object values rests only on type, name and
                // child set.
                return null;
            }
        }

        /// <summary>
        /// Used to acquire or assign the set of child values.
        /// </summary>
        public XBODataSet Values
        {
            get
            {
                return values;
            }

            private set
            {
                values = value;
            }
        }

        /// <summary>
        /// Initializes an instance of this type.
        /// </summary>
        /// <param name="valueName">The name of the value.</param>
        /// <param name="values">Child values for this value.</param>
        public XBODataValue(string valueName, XBODataSet values)
        {
            Name = valueName;
            Values = values;
        }

        /// <summary>
        /// Used to acquire the specific value for the object.  Useful for object, value.
        /// </summary>
        /// <typeparam name="U">The type of value to acquire.</typeparam>
        /// <returns>The object that has been translated to the value.</returns>
        public U ToSpecifcValue<U>()
        {
            // An object value has no scalar to convert, so this always throws.
            throw new InvalidOperationException("Unable to acquire an object for the provided value type.");
        }

        /// <summary>
        /// Determines whether or not two instances are the same.
        /// </summary>
        /// <param name="other">The instance to compare to.</param>
        /// <returns>True if the instances are the same reference, or if their values and names are the same.</returns>
        public override bool Equals(object other)
        {
            return Equals(other as IXBODataValue);
        }

        /// <summary>
        /// Determines whether or not two instances are the same.
        /// </summary>
        /// <param name="other">The instance to compare to.</param>
        /// <returns>True if the instances are the same reference, or if their values and names are the same.</returns>
        public bool Equals(IXBODataValue other)
        {
            if (object.ReferenceEquals(other, null))
            {
                return false;
            }

            bool areEqual = true;
            if (!object.ReferenceEquals(this, other))
            {
                if (Type != other.Type)
                {
                    return false;
                }

                // Names are compared ignoring case, so values named "Id" and "ID" are equal here
                // even though the set keys them apart.
                if (!System.StringComparer.InvariantCultureIgnoreCase.Equals(Name, other.Name))
                {
                    return false;
                }

                if (!object.Equals(Object, other.Object))
                {
                    return false;
                }

                // Child sets are compared through XBODataSet equality, which recurses into nested
                // objects.
                return object.Equals(Values, other.Values);
            }

            return areEqual;
        }

        /// <summary>
        /// Determines whether or not two instances are the same.
        /// </summary>
        /// <param name="other">The instance to compare to.</param>
        /// <returns>True if the instances are the same reference, or if their values and names are the same.</returns>
        public bool Equals(XBODataValue other)
        {
            return Equals((IXBODataValue)other);
        }

        /// <summary>
        /// Used to return a hash value for this instance.
        /// </summary>
        /// <returns>The hash value for the current data value.</returns>
        public override int GetHashCode()
        {
            // A constant hash keeps equal instances consistent with Equals, since names compare
            // case-insensitively and child sets have no useful hash.
            return 0;
        }
    }

    /// <summary>
    /// Provides the ability to reference a value, its type, its name, its value, and its child-values.
    /// </summary>
    /// <typeparam name="T">The type of value reference.</typeparam>
    public class XBODataValue<T> : IXBODataValue, IEquatable<IXBODataValue>
    {
        /// <summary>
        /// Holds the underlying value type.
        /// </summary>
        private XBODataSet.ValueType valueType;

        /// <summary>
        /// Holds the name of the current value.
        /// </summary>
        private string name;

        /// <summary>
        /// Holds the value being referenced.
        /// </summary>
        private object valueObject;

        /// <summary>
        /// Holds the child values of the value being referenced.
        /// </summary>
        private XBODataSet values;

        /// <summary>
        /// Used to acquire the type of the underlying value.
        /// </summary>
        public XBODataSet.ValueType Type
        {
            get
            {
                return valueType;
            }

            private set
            {
                valueType = value;
            }
        }

        /// <summary>
        /// Used to acquire or assign the name of the value.
        /// </summary>
        public string Name
        {
            get
            {
                return name;
            }

            private set
            {
                name = value;
            }
        }

        /// <summary>
        /// Used to acquire the object/value of the underlying value.
        /// </summary>
        public object Object
        {
            get
            {
                return valueObject;
            }

            private set
            {
                valueObject = value;
            }
        }

        /// <summary>
        /// Used to acquire or assign the set of child values.
        /// </summary>
        public XBODataSet Values
        {
            get
            {
                return values;
            }

            private set
            {
                values = value;
            }
        }

        /// <summary>
        /// Initializes an instance of this type.
        /// </summary>
        /// <param name="valueType">The underlying value type.</param>
        /// <param name="valueName">The name of the value.</param>
        /// <param name="valueObject">The value to contain</param>
        public XBODataValue(XBODataSet.ValueType valueType, string valueName, T valueObject)
            : this(valueType, valueName, valueObject, null)
        {
        }

        /// <summary>
        /// Initializes an instance of this type.
        /// </summary>
        /// <param name="valueType">The underlying value type.</param>
        /// <param name="valueName">The name of the value.</param>
        /// <param name="valueObject">The value to contain.</param>
        /// <param name="values">Child values for this value.</param>
        public XBODataValue(XBODataSet.ValueType valueType, string valueName, T valueObject, XBODataSet values)
        {
            Type = valueType;
            Name = valueName;
            // The value is boxed into an object so values of different T can be compared through
            // the shared interface.
            Object = valueObject;
            Values = values;
        }

        /// <summary>
        /// Used to acquire the specific value for the object.  Useful for object, value.
        /// </summary>
        /// <typeparam name="U">The type of value to acquire.</typeparam>
        /// <returns>The object that has been translated to the value.</returns>
        public U ToSpecifcValue<U>()
        {
            // The check uses the stored type tag, not T, so a value tagged ObjectValue throws even
            // if it holds a scalar.
            if (Type == XBODataSet.ValueType.ObjectValue)
            {
                throw new InvalidOperationException("Unable to acquire an object for the provided value type.");
            }

            // The unboxing cast needs U to be the exact stored type; for example a value stored as
            // Int16 read as Int32 throws InvalidCastException.
            return (U)Object;
        }

        /// <summary>
        /// Determines whether or not two instances are the same.
        /// </summary>
        /// <param name="other">The instance to compare to.</param>
        /// <returns>True if the instances are the same reference, or if their values and names are the same.</returns>
        public override bool Equals(object other)
        {
            return Equals(other as IXBODataValue);
        }

        /// <summary>
        /// Determines whether or not two instances are the same.
        /// </summary>
        /// <param name="other">The instance to compare to.</param>
        /// <returns>True if the instances are the same reference, or if their values and names are the same.</returns>
        public bool Equals(IXBODataValue other)
        {
            if (object.ReferenceEquals(other, null))
            {
                return false;
            }

            bool areEqual = true;
            if (!object.ReferenceEquals(this, other))
            {
                if (Type != other.Type)
                {
                    return false;
                }

                if (!System.StringComparer.InvariantCultureIgnoreCase.Equals(Name, other.Name))
                {
                    return false;
                }

                // Boxed scalars compare by their own Equals, so an Int16 and an Int32 with the
                // same number are unequal, though the type check above usually rejects them first.
                if (!object.Equals(Object, other.Object))
                {
                    return false;
                }

                return object.Equals(Values, other.Values);
            }

            return areEqual;
        }

        /// <summary>
        /// Determines whether or not two instances are the same.
        /// </summary>
        /// <param name="other">The instance to compare to.</param>
        /// <returns>True if the instances are the same reference, or if their values and names are the same.</returns>
        public bool Equals(XBODataValue<T> other)
        {
            return Equals((IXBODataValue)other);
        }

        /// <summary>
        /// Used to return a hash value for this instance.
        /// </summary>
        /// <returns>The hash value for the current data value.</returns>
        public override int GetHashCode()
        {
            return 0;
        }
    }
}
