/*
 * Decodes a binary stream of tagged records into an XBODataSet tree, using an XBOSchema to map
 * each record's 16 bit index to a name and a type. Read starts a top-level set and calls
 * ReadValues, which calls ReadValue in a loop until a record reports anything other than a
 * successful read. ReadValue checks the opening Marker byte and looks up the schema entry. For an
 * object entry it recurses into ReadValues with that entry's nested schema; for a scalar entry it
 * hands off to ReadSimpleValue. The ReadResult code returned at each level tells the caller
 * whether a value was read, a Terminator closed the container, the stream ran out, or the input
 * was rejected.
 */
using System;
using System.IO;
using Brimeto.GalneNix.Core;

namespace Brimeto.GalneNix.Data.XBO
{
    /// <summary>
    /// Used for reading XBO data.
    /// </summary>
    public class XBODataReader
    {
        /// <summary>
        /// Used to read XBO data from a stream.
        /// </summary>
        /// <param name="stream">The stream to acquire data from.</param>
        /// <param name="schema">The schema to use when reading the data.</param>
        /// <param name="values">The results of the operation.</param>
        /// <returns>True if the data was successfully read, otherwise false.</returns>
        public bool Read(Stream stream, XBOSchema schema, out XBODataSet values)
        {
            // The out parameter starts as null so that every return path assigns it; the tree is
            // handed out only on the accepting branches below.
            XBODataSet sourceTree = new XBODataSet();
            XBODataSet targetTree = null;
            values = targetTree;

            bool isValid;
            // The top-level loop ends on a bare Terminator (Body) or on running out of bytes
            // (Trailer), and both count as success. So an empty stream, or one holding only a
            // Terminator, still yields an empty, non-null set.
            switch (ReadValues(stream, schema, sourceTree))
            {
                case ReadResult.Failed:
                    return false;

                case ReadResult.Header:
                case ReadResult.Body:
                case ReadResult.Trailer:
                    // Header, Body and Trailer all hand back the tree built so far, including
                    // every record added before the loop stopped.
                    values = sourceTree;
                    isValid = true;
                    break;

                // Finished, which comes from any malformed record, lands here: the partly filled
                // tree is discarded and values stays null.
                default:
                    isValid = false;
                    break;
            }

            return isValid;
        }

        /// <summary>
        /// Reads all values until a stop code is encountered.
        /// </summary>
        /// <param name="sourceStream">The stream to source data from.</param>
        /// <param name="schema">The schema to use when reading a value.</param>
        /// <param name="parent">The parent value set to add the values to.</param>
        /// <returns>The status of the operation.</returns>
        private ReadResult ReadValues(Stream sourceStream, XBOSchema schema, XBODataSet parent)
        {
            ReadResult result;
            bool isContinuing;
            do
            {
                result = ReadValue(sourceStream, schema, parent);
                // Only Header keeps the loop going. Every other code ends this container and is
                // passed up unchanged, so a nested object's Body is seen by ReadValue and a
                // top-level one is seen by Read.
                switch (result)
                {
                    case ReadResult.Failed:
                    case ReadResult.Body:
                    case ReadResult.Trailer:
                    case ReadResult.Finished:
                        isContinuing = false;
                        break;

                    default:
                        isContinuing = true;
                        break;
                }
            } while (isContinuing);

            return result;
        }

