using Brimeto.GalneNix.GNSS.System.GNSS.RTC.ReceivedData;
using Brimeto.GalneNix.GNSS.System.GNSS.RTC.SendData;
using Brimeto.GalneNix.GNSS.System.GNSS.RTC.Settings;
using Brimeto.GalneNix.GNSS.System.GNSS.RTC.Types;
using Brimeto.GalneNix.GNSS.System.GNSS.SendData;
using Brimeto.GalneNix.GNSS.System.GNSS.SendData.Types;
using Xunit;

namespace GNSSDirect.Tests.DeviceSystem
{
    public class SettingsAndStatusTests
    {
        [Fact]
        public void ConfigurationCloneIsEqualAndDifferencesNameTheChangedPart()
        {
            var configuration = new ReceiverConfiguration();
            configuration.RealtimeSettings.RTCSettings.AntennaType = 2;
            configuration.RealtimeSettings.SBASSettings = new RTCSettingsSBAS();
            var copy = (ReceiverConfiguration)configuration.Clone();

            Assert.True(configuration == copy);
            Assert.Equal(ReceiverConfigurationDifference.Equal, configuration.Differences(copy));
            Assert.Null(copy.RealtimeSettings.RTKRadioSettings);

            copy.ReceiverSettings.PositionFrequency = PositionFrequencyType.FiveHz;
            Assert.Equal(ReceiverConfigurationDifference.ReceiverSettings, configuration.Differences(copy));

            copy.RealtimeSettings.SBASSettings.AllowTestMode = true;
            Assert.Equal(ReceiverConfigurationDifference.All, configuration.Differences(copy));
            Assert.False(configuration.RealtimeSettings.SBASSettings.AllowTestMode);

            configuration.ReceiverSettings.PositionFrequency = PositionFrequencyType.FiveHz;
            configuration.RealtimeSettings.SBASSettings.AllowTestMode = true;
            copy.RealtimeSettings.RTCSettings.Source = RTCSourceType.SBAS;
            Assert.Equal(ReceiverConfigurationDifference.RealtimeSettings, configuration.Differences(copy));
        }

        [Fact]
        public void SettingsAreNotEqualToNullOrAnotherType()
        {
            Assert.False(new ReceiverConfiguration().Equals("x"));
            Assert.False(new ReceiverSettings().Equals(null));
            Assert.False(new RealtimeSettings().Equals(null));
        }

        [Fact]
        public void StatusStartsUnreceivedAndEqualsOnlyItsCopy()
        {
            var status = new RTCStatus();
            Assert.Equal(-1, status.RTCAge);
            Assert.Equal(-1, status.StationID);
            Assert.Equal(RTXErrorType.None, status.RTXError);

            status.RTCAge = 4;
            var copy = (RTCStatus)status.Clone();
            Assert.True(status == copy);
            Assert.Equal(4, copy.RTCAge);

            copy.RTXError = RTXErrorType.MarineArea;
            Assert.False(status.Equals(copy));
        }
    }
}
