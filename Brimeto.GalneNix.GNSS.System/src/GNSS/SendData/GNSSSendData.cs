using System;
using System.Threading;
using Brimeto.GalneNix.Core;
using Brimeto.GalneNix.GNSS.System.GNSS.Data;
using Brimeto.GalneNix.GNSS.System.GNSS.SendData.Types;

namespace Brimeto.GalneNix.GNSS.System.GNSS.SendData
{
    /// <summary>
    /// None (0) means no request.
    /// </summary>
    public enum GNSSRequestID
    {
        None = 0,
        ResetReceiver,
        ResetRequest = ResetReceiver,
        PowerDown,
        PowerDownRequest = PowerDown,
        DeviceNameString,
        DeviceCompatibilityString,
        DeviceFirmware,
    }

    /// <summary>
    /// WaitEvent is read-only here, whereas IGNSSSendData exposes it with a setter.
    /// </summary>
    public interface IGNSSRequest : ITransactionable
    {
        GNSSRequestID RequestID { get; }
        EventWaitHandle WaitEvent { get; }
    }

    public interface IInstallOption : ITransactionable, IGNSSSendData
    {
        /// <summary>
        /// The key used to install a receiver option.
        /// </summary>
        string OptionKey { get; }
    }

    public interface INMEAOutputSettings : ITransactionable, IGNSSSendData
    {
        ReceiverPort Port { get; set; }
        global::System.Collections.ObjectModel.ReadOnlyCollection<NMEAOutputSettingsItem> Items { get; }
        /// <summary>
        /// Replaces the items; Items exposes them read-only.
        /// </summary>
        void SetItems(global::System.Collections.Generic.List<NMEAOutputSettingsItem> items);
    }

    public interface IReceiverSettings :  ITransactionable, IEquatable<IReceiverSettings>, IGNSSSendData
    {
        PositionFrequencyType PositionFrequency { get; set; }
    }

    /// <summary>
    /// A flags enum that Differences returns; All (3) means both kinds of settings differ.
    /// </summary>
    [Flags]
    public enum ReceiverConfigurationDifference
    {
        Equal = 0,
        None = Equal,
        NoDifferences = Equal,
        ReceiverSettings = (1 << 0),
        RealtimeSettings = (1 << 1),
        All = (ReceiverSettings | RealtimeSettings)
    }

    /// <summary>
    /// The complete configuration: receiver settings together with correction settings.
    /// </summary>
    public interface IReceiverConfiguration : ICloneable, ITransactionable, IEquatable<IReceiverConfiguration>, IGNSSSendData
    {
        IReceiverSettings ReceiverSettings { get; set; }
        RTC.SendData.IRealtimeSettings RealtimeSettings { get; set; }

        /// <summary>Checks if other IReceiverConfiguration is different from the current in terms of Receiver Settings or Realtime Settings, where applicable
        /// Returns:
        ///     Equal                   if both are the same in all aspect
        ///     ReceiverSettings        if other config receiver settings are different
        ///     RealtimeSettings        if other config realtime settings are different
        ///     ReceiverSettings|RealtimeSettings if both are different</summary>
        ReceiverConfigurationDifference Differences(IReceiverConfiguration other);
    }

    namespace Types
    {
        /// <summary>
        /// The values are codes, not rates: FiveHz is 3 and TenHz is 4.
        /// </summary>
        public enum PositionFrequencyType : byte
        {
            None = 0,
            Any = None,
            OneHz = 1,
            TwoHz = 2,
            FiveHz = 3,
            TenHz = 4,
            Hz10 = TenHz,
            Hz_10 = TenHz,
            Hz_20 = 5
        }
    }
}