        /// <summary>
        /// Used to read a single value from a stream.
        /// </summary>
        /// <param name="sourceStream">The stream to source data from.</param>
        /// <param name="schema">The schema to use when reading a value.</param>
        /// <param name="parent">The parent value set to add the value to.</param>
        /// <returns>The status of the operation.</returns>
        private ReadResult ReadValue(Stream sourceStream, XBOSchema schema, XBODataSet parent)
        {
            ReadResult result = ReadResult.Failed;
            try
            {
                Byte typeCode;
                // Failing to get the tag byte, the first read of a record, counts as a clean end
                // of stream rather than an error.
                if (!StreamAccessor.Get(sourceStream, out typeCode))
                {
                    return ReadResult.Trailer;
                }

                // A Terminator where a record tag is expected closes the enclosing object's child
                // list, or the top-level set.
                if (typeCode == (Byte)FormatMarker.Terminator)
                {
                    return ReadResult.Body;
                }

                // Any byte other than Marker or Terminator at the start of a record rejects the
                // whole read.
                if (typeCode != (Byte)FormatMarker.Marker)
                {
                    return ReadResult.Finished;
                }

                UInt16 valueIndex;
                if (!StreamAccessor.Get(sourceStream, out valueIndex))
                {
                    return ReadResult.Finished;
                }

                // The index only selects a schema entry. An index the schema lacks rejects the
                // record, so the data and the schema must agree on their indexes.
                XBOSchemaValue schemaValue = schema.ValueByIndex(valueIndex);
                if (schemaValue == null)
                {
                    return ReadResult.Finished;
                }

                valueIndex = schemaValue.Index;
                string valueName = schemaValue.Name;
                XBOSchema.ValueType valueType = schemaValue.Type;
                XBOSchema.ValueType arrayValueType = schemaValue.ArrayType;
                // Array entries are not decoded by this reader; meeting one stops the whole read
                // with Finished.
                if (valueType == XBOSchema.ValueType.ArrayValue)
                {
                    return ReadResult.Finished;
                }

                if (valueType == XBOSchema.ValueType.ObjectValue)
                {
                    // Children are read against the entry's own nested schema, so indexes are
                    // scoped per object. Example: Marker, the object's index, child records,
                    // Terminator; the inner ReadValues returns Body on that Terminator and the
                    // object is then added.
                    XBODataSet objectTree = new XBODataSet();
                    result = ReadValues(sourceStream, schemaValue.Values, objectTree);
                    // Only Body means the child list was closed properly. Running out of bytes
                    // inside an object is treated as an error, not as end of stream.
                    switch (result)
                    {
                        case ReadResult.Failed:
                        case ReadResult.Trailer:
                        case ReadResult.Finished:
                            return ReadResult.Finished;
                    }

                    // XBODataSet.Add throws on a duplicate name within the same set. That
                    // exception is caught below and turns into Finished.
                    parent.Add(new XBODataValue(valueName, objectTree));
                }
                else
                {
                    // The scalar is added to parent inside ReadSimpleValue. Any result other than
                    // Header means its payload could not be read, and that result is returned as
                    // is.
                    result = ReadSimpleValue(sourceStream, parent, valueName, valueType, arrayValueType);
                    if (result != ReadResult.Header)
                    {
                        return result;
                    }
                }

                // After an object, the Terminator that ended its children has already been
                // consumed (result is Body). So only a scalar record must be followed by a
                // Terminator of its own. Example for an Int32 entry: Marker, index, payload,
                // Terminator.
                if (result != ReadResult.Body)
                {
                    if (!StreamAccessor.Get(sourceStream, out typeCode))
                    {
                        return ReadResult.Finished;
                    }

                    if (typeCode != (Byte)FormatMarker.Terminator)
                    {
                        return ReadResult.Finished;
                    }
                }

                // Header is returned for objects as well as scalars, telling ReadValues to read
                // the next record in the same container.
                return ReadResult.Header;
            }
            catch (Exception ex)
            {
                // Any exception from the stream, the schema lookup or Add is logged here, and the
                // record is rejected with Finished.
                Log.Instance<XBODataReader>(this).Error(ex.Message, ex);
            }

            return ReadResult.Finished;
        }

