using System;
using System.Collections.Generic;
using Brimeto.GalneNix.Connections.Empower;
using Xunit;
using Resource = Brimeto.GalneNix.Connections.Empower.GNSSModuleProperties.Resource;

namespace GNSSDirect.Tests.Empower
{
    public class PropertiesConverterTests
    {
        [Fact]
        public void GnssPropertiesGiveTheModuleApis()
        {
            var properties = GNSSModulePropertiesConverter.Convert(new Dictionary<string, string>
            {
                { "GNSSServices", "before the short name" },
                { "ProductShortName", "TSC3" },
                { "gnssservices", "position" },
                { "gnssapicount", "2" },
                { "gnssapi.1.api.0.name.x", "rover" },
                { "gnssapi.1.api.0.connection.type", "1" },
                { "gnssapi.1.api.0.connection.address", "127.0.0.1:5017" },
                { "gnssapi.1.api.0.availability.x", "1" },
                { "gnssapi.2.api.0.connection.type", "0" },
                { "gnssapi.2.api.0.connection.address", "com3" },
                { "gnssapi.2.api", "not six parts" },
            });

            Assert.Equal("position", properties.Capabilities);
            Assert.Equal(2, properties.Resources.Count);
            Assert.Equal("rover", properties.Resources[0].Name);
            Assert.Equal(Resource.ConnectionType.Internal, properties.Resources[0].Connection);
            Assert.Equal(new Uri("gnssapi://internal/127.0.0.1:5017"), properties.Resources[0].Location);
            Assert.Equal(Resource.AvailabilityType.Available, properties.Resources[0].Availability);
            Assert.Equal(Resource.ConnectionType.Legacy, properties.Resources[1].Connection);
            Assert.Equal(new Uri("gnssapi://legacy/com3"), properties.Resources[1].Location);
            Assert.Equal(Resource.AvailabilityType.Unavailable, properties.Resources[1].Availability);
        }

        [Fact]
        public void ThirdGnssApiIsKept()
        {
            var properties = GNSSModulePropertiesConverter.Convert(new Dictionary<string, string>
            {
                { "productshortname", "tsc3" },
                { "gnssapicount", "3" },
                { "gnssapi.3.api.0.name.x", "third" },
            });

            Assert.Equal("third", properties.Resources[2].Name);
        }

        [Fact]
        public void OtherModuleIsNoGnssModule()
        {
            Assert.Null(GNSSModulePropertiesConverter.Convert(new Dictionary<string, string>
            {
                { "productshortname", "TDL" },
                { "gnssapicount", "1" },
            }));
        }

        [Fact]
        public void AssetPropertiesGiveBarcodeAndRfidResources()
        {
            var properties = AssetModulePropertiesConverter.Convert(new Dictionary<string, string>
            {
                { "ProductShortName", "ASSET" },
                { "ProductSerialID", "A1" },
                { "rfid.reader", "port1" },
                { "RFID.Reader", "port2" },
            });

            Assert.Equal("ASSET", properties.ProductShortName);
            Assert.Collection(properties.Resources,
                r => { Assert.Equal(AssetModuleProperties.PortType.Barcode, r.First); Assert.Equal("A1", r.Second); },
                r => { Assert.Equal(AssetModuleProperties.PortType.RFID, r.First); Assert.Equal("port1", r.Second); });
        }
    }
}
