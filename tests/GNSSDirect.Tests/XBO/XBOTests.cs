using System;
using System.Globalization;
using System.IO;
using System.Xml;
using Brimeto.GalneNix.Core;
using Brimeto.GalneNix.Data.XBO;
using Xunit;

namespace GNSSDirect.Tests.XBO
{
    public class XBOTests
    {
        // Schema bytes as XBOSchemaReader reads them: 222, index, name, type, fields..., 173.
        private static void Field(Stream s, ushort index, string name, ushort type, Action children = null)
        {
            StreamAccessor.Write(s, (byte)222);
            StreamAccessor.Write(s, index);
            StreamAccessor.WriteOneByteCount(s, name);
            StreamAccessor.Write(s, type);
            children?.Invoke();
            StreamAccessor.Write(s, (byte)173);
        }

        private static XBOSchema ReadSchema()
        {
            var s = new MemoryStream();
            Field(s, 1, "Name", 12);
            Field(s, 2, "Count", 6);
            Field(s, 3, "Receiver", 16, () =>
            {
                Field(s, 1, "Enabled", 1);
                Field(s, 2, "Duration", 3);
            });
            s.Position = 0;
            XBOSchema schema;
            Assert.True(new XBOSchemaReader().Read(s, out schema));
            return schema;
        }

        private static byte[] Convert(XBOSchema schema, string xml, XMLToXBODataConverter.ResultType expected)
        {
            var output = new MemoryStream();
            using (var reader = XmlReader.Create(new StringReader(xml)))
            {
                Assert.Equal(expected, new XMLToXBODataConverter().Convert(reader, schema, output));
            }
            return output.ToArray();
        }

        [Fact]
        public void XmlConvertedToXBODataReadsBackThroughTheSchema()
        {
            XBOSchema schema = ReadSchema();
            Assert.Equal(XBOSchema.ValueType.ObjectValue, schema.ValueByName("Receiver").Type);

            byte[] data = Convert(schema,
                "<Product>\n <Name>Rover</Name>\n <Count>-42</Count>\n <Receiver>\n  <Enabled>true</Enabled>\n  <Duration>30</Duration>\n </Receiver>\n</Product>",
                XMLToXBODataConverter.ResultType.Success);

            XBODataSet values;
            Assert.True(new XBODataReader().Read(new MemoryStream(data), schema, out values));
            Assert.Equal(3, values.Count);
            Assert.Equal("Rover", values.ValueByName("Name").ToSpecifcValue<string>());
            Assert.Equal(-42, values.ValueByName("Count").ToSpecifcValue<int>());
            IXBODataValue receiver = values.ValueByName("Receiver");
            Assert.Equal(XBODataSet.ValueType.ObjectValue, receiver.Type);
            Assert.True(receiver.Values.ValueByName("Enabled").ToSpecifcValue<bool>());
            Assert.Equal((byte)30, receiver.Values.ValueByName("Duration").ToSpecifcValue<byte>());
            Assert.Throws<InvalidOperationException>(() => receiver.ToSpecifcValue<byte>());

            var expected = new XBODataSet();
            expected.Add(new XBODataValue<string>(XBODataSet.ValueType.StringValue, "Name", "Rover"));
            expected.Add(new XBODataValue<int>(XBODataSet.ValueType.Int32Value, "Count", -42));
            var child = new XBODataSet();
            child.Add(new XBODataValue<bool>(XBODataSet.ValueType.BoolValue, "Enabled", true));
            child.Add(new XBODataValue<byte>(XBODataSet.ValueType.UInt8Value, "Duration", 30));
            expected.Add(new XBODataValue("Receiver", child));
            Assert.True(expected.Equals(values));
        }

        [Fact]
        public void ElementsWrittenWithoutWhitespaceBetweenThemAreAllConverted()
        {
            XBOSchema schema = ReadSchema();
            byte[] data = Convert(schema, "<Product><Receiver/><Name>Rover</Name></Product>", XMLToXBODataConverter.ResultType.Success);

            XBODataSet values;
            Assert.True(new XBODataReader().Read(new MemoryStream(data), schema, out values));
            Assert.Equal(XBODataSet.ValueType.ObjectValue, values.ValueByName("Receiver").Type);
            Assert.Equal("Rover", values.ValueByName("Name").ToSpecifcValue<string>());
        }