        /// <summary>
        /// Used to read a simple value from a stream.
        /// </summary>
        /// <param name="sourceStream">The stream to source data from.</param>
        /// <param name="parent">The parent value set to add the value to.</param>
        /// <param name="valueName">The name of the simple value.</param>
        /// <param name="valueType">The value type.</param>
        /// <param name="arrayValueType">The array value type.</param>
        /// <returns>The status of the operation.</returns>
        private static ReadResult ReadSimpleValue(Stream sourceStream, XBODataSet parent, string valueName, XBOSchema.ValueType valueType, XBOSchema.ValueType arrayValueType)
        {
            // Each case pulls one payload through the StreamAccessor overload matching the schema
            // type. It stores the payload as an XBODataValue<T> tagged with the matching
            // XBODataSet.ValueType. A failed read rejects the record with Finished and adds
            // nothing.
            switch (valueType)
            {
                case XBOSchema.ValueType.BoolValue:
                    bool boolValue;
                    if (!StreamAccessor.Get(sourceStream, out boolValue))
                    {
                        return ReadResult.Finished;
                    }

                    parent.Add(new XBODataValue<bool>(XBODataSet.ValueType.BoolValue, valueName, boolValue));
                    break;

                case XBOSchema.ValueType.Int8Value:
                    SByte int8Value;
                    if (!StreamAccessor.Get(sourceStream, out int8Value))
                    {
                        return ReadResult.Finished;
                    }

                    parent.Add(new XBODataValue<SByte>(XBODataSet.ValueType.Int8Value, valueName, int8Value));
                    break;

                case XBOSchema.ValueType.UInt8Value:
                    Byte uint8Value;
                    if (!StreamAccessor.Get(sourceStream, out uint8Value))
                    {
                        return ReadResult.Finished;
                    }

                    parent.Add(new XBODataValue<Byte>(XBODataSet.ValueType.UInt8Value, valueName, uint8Value));
                    break;

                case XBOSchema.ValueType.Int16Value:
                    Int16 int16Value;
                    if (!StreamAccessor.Get(sourceStream, out int16Value))
                    {
                        return ReadResult.Finished;
                    }

                    parent.Add(new XBODataValue<Int16>(XBODataSet.ValueType.Int16Value, valueName, int16Value));
                    break;

                case XBOSchema.ValueType.UInt16Value:
                    UInt16 uint16Value;
                    if (!StreamAccessor.Get(sourceStream, out uint16Value))
                    {
                        return ReadResult.Finished;
                    }

                    parent.Add(new XBODataValue<UInt16>(XBODataSet.ValueType.UInt16Value, valueName, uint16Value));
                    break;

                case XBOSchema.ValueType.Int32Value:
                    Int32 int32Value;
                    if (!StreamAccessor.Get(sourceStream, out int32Value))
                    {
                        return ReadResult.Finished;
                    }

                    parent.Add(new XBODataValue<Int32>(XBODataSet.ValueType.Int32Value, valueName, int32Value));
                    break;

                case XBOSchema.ValueType.UInt32Value:
                    UInt32 uint32Value;
                    if (!StreamAccessor.Get(sourceStream, out uint32Value))
                    {
                        return ReadResult.Finished;
                    }

                    parent.Add(new XBODataValue<UInt32>(XBODataSet.ValueType.UInt32Value, valueName, uint32Value));
                    break;

                case XBOSchema.ValueType.Int64Value:
                    Int64 int64Value;
                    if (!StreamAccessor.Get(sourceStream, out int64Value))
                    {
                        return ReadResult.Finished;
                    }

                    parent.Add(new XBODataValue<Int64>(XBODataSet.ValueType.Int64Value, valueName, int64Value));
                    break;

                case XBOSchema.ValueType.UInt64Value:
                    UInt64 uint64Value;
                    if (!StreamAccessor.Get(sourceStream, out uint64Value))
                    {
                        return ReadResult.Finished;
                    }

                    parent.Add(new XBODataValue<UInt64>(XBODataSet.ValueType.UInt64Value, valueName, uint64Value));
                    break;

                case XBOSchema.ValueType.FloatValue:
                    float floatValue;
                    if (!StreamAccessor.Get(sourceStream, out floatValue))
                    {
                        return ReadResult.Finished;
                    }

                    parent.Add(new XBODataValue<float>(XBODataSet.ValueType.FloatValue, valueName, floatValue));
                    break;

                case XBOSchema.ValueType.DoubleValue:
                    double doubleValue;
                    if (!StreamAccessor.Get(sourceStream, out doubleValue))
                    {
                        return ReadResult.Finished;
                    }

                    parent.Add(new XBODataValue<double>(XBODataSet.ValueType.DoubleValue, valueName, doubleValue));
                    break;

                case XBOSchema.ValueType.StringValue:
                    string stringValue;
                    // Strings come through GetOneByteCount rather than a Get overload.
                    if (!StreamAccessor.GetOneByteCount(sourceStream, out stringValue))
                    {
                        return ReadResult.Finished;
                    }

                    parent.Add(new XBODataValue<string>(XBODataSet.ValueType.StringValue, valueName, stringValue));
                    break;

                case XBOSchema.ValueType.DateTimeValue:
                    DateTime dateTimeValue;
                    if (!StreamAccessor.Get(sourceStream, out dateTimeValue))
                    {
                        return ReadResult.Finished;
                    }

                    parent.Add(new XBODataValue<DateTime>(XBODataSet.ValueType.DateTimeValue, valueName, dateTimeValue));
                    break;

                case XBOSchema.ValueType.UUIDValue:
                    Guid uuidValue;
                    if (!StreamAccessor.Get(sourceStream, out uuidValue))
                    {
                        return ReadResult.Finished;
                    }

                    parent.Add(new XBODataValue<Guid>(XBODataSet.ValueType.UUIDValue, valueName, uuidValue));
                    break;

                // None reads no payload and adds nothing, yet still returns Header, so the caller
                // still expects the closing Terminator.
                case XBOSchema.ValueType.None:
                    break;

                // Unlisted types are rejected here. This includes ArrayValue and ObjectValue,
                // which ReadValue handles before calling this method.
                default:
                    return ReadResult.Finished;
            }

            return ReadResult.Header;
        }

