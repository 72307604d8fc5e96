using System;
using System.Linq;
using System.Text;
using System.Xml;
using System.Globalization;
using System.IO;

using Brimeto.GalneNix.Core;

namespace Brimeto.GalneNix.Data.XBO
{
    /// <summary>
    /// Walks an XML reader and writes every element found in the schema as a tagged record. The
    /// output is written straight to the stream while reading, so a failure partway leaves the
    /// records already written in place.
    /// </summary>
    public class XMLToXBODataConverter
    {
        /// <summary>
        /// Results of an attempted conversion
        /// </summary>
        public enum ResultType
        {
            /// <summary>
            /// Success must stay 0; the other members are returned in place of an exception to name
            /// the first problem that stopped the conversion.
            /// </summary>
            Success = 0,
            XMLFormatError,
            ValueTypeError,
            ValueIndexError,
            ValueFormatError
        }

        /// <summary>
        /// Converts the specified XML xmlReader.
        /// </summary>
        /// <param name="xmlReader">The XML reader.</param>
        /// <param name="schema">The schema.</param>
        /// <param name="stream">The stream.</param>
        /// <returns></returns>
        public ResultType Convert(XmlReader xmlReader, XBOSchema schema, Stream stream)
        {
            ResultType convertResult = ResultType.Success;
            bool success = true;

            // Each top-level element's subtree is converted against the root schema. The loop
            // stops at the end of the input or at the first failing element.
            do
            {
                // Skip non-start element
                while (this.SkipNonStartElement(xmlReader))
                {
                    // ReadSubtree limits the nested pass to this element, so child elements cannot
                    // run past its end tag.
                    convertResult = this.ConvertElements(xmlReader.ReadSubtree(), schema, stream);
                    if (convertResult != ResultType.Success)
                    {
                        break;
                    }
                }

                // Once a failure is recorded, the outer loop does not try any further elements,
                // and that failure is returned.
                success = success && (convertResult == ResultType.Success);

            } while (success == true && this.SkipNonStartElement(xmlReader));

            return convertResult;
        }

        /// <summary>
        /// Converts the elements read by the specified XML xmlReader.
        /// </summary>
        /// <param name="xmlReader">The XML reader.</param>
        /// <param name="schema">The schema.</param>
        /// <param name="stream">The stream.</param>
        /// <returns></returns>
        private ResultType ConvertElements(XmlReader xmlReader, XBOSchema schema, Stream stream)
        {
            ResultType convertResult = ResultType.Success;
            bool success = true;

            do
            {
                // Each child start element becomes one record. An element whose name is not in the
                // schema returns Success and writes nothing.
                while (this.SkipNonStartElement(xmlReader))
                {
                    // The subtree reader must be taken while the reader is still on the start tag,
                    // before the Read below moves it.
                    XmlReader xmlValueReader = xmlReader.ReadSubtree();
                    // Name and IsEmptyElement describe the current node, so they must be captured
                    // before Read moves onto the content.
                    string elementName = xmlReader.Name;
                    string elementValue = null;
                    bool emptyElement = xmlReader.IsEmptyElement;
                    // An empty element such as <a/>, or one the schema does not name (its children are
                    // read in this loop), gives no value, so the reader stays on it and the next start
                    // element, sibling or child, is left for SkipNonStartElement to find.
                    success = emptyElement || schema.ValueByName(elementName) == null || xmlReader.Read();
                    // Only the first child node supplies the text. If that node is an element or
                    // carries no value, the value stays null.
                    if (!emptyElement && xmlReader.HasValue)
                    {
                        elementValue = xmlReader.Value;
                    }
                    
                    convertResult = this.ConvertWithValue(xmlValueReader, schema, stream, elementName, elementValue, emptyElement);
                    if (convertResult != ResultType.Success)
                    {
                        break;
                    }
                }

                // A false Read means the input ended, and the loop stops even when the last value
                // converted cleanly.
                success = success && (convertResult == ResultType.Success);

            } while (success == true && this.SkipNonStartElement(xmlReader));

            return convertResult;
        }