        [Fact]
        public void DecimalNumbersAreReadTheSameUnderACommaCulture()
        {
            var s = new MemoryStream();
            Field(s, 1, "Height", 11);
            s.Position = 0;
            XBOSchema schema;
            Assert.True(new XBOSchemaReader().Read(s, out schema));

            CultureInfo culture = CultureInfo.CurrentCulture;
            try
            {
                CultureInfo.CurrentCulture = new CultureInfo("de-DE");
                byte[] data = Convert(schema, "<P><Height>2.5</Height></P>", XMLToXBODataConverter.ResultType.Success);
                XBODataSet values;
                Assert.True(new XBODataReader().Read(new MemoryStream(data), schema, out values));
                Assert.Equal(2.5, values.ValueByName("Height").ToSpecifcValue<double>());
            }
            finally
            {
                CultureInfo.CurrentCulture = culture;
            }
        }

        [Fact]
        public void BadSchemaIsRefused()
        {
            XBOSchema schema;
            // Wrong field marker.
            Assert.False(new XBOSchemaReader().Read(new MemoryStream(new byte[] { 1, 2, 3 }), out schema));
            Assert.Null(schema);

            // Object field that never closes.
            var s = new MemoryStream();
            StreamAccessor.Write(s, (byte)222);
            StreamAccessor.Write(s, (ushort)1);
            StreamAccessor.WriteOneByteCount(s, "Receiver");
            StreamAccessor.Write(s, (ushort)16);
            Field(s, 1, "Enabled", 1);
            s.Position = 0;
            Assert.False(new XBOSchemaReader().Read(s, out schema));

            // Two fields with the same index.
            s = new MemoryStream();
            Field(s, 1, "A", 1);
            Field(s, 1, "B", 1);
            s.Position = 0;
            Assert.False(new XBOSchemaReader().Read(s, out schema));
        }

        [Fact]
        public void MissingOrMalformedValuesAreRefused()
        {
            XBOSchema schema = ReadSchema();
            XBODataSet values;

            // Index not in the schema.
            var s = new MemoryStream();
            StreamAccessor.Write(s, (byte)192);
            StreamAccessor.Write(s, (ushort)9);
            StreamAccessor.Write(s, 5);
            StreamAccessor.Write(s, (byte)222);
            Assert.False(new XBODataReader().Read(new MemoryStream(s.ToArray()), schema, out values));
            Assert.Null(values);

            // Value cut short, and a value without its terminator.
            byte[] data = Convert(schema, "<P>\n <Count>7</Count>\n</P>", XMLToXBODataConverter.ResultType.Success);
            Assert.True(new XBODataReader().Read(new MemoryStream(data), schema, out values));
            Assert.False(new XBODataReader().Read(new MemoryStream(data, 0, data.Length - 2), schema, out values));
            Assert.False(new XBODataReader().Read(new MemoryStream(data, 0, data.Length - 1), schema, out values));

            // Empty or malformed XML values stop the conversion.
            Convert(schema, "<P>\n <Count/>\n</P>", XMLToXBODataConverter.ResultType.ValueFormatError);
            Convert(schema, "<P>\n <Receiver>\n  <Enabled>yes</Enabled>\n </Receiver>\n</P>", XMLToXBODataConverter.ResultType.ValueFormatError);
        }

        [Fact]
        public void ObjectWithABrokenChildIsRefused()
        {
            // Receiver (3) holds an unknown index; the byte after it must not pass as the object's end.
            var s = new MemoryStream();
            StreamAccessor.Write(s, (byte)192);
            StreamAccessor.Write(s, (ushort)3);
            StreamAccessor.Write(s, (byte)192);
            StreamAccessor.Write(s, (ushort)9);
            StreamAccessor.Write(s, (byte)222);
            XBODataSet values;
            Assert.False(new XBODataReader().Read(new MemoryStream(s.ToArray()), ReadSchema(), out values));

            // The same in a schema: an object whose child starts with a bad marker.
            s = new MemoryStream();
            Field(s, 1, "Receiver", 16, () => StreamAccessor.Write(s, (byte)99));
            s.Position = 0;
            XBOSchema schema;
            Assert.False(new XBOSchemaReader().Read(s, out schema));
        }
    }
}