        /// <summary>
        /// Used to process value codes.
        /// </summary>
        private enum FormatMarker : UInt16
        {
            None = 0,
            /// <summary>
            /// Marker opens every record and Terminator closes one. Both fit in a byte and are cast
            /// to Byte before being compared with the tag read from the stream.
            /// </summary>
            Marker = 192,
            Terminator = 222,
        }

        /// <summary>
        /// Used to process value types.
        /// </summary>
        private enum ValueKind : UInt16
        {
            /// <summary>
            /// Numbered to match XBOSchema.ValueType for 0 through 16.
            /// </summary>
            None = 0,
            BoolValue = 1,
            Int8Value = 2,
            UInt8Value = 3,
            Int16Value = 4,
            UInt16Value = 5,
            Int32Value = 6,
            UInt32Value = 7,
            Int64Value = 8,
            UInt64Value = 9,
            FloatValue = 10,
            DoubleValue = 11,
            StringValue = 12,
            DateTimeValue = 13,
            UUIDValue = 14,
            ArrayValue = 15,
            ObjectValue = 16,
            ArrayFlag = 32,
        }

        /// <summary>
        /// Used to return the status of an operation.
        /// </summary>
        private enum ReadResult
        {
            /// <summary>
            /// No value has been read.
            /// </summary>
            Failed = 0,

            /// <summary>
            /// A value was read successfully.
            /// </summary>
            Header = 1,

            /// <summary>
            /// The end of the parent container was reached.
            /// </summary>
            Body = 2,

            /// <summary>
            /// The end of the stream was reached.
            /// </summary>
            Trailer = 3,

            /// <summary>
            /// Unable to process the request, an error occurred.
            /// </summary>
            Finished = 4,
        }
    }
}
