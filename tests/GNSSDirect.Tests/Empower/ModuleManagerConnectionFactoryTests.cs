using System;
using Brimeto.GalneNix.Connections.Empower;
using Xunit;

namespace GNSSDirect.Tests.Empower
{
    [Collection("Empower")]
    public class ModuleManagerConnectionFactoryTests
    {
        // No module-bay service runs here, so a well-formed bay index is parsed and then not found,
        // while a bad one is refused before any bay is asked.
        [Theory]
        [InlineData("ismdba:moduleindex=1", Application.ExceptionModuleNotFoundText)]
        [InlineData("ismdba:ModuleIndex=first", Application.ExceptionInvalidConnectionUriText)]
        public void UriNamesTheBay(string uri, string message)
        {
            var error = Assert.Throws<InvalidOperationException>(() => new ModuleManagerConnectionFactory().Create(new Uri(uri)));
            Assert.Equal(message, error.Message);
        }

        [Fact]
        public void OtherSchemeIsRefused()
        {
            Assert.Throws<UriFormatException>(() => new ModuleManagerConnectionFactory().ToIdentifier(new Uri("plgx:127.0.0.1=5017")));
        }
    }
}