        /// <summary>
        /// Convert XML to XBO data
        /// </summary>
        /// <param name="xmlValueReader">An XML reader for the element</param>
        /// <param name="schema">The XBO data schema</param>
        /// <param name="stream">the XBO output stream</param>
        /// <returns></returns>
        private ResultType ConvertWithValue(XmlReader xmlValueReader, XBOSchema schema, Stream stream, string elementName, string elementValue, Boolean emptyElement)
        {
            // An unknown element name gives null here and skips the switch, so unrecognised
            // elements are ignored rather than reported.
            XBOSchemaValue value = schema.ValueByName(elementName);
            ResultType result = ResultType.Success;
            while (value != null)
            {
                switch (value.Type)
                {
                    case XBOSchema.ValueType.ArrayValue:
                        break;

                    case XBOSchema.ValueType.ObjectValue:
                        // The header is written before the children so that their records sit
                        // between the header and the footer.
                        WriteListHeader(stream, value);
                        // An empty list element has no children to read, so only the footer
                        // follows the header.
                        if (!emptyElement)
                        {
                            result = ConvertElements(xmlValueReader, value.Values, stream);
                            if (result == ResultType.Success)
                            {
                                // On failure the footer is not written and the child's error is
                                // returned to the caller.
                                WriteListFooter(stream);
                            }
                        }
                        else
                        {
                            WriteListFooter(stream);
                        }
                        break;

                    default:

                        // Leaf types are encoded by WriteValue. An empty element reaches it with a
                        // null string.
                        result = WriteValue(stream, value, elementValue);
                        break;
                }

                break;
            }

            return result;
        }

        /// <summary>
        /// Skips the non start element.
        /// </summary>
        /// <param name="xmlReader">The XML reader.</param>
        /// <returns></returns>
        private bool SkipNonStartElement(XmlReader xmlReader)
        {
            // Read returns false at end of input, and the loop stops there even though no start
            // element was found.
            bool success = true;
            bool isStartingElement = false;

            do
            {
                // Read always comes first, so a reader already on a start element moves past it
                // before looking for the next one.
                success = xmlReader.Read();
                isStartingElement = xmlReader.IsStartElement();

            } while (success && !isStartingElement);

            return success;
        }

        /// <summary>
        /// Write out the value
        /// </summary>
        /// <param name="stream"></param>
        /// <param name="value"></param>
        /// <param name="valueString"></param>
        /// <returns></returns>
        private ResultType WriteValue(Stream stream, XBOSchemaValue value, string valueString)
        {
            // Each type is encoded as fixed-width BitConverter bytes, apart from text and ids.
            // BitConverter uses the machine's byte order, so the bytes are little-endian on usual
            // platforms.
            switch (value.Type)
            {
                case XBOSchema.ValueType.BoolValue:
                    
                    return this.WriteBoolValue(stream, value, valueString);

                case XBOSchema.ValueType.Int8Value:

                    return this.WriteInt8Value(stream, value, valueString);

                case XBOSchema.ValueType.UInt8Value:

                    return this.WriteUInt8Value(stream, value, valueString);

                case XBOSchema.ValueType.Int16Value:

                    return this.WriteInt16Value(stream, value, valueString);

                case XBOSchema.ValueType.UInt16Value:

                    return this.WriteUInt16Value(stream, value, valueString);

                case XBOSchema.ValueType.Int32Value:

                    return this.WriteInt32Value(stream, value, valueString);

                case XBOSchema.ValueType.UInt32Value:

                    return this.WriteUInt32Value(stream, value, valueString);

                case XBOSchema.ValueType.Int64Value:

                    return this.WriteInt64Value(stream, value, valueString);

                case XBOSchema.ValueType.UInt64Value:

                    return this.WriteUInt64Value(stream, value, valueString);

                case XBOSchema.ValueType.FloatValue:

                    return this.WriteFloatValue(stream, value, valueString);

                case XBOSchema.ValueType.DoubleValue:

                    return this.WriteDoubleValue(stream, value, valueString);

                case XBOSchema.ValueType.StringValue:

                    return this.WriteStringValue(stream, value, valueString);

                case XBOSchema.ValueType.DateTimeValue:

                    return this.WriteDateTimeValue(stream, value, valueString);

                case XBOSchema.ValueType.UUIDValue:

                    return this.WriteUUIDValue(stream, value, valueString);

                case XBOSchema.ValueType.None:
                default:
                    // None, and any type not listed, is reported as a type error and nothing is
                    // written.
                    return ResultType.ValueTypeError;
            }

        }

