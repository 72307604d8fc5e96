namespace Brimeto.GalneNix.GNSS.System.GNSS.SendData
{
    public partial class ReceiverConfiguration
    {
        /// <summary>
        /// Get the known differences between two GNSS Receiver Configuration objects.
        /// </summary>
        /// <param name="first">The first configuration.</param>
        /// <param name="second">The configuration to compare against.</param>
        /// <returns>Equal, or the flags of the settings that differ.</returns>
        public static ReceiverConfigurationDifference Differences(IReceiverConfiguration first, IReceiverConfiguration second)
        {
            var differences = ReceiverConfigurationDifference.Equal;

            if (!Equals(first?.ReceiverSettings, second?.ReceiverSettings))
            {
                differences |= ReceiverConfigurationDifference.ReceiverSettings;
            }

            if (!Equals(first?.RealtimeSettings, second?.RealtimeSettings))
            {
                differences |= ReceiverConfigurationDifference.RealtimeSettings;
            }

            return differences;
        }
    }
}
