using System;
using System.IO;
using Brimeto.GalneNix.Core;

namespace Brimeto.GalneNix.Data.XBO
{
    /// <summary>
    /// Used for reading XBO schema.
    /// </summary>
    public class XBOSchemaReader
    {
        /// <summary>
        /// Used to read an XBO schema from a stream.
        /// </summary>
        /// <param name="stream">The stream to acquire data from.</param>
        /// <param name="schema">The results of the operation.</param>
        /// <returns>True if the schema was successfully read, otherwise false.</returns>
        public bool Read(Stream stream, out XBOSchema schema)
        {
            XBOSchema sourceTree = new XBOSchema();
            XBOSchema targetTree = null;
            // The out schema stays null unless reading succeeds.
            schema = targetTree;

            bool isValid;
            // Finished, which every decode error returns, falls to the default and yields false.
            switch (ReadValues(stream, sourceTree))
            {
                case SchemaReadResult.Failed:
                    return false;

                case SchemaReadResult.Header:
                case SchemaReadResult.Body:
                case SchemaReadResult.Trailer:
                    schema = sourceTree;
                    isValid = true;
                    break;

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
        /// <param name="parent">The parent schema to add the values to.</param>
        /// <returns>The status of the operation.</returns>
        private SchemaReadResult ReadValues(Stream sourceStream, XBOSchema parent)
        {
            SchemaReadResult result;
            bool isContinuing;
            do
            {
                result = ReadValue(sourceStream, parent);
                switch (result)
                {
                    case SchemaReadResult.Failed:
                    case SchemaReadResult.Body:
                    case SchemaReadResult.Trailer:
                    case SchemaReadResult.Finished:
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
        /// <param name="parent">The parent schema to add the value to.</param>
        /// <returns>The status of the operation.</returns>
        private SchemaReadResult ReadValue(Stream sourceStream, XBOSchema parent)
        {
            SchemaReadResult result = SchemaReadResult.Failed;
            try
            {
                Byte typeCode;
                // Running out of bytes before a field starts is a normal end of stream.
                if (!StreamAccessor.Get(sourceStream, out typeCode))
                {
                    return SchemaReadResult.Trailer;
                }

                // The closing marker only ends a level that already holds a field, so an object
                // must declare at least one child and an empty object is an error.
                if (typeCode == (Byte)SchemaMarker.Secondary && parent.Count > 0)
                {
                    return SchemaReadResult.Body;
                }

                // The schema field marker has the same byte value as the data reader's terminator,
                // so the two streams cannot be read with each other's reader.
                if (typeCode != (Byte)SchemaMarker.Primary)
                {
                    return SchemaReadResult.Finished;
                }

                // Despite its name this value is stored as the field's index, which data streams
                // use to refer to the field.
                UInt16 valuesCount;
                if (!StreamAccessor.Get(sourceStream, out valuesCount))
                {
                    return SchemaReadResult.Finished;
                }

                string valueName;
                if (!StreamAccessor.GetOneByteCount(sourceStream, out valueName))
                {
                    return SchemaReadResult.Finished;
                }

                UInt16 type;
                if (!StreamAccessor.Get(sourceStream, out type))
                {
                    return SchemaReadResult.Finished;
                }

                // The element type is present in the stream only for array fields; for other types
                // it stays None.
                UInt16 arrayType = (UInt16)WireType.None;
                if (type == (UInt16)WireType.Array)
                {
                    if (!StreamAccessor.Get(sourceStream, out arrayType))
                    {
                        return SchemaReadResult.Finished;
                    }
                }

                // Child fields are read into their own schema, so their indexes only need to be
                // unique within that object.
                if (type == (UInt16)WireType.Object)
                {
                    XBOSchema objectTree = new XBOSchema();
                    result = ReadValues(sourceStream, objectTree);
                    // A nested level must close with its marker; running out of stream or failing
                    // inside it is an error.
                    switch (result)
                    {
                        case SchemaReadResult.Failed:
                        case SchemaReadResult.Trailer:
                        case SchemaReadResult.Finished:
                            return SchemaReadResult.Finished;
                    }

                    parent.Add(new XBOSchemaValue(valuesCount, valueName, ConvertValueType(type), objectTree));
                }
                else
                {
                    parent.Add(new XBOSchemaValue(valuesCount, valueName, ConvertValueType(type), ConvertValueType(arrayType)));
                }

                // An object field already used its closing marker to end its child loop, so only
                // simple fields read a trailing marker here.
                if (result != SchemaReadResult.Body)
                {
                    if (!StreamAccessor.Get(sourceStream, out typeCode))
                    {
                        return SchemaReadResult.Finished;
                    }

                    if (typeCode != (Byte)SchemaMarker.Secondary)
                    {
                        return SchemaReadResult.Finished;
                    }
                }

                return SchemaReadResult.Header;
            }
            catch (Exception ex)
            {
                // Exceptions, including duplicate indexes or names rejected by Add, are logged and
                // reported as Finished.
                Log.Instance<XBOSchemaReader>(this).Error(ex.Message, ex);
            }

            return SchemaReadResult.Finished;
        }

        /// <summary>
        /// Converts an encoded value type to a value type.
        /// </summary>
        /// <param name="encodedValue">The encoded value type.</param>
        /// <returns>The value type.</returns>
        private XBOSchema.ValueType ConvertValueType(UInt16 encodedValue)
        {
            // Unknown type codes become None rather than failing, so the data reader later treats
            // such fields as taking no bytes.
            switch ((WireType)encodedValue)
            {
                case WireType.None:
                    return XBOSchema.ValueType.None;

                case WireType.Bool:
                    return XBOSchema.ValueType.BoolValue;

                case WireType.DateTime:
                    return XBOSchema.ValueType.DateTimeValue;

                case WireType.Double:
                    return XBOSchema.ValueType.DoubleValue;

                case WireType.Float:
                    return XBOSchema.ValueType.FloatValue;

                case WireType.Int16:
                    return XBOSchema.ValueType.Int16Value;

                case WireType.Int32:
                    return XBOSchema.ValueType.Int32Value;

                case WireType.Int64:
                    return XBOSchema.ValueType.Int64Value;

                case WireType.Int8:
                    return XBOSchema.ValueType.Int8Value;

                case WireType.String:
                    return XBOSchema.ValueType.StringValue;

                case WireType.UInt16:
                    return XBOSchema.ValueType.UInt16Value;

                case WireType.UInt32:
                    return XBOSchema.ValueType.UInt32Value;

                case WireType.UInt64:
                    return XBOSchema.ValueType.UInt64Value;

                case WireType.UInt8:
                    return XBOSchema.ValueType.UInt8Value;

                case WireType.Uuid:
                    return XBOSchema.ValueType.UUIDValue;

                case WireType.Array:
                    return XBOSchema.ValueType.ArrayValue;

                case WireType.Object:
                    return XBOSchema.ValueType.ObjectValue;
            }

            return XBOSchema.ValueType.None;
        }

        /// <summary>
        /// Used to process value codes.
        /// </summary>
        private enum SchemaMarker : UInt16
        {
            None = 0,
            Primary = 222,
            Secondary = 173
        }

        /// <summary>
        /// Used to process encoded value types.
        /// </summary>
        private enum WireType : UInt16
        {
            None = 0,   // 0x00
            Bool,       // 0x01
            Int8,       // 0x02
            UInt8,      // 0x03
            Int16,      // 0x04
            UInt16,     // 0x05
            Int32,      // 0x06
            UInt32,     // 0x07
            Int64,      // 0x08
            UInt64,     // 0x09
            Float,      // 0x0A
            Double,     // 0x0B
            String,     // 0x0C
            DateTime,   // 0x0D
            Uuid,       // 0x0E
            Array,      // 0x0F
            Object,     // 0x10

            /// <summary>
            /// No shown code reads or sets this flag.
            /// </summary>
            ArrayFlag = 0x20,
        }

        /// <summary>
        /// Used to return the status of an operation.
        /// </summary>
        private enum SchemaReadResult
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