        /// <summary>
        /// Write bool value
        /// </summary>
        /// <param name="stream"></param>
        /// <param name="value"></param>
        /// <param name="valueString"></param>
        /// <returns></returns>
        private ResultType WriteBoolValue(Stream stream, XBOSchemaValue value, string valueString)
        {
            byte[] valueBytes = null;
            // Matching ignores case, so "TRUE" is accepted, but "1" and "0" are not. A null string
            // becomes empty and falls through to a format error.
            switch ((valueString ?? string.Empty).ToLowerInvariant())
            {
                case "true":
                    valueBytes = System.BitConverter.GetBytes(true);
                    break;
                case "false":
                    valueBytes = System.BitConverter.GetBytes(false);
                    break;

            }

            if (valueBytes == null)
            {
                return ResultType.ValueFormatError;
            }

            // GetBytes(bool) gives one byte: 1 for true and 0 for false.
            WriteValue(stream, value.Index, valueBytes);

            return ResultType.Success;
        }

        /// <summary>
        /// Write Int8Value
        /// </summary>
        /// <param name="stream"></param>
        /// <param name="value"></param>
        /// <param name="valueString"></param>
        /// <returns></returns>
        private ResultType WriteInt8Value(Stream stream, XBOSchemaValue value, string valueString)
        {
            sbyte parsedValue;
            if (!sbyte.TryParse(valueString, out parsedValue))
            {
                return ResultType.ValueFormatError;
            }

            byte[] valueBytes = { (byte)parsedValue };
            WriteValue(stream, value.Index, valueBytes);

            return ResultType.Success;
        }

        /// <summary>
        /// Write UInt8Value
        /// </summary>
        /// <param name="stream"></param>
        /// <param name="value"></param>
        /// <param name="valueString"></param>
        /// <returns></returns>
        private ResultType WriteUInt8Value(Stream stream, XBOSchemaValue value, string valueString)
        {
            byte parsedValue;
            if (!byte.TryParse(valueString, out parsedValue))
            {
                return ResultType.ValueFormatError;
            }

            // A byte is already one byte, so it is written directly with no conversion. Text such
            // as "256" or "-1" fails TryParse.
            byte[] valueBytes = { parsedValue };

            WriteValue(stream, value.Index, valueBytes);

            return ResultType.Success;
        }


        /// <summary>
        /// Write Int16Value
        /// </summary>
        /// <param name="stream"></param>
        /// <param name="value"></param>
        /// <param name="valueString"></param>
        /// <returns></returns>
        private ResultType WriteInt16Value(Stream stream, XBOSchemaValue value, string valueString)
        {
            Int16 parsedValue;
            if (!Int16.TryParse(valueString, out parsedValue))
            {
                return ResultType.ValueFormatError;
            }

            // The TryParse overloads without a culture use the current culture. "32768" is out of
            // range for Int16 and gives a format error.
            byte[] valueBytes = System.BitConverter.GetBytes(parsedValue);
            WriteValue(stream, value.Index, valueBytes);

            return ResultType.Success;
        }

        /// <summary>
        /// Write UInt16Value
        /// </summary>
        /// <param name="stream"></param>
        /// <param name="value"></param>
        /// <param name="valueString"></param>
        /// <returns></returns>
        private ResultType WriteUInt16Value(Stream stream, XBOSchemaValue value, string valueString)
        {
            UInt16 parsedValue;
            if (!UInt16.TryParse(valueString, out parsedValue))
            {
                return ResultType.ValueFormatError;
            }

            byte[] valueBytes = System.BitConverter.GetBytes(parsedValue);
            WriteValue(stream, value.Index, valueBytes);

            return ResultType.Success;
        }

        /// <summary>
        /// Write Int32Value
        /// </summary>
        /// <param name="stream"></param>
        /// <param name="value"></param>
        /// <param name="valueString"></param>
        /// <returns></returns>
        private ResultType WriteInt32Value(Stream stream, XBOSchemaValue value, string valueString)
        {
            Int32 parsedValue;
            if (!Int32.TryParse(valueString, out parsedValue))
            {
                return ResultType.ValueFormatError;
            }

            byte[] valueBytes = System.BitConverter.GetBytes(parsedValue);
            WriteValue(stream, value.Index, valueBytes);

            return ResultType.Success;
        }

        /// <summary>
        /// Write UInt32Value
        /// </summary>
        /// <param name="stream"></param>
        /// <param name="value"></param>
        /// <param name="valueString"></param>
        /// <returns></returns>
        private ResultType WriteUInt32Value(Stream stream, XBOSchemaValue value, string valueString)
        {
            UInt32 parsedValue;
            if (!UInt32.TryParse(valueString, out parsedValue))
            {
                return ResultType.ValueFormatError;
            }

            byte[] valueBytes = System.BitConverter.GetBytes(parsedValue);
            WriteValue(stream, value.Index, valueBytes);

            return ResultType.Success;
        }

        /// <summary>
        /// Write Int64Value
        /// </summary>
        /// <param name="stream"></param>
        /// <param name="value"></param>
        /// <param name="valueString"></param>
        /// <returns></returns>
        private ResultType WriteInt64Value(Stream stream, XBOSchemaValue value, string valueString)
        {
            Int64 parsedValue;
            if (!Int64.TryParse(valueString, out parsedValue))
            {
                return ResultType.ValueFormatError;
            }

            byte[] valueBytes = System.BitConverter.GetBytes(parsedValue);
            WriteValue(stream, value.Index, valueBytes);

            return ResultType.Success;
        }

        /// <summary>
        /// Write UInt64Value
        /// </summary>
        /// <param name="stream"></param>
        /// <param name="value"></param>
        /// <param name="valueString"></param>
        /// <returns></returns>
        private ResultType WriteUInt64Value(Stream stream, XBOSchemaValue value, string valueString)
        {
            UInt64 parsedValue;
            if (!UInt64.TryParse(valueString, out parsedValue))
            {
                return ResultType.ValueFormatError;
            }

            byte[] valueBytes = System.BitConverter.GetBytes(parsedValue);
            WriteValue(stream, value.Index, valueBytes);

            return ResultType.Success;
        }

        /// <summary>
        /// Write FloatValue
        /// </summary>
        /// <param name="stream"></param>
        /// <param name="value"></param>
        /// <param name="valueString"></param>
        /// <returns></returns>
        private ResultType WriteFloatValue(Stream stream, XBOSchemaValue value, string valueString)
        {
            // Decimal numbers are read as XML writes them, with a point, whatever the machine's
            // culture. Four bytes are written.
            Single parsedValue = 0;
            if (!Single.TryParse(valueString, NumberStyles.Float | NumberStyles.AllowThousands, CultureInfo.InvariantCulture, out parsedValue))
            {
                return ResultType.ValueFormatError;
            }

            byte[] valueBytes = System.BitConverter.GetBytes(parsedValue);
            WriteValue(stream, value.Index, valueBytes);

            return ResultType.Success;
        }

        /// <summary>
        /// Write DoubleValue
        /// </summary>
        /// <param name="stream"></param>
        /// <param name="value"></param>
        /// <param name="valueString"></param>
        /// <returns></returns>
        private ResultType WriteDoubleValue(Stream stream, XBOSchemaValue value, string valueString)
        {
            Double parsedValue = 0;
            if (!Double.TryParse(valueString, NumberStyles.Float | NumberStyles.AllowThousands, CultureInfo.InvariantCulture, out parsedValue))
            {
                return ResultType.ValueFormatError;
            }

            byte[] valueBytes = System.BitConverter.GetBytes(parsedValue);
            WriteValue(stream, value.Index, valueBytes);

            return ResultType.Success;
        }

        /// <summary>
        /// Write String Value
        /// </summary>
        /// <param name="stream"></param>
        /// <param name="value"></param>
        /// <param name="valueString"></param>
        /// <returns></returns>
        private ResultType WriteStringValue(Stream stream, XBOSchemaValue value, string valueString)
        {
            WriteValue(stream, value.Index, valueString);

            return ResultType.Success;
        }

        /// <summary>
        /// Write DateTimeValue
        /// </summary>
        /// <param name="stream"></param>
        /// <param name="value"></param>
        /// <param name="valueString"></param>
        /// <returns></returns>
        private ResultType WriteDateTimeValue(Stream stream, XBOSchemaValue value, string valueString)
        {
            DateTime parsedValue;

            // Parsing uses the current culture and accepts many layouts. A string holding only a
            // time takes today's date.
            if (!DateTime.TryParse(valueString, out parsedValue))
            {
                    return ResultType.ValueFormatError;
            }

            // ToBinary packs the ticks and the Kind into one Int64, so UTC, local and unspecified
            // values keep their Kind as 8 bytes.
            byte[] valueBytes = System.BitConverter.GetBytes(parsedValue.ToBinary());
            WriteValue(stream, value.Index, valueBytes);

            return ResultType.Success;
        }

        /// <summary>
        /// Write UUIDValue
        /// </summary>
        /// <param name="stream"></param>
        /// <param name="value"></param>
        /// <param name="valueString"></param>
        /// <returns></returns>
        private ResultType WriteUUIDValue(Stream stream, XBOSchemaValue value, string valueString)
        {
            Guid parsedValue;
            if (!Guid.TryParse(valueString, out parsedValue))
            {
                return ResultType.ValueFormatError;
            }

            // ToByteArray gives 16 bytes, with the first three fields in little-endian order
            // rather than in the order of the text form.
            byte[] valueBytes = parsedValue.ToByteArray();
            WriteValue(stream, value.Index, valueBytes);

            return ResultType.Success;
        }

        /// <summary>
        /// Writes the header of a list of values
        /// </summary>
        /// <param name="stream">The output data stream</param>
        /// <param name="value">The value containing the list.</param>
        private void WriteListHeader(Stream stream, XBOSchemaValue value)
        {
            // A list is framed as list tag, 16-bit index, children, then the end tag written by
            // WriteListFooter.
            StreamAccessor.Write(stream, (byte)XBOSchema.UnitTag.PrimitiveListTag);
            StreamAccessor.Write(stream, value.Index);
        }

        /// <summary>
        /// Writes the value list footer.
        /// </summary>
        /// <param name="stream">The output data stream</param>
        private void WriteListFooter(Stream stream)
        {
            // A reader of the stream uses this tag to end the group, so it must match every header
            // written.
            StreamAccessor.Write(stream, (byte)XBOSchema.PrimitiveTags.PrimitiveListEndTag);
        }

        /// <summary>
        /// Writes the specified value.
        /// </summary>
        /// <param name="stream">The output data stream</param>
        /// <param name="index">The value index.</param>
        /// <param name="value">The raw byte array of data to be output</param>
        private void WriteValue(Stream stream, UInt16 index, byte[] value)
        {
            // Each record is laid out as tag, 16-bit index, raw bytes, end tag. There is no length
            // field, so the width follows from the schema type at that index.
            StreamAccessor.Write(stream, (byte)XBOSchema.UnitTag.PrimitiveTag);
            StreamAccessor.Write(stream, index);
            StreamAccessor.Write(stream, value);

            StreamAccessor.Write(stream, (byte)XBOSchema.PrimitiveTags.PrimitiveEndTag);
         }

        /// <summary>
        /// Writes the specified string value.
        /// </summary>
        /// <param name="stream">The output data stream</param>
        /// <param name="index">The value index.</param>
        /// <param name="value">The string to be output</param>
        private void WriteValue(Stream stream, UInt16 index, string value)
        {
            StreamAccessor.Write(stream, (byte)XBOSchema.UnitTag.PrimitiveTag);
            StreamAccessor.Write(stream, index);
            // The string goes out with a one-byte count taken by StreamAccessor.
            StreamAccessor.WriteOneByteCount(stream, value);

            StreamAccessor.Write(stream, (byte)XBOSchema.PrimitiveTags.PrimitiveEndTag);
        }
    }
}
