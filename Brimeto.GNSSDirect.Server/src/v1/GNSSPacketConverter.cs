/*
 * Translates between the server's in-memory GNSS objects and the byte layouts exchanged with a
 * client. Readers (the To... methods taking a byte array) walk the buffer with a shared ref
 * frameIndex cursor. Each reader consumes its own fields and leaves the cursor on the next one, so
 * nested readers must run in the order the matching writer used. Writers append fields to a stream
 * in a fixed order, mapping each library enum to a protected Wire enum whose numbers are the bytes
 * sent. Top-level overloads build the payload in a MemoryStream and pass it, with a GNSSPacketID,
 * to ToPacket(id, data). Most methods log any exception and rethrow it unchanged.
 */
using System;
using System.Collections.ObjectModel;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Text;

using Brimeto.GalneNix.Core;
using Brimeto.GalneNix.GNSS.Core.Data;
using Brimeto.GalneNix.GNSS.System.GNSS.SendData;
using Brimeto.GalneNix.GNSS.System.GNSS.RTC.SendData;
using Brimeto.GalneNix.GNSS.Core.Constants;
using Brimeto.GalneNix.GNSS.Corrections;
using Brimeto.GalneNix.GNSS.System.GNSS.ReceivedData.Status;
using Brimeto.GalneNix.GNSS.System.GNSS.RTC.ReceivedData;
using Brimeto.GalneNix.GNSS.System.GNSS.ReceivedData;
using Brimeto.GalneNix.GNSS.System.Core;
using Brimeto.GalneNix.GNSS.System.GNSS.RTC.Settings;
using Brimeto.GalneNix.GNSS.System.GNSS.RTC.Types;

using Brimeto.GalneNix.GNSS.Core.Data.Epoch;
using Brimeto.GalneNix.GNSS.Engine;

namespace Brimeto.GNSSDirect.Server.v1
{
    ///<summary>The class used to assist in converting all the packet data for communication.</summary>
    public partial class GNSSPacketConverter : PacketConverterBase
    {
        /// <summary>
        /// Identifies the client's API version.
        /// </summary>
        /// <remarks>
        /// Must increment when making ANY API changes.
        /// </remarks>
        static private byte ClientAPIVersion
        {
            get
            {
                // This value goes to the base constructor below, so every converter instance sends
                // and expects this one version number.
                return 1;
            }
        }

        /// <summary>
        /// Passes ClientAPIVersion (1) to PacketConverterBase. ToPacket(GNSSPacketID) later stamps
        /// packets with this._apiVersion, a member of that base type.
        /// </summary>
        public GNSSPacketConverter()
            : base(ClientAPIVersion)
        {
        }

        /// <summary>
        /// Converts raw packet data to a <see cref="ConnectRequest"/> holding a <see cref="System.Uri">URI</see>.
        /// </summary>
        public virtual ConnectRequest ToConnectRequest(byte[] data)
        {
            CheckArgument(data);

            try
            {
                // Reading starts at offset 0 because the whole payload is a single string preceded
                // by its two-byte length count.
                var frameIndex = 0;

                // new Uri throws UriFormatException for text that is not an absolute URI. The
                // catch below logs that exception and rethrows it, so the caller still receives
                // the original exception type.
                return new ConnectRequest(new Uri(data.GetStringTwoByteCount(ref frameIndex)));
            }
            catch (System.Exception exception)
            {
                // Readers call one another. A failure deep in the chain, for example in
                // ToRTCSettings during ToReceiverConfiguration, is therefore logged once by each
                // method on the call path before it reaches the caller.
                Log.Instance(typeof(GNSSPacketConverter)).Error(exception.Message, exception);
                throw;
            }
        }

        /// <summary>
        /// Converts raw packet data to a <see cref="ReceiverConfiguration"/> class.
        /// </summary>
        public virtual IReceiverConfiguration ToReceiverConfiguration(byte[] data)
        {
            CheckArgument(data);

            try
            {
                int frameIndex = 0;
                // advance accumulates the offset just past the receiver-settings block. This lets
                // the realtime block be found even if the receiver block carries more bytes than
                // this reader interprets.
                int advance = 0;

                // Byte 0 is the length of the receiver-settings block, not counting itself. The
                // writer in ToPacket(Stream, IReceiverConfiguration) emits 1 here because its
                // block holds a single byte.
                byte length1 = data.GetByte(ref frameIndex);
                // Worked example: length1 = 1 gives advance = 1 + 1 = 2, which is the offset of
                // the realtime-block length byte.
                advance += length1 + 1;
                // The only receiver setting read is the position-frequency byte, cast straight to
                // PositionFrequencyType. The writer stores the WirePositionFrequencyType number,
                // for example 3 for FiveHz.
                byte datum = data.GetByte(ref frameIndex);

                // Jumping to advance skips any receiver-block bytes this reader does not use. With
                // length1 = 1 the cursor is already at 2, so the jump leaves it unchanged.
                frameIndex = advance;
                // This second length byte gives the size of the realtime-settings block. Reading
                // it moves the cursor onto that block's first byte (offset 3 in the example).
                length1 = data.GetByte(ref frameIndex);

                // ToRealtimeSettings continues from the shared frameIndex, so it has to run after
                // the cursor has passed the realtime length byte. It leaves frameIndex after the
                // last section it reads.
                ReceiverConfiguration receiverSettings = new ReceiverConfiguration()
                {
                    ReceiverSettings = new ReceiverSettings()
                    {
                        PositionFrequency = (Brimeto.GalneNix.GNSS.System.GNSS.SendData.Types.PositionFrequencyType)datum,
                    },
                    RealtimeSettings = ToRealtimeSettings(data, ref frameIndex),
                };

                return receiverSettings;
            }
            catch (System.Exception exception)
            {
                Log.Instance(typeof(GNSSPacketConverter)).Error(exception.Message, exception);
                throw;
            }
        }

        /// <summary>
        /// Converts raw packet data to a <see cref="RealtimeSettings"/> class.
        /// </summary>
        public virtual IRealtimeSettings ToRealtimeSettings(byte[] data)
        {
            CheckArgument(data);

            try
            {
                // Parsing from offset 0 means this payload holds realtime settings alone, with no
                // receiver-configuration length prefixes in front.
                var frameIndex = 0;

                return ToRealtimeSettings(data, ref frameIndex);
            }
            catch (System.Exception exception)
            {
                Log.Instance(typeof(GNSSPacketConverter)).Error(exception.Message, exception);
                throw;
            }
        }
        
        /// <summary>
        /// Converts raw packet data to a <see cref="RealtimeSettings"/> class.
        /// </summary>
        public virtual IRealtimeSettings ToRealtimeSettings(byte[] data, ref int frameIndex)
        {
            CheckArgument(data);

            try
            {
                // The first two bytes are the section mask. Each set bit means one optional
                // section follows the two RTC source bytes, in the fixed order Internet, OmniSTAR,
                // SBAS, ITRFEpoch.
                RealtimeSettingsMask settingsMask = (RealtimeSettingsMask)data.GetUInt16(ref frameIndex);
                // ToRTCSettings consumes exactly two bytes (source, then backup source) and throws
                // on any value it does not map, which ends this parse.
                RTCSettings rtcSettings = ToRTCSettings(data, ref frameIndex);
                RealtimeSettings realtimeSettings = new RealtimeSettings();
                // Source, BackupSource and RTCAgeLimit are copied into the RTCSettings that
                // RealtimeSettings already holds. Of these, ToRTCSettings fills only the two
                // source fields from the wire.
                realtimeSettings.RTCSettings.Source = rtcSettings.Source;
                realtimeSettings.RTCSettings.BackupSource = rtcSettings.BackupSource;
                realtimeSettings.RTCSettings.RTCAgeLimit = rtcSettings.RTCAgeLimit;

                // Each section test reads its section and then clears its bit, so whatever remains
                // afterwards is a bit with no section here. Example: mask 0x000A (Internet 2 |
                // SBAS 8) reads the Internet section, then the SBAS section, and ends at 0.
                if (RealtimeSettingsMask.RealtimeSettingsMask_Internet == ((RealtimeSettingsMask.RealtimeSettingsMask_Internet) & settingsMask))
                {
                    realtimeSettings.InternetSettings = ToInternetSettings(data, ref frameIndex);
                    settingsMask &= ~RealtimeSettingsMask.RealtimeSettingsMask_Internet;
                }

                // The OmniSTAR section starts wherever the Internet section ended. Its length
                // depends on the server type, so the two readers must agree byte for byte.
                if (RealtimeSettingsMask.RealtimeSettingsMask_OmniSTAR == ((RealtimeSettingsMask.RealtimeSettingsMask_OmniSTAR) & settingsMask))
                {
                    realtimeSettings.OmniSTARSettings = ToOmniSTARSettings(data, ref frameIndex);
                    settingsMask &= ~RealtimeSettingsMask.RealtimeSettingsMask_OmniSTAR;
                }

                if (RealtimeSettingsMask.RealtimeSettingsMask_SBAS == ((RealtimeSettingsMask.RealtimeSettingsMask_SBAS) & settingsMask))
                {
                    realtimeSettings.SBASSettings = ToSBASSettings(data, ref frameIndex);
                    settingsMask &= ~RealtimeSettingsMask.RealtimeSettingsMask_SBAS;
                }

                if (RealtimeSettingsMask.RealtimeSettingsMask_ITRFEpoch == ((RealtimeSettingsMask.RealtimeSettingsMask_ITRFEpoch) & settingsMask))
                {
                    realtimeSettings.ITRFEpochSettings = ToRTCSettingsITRFEpoch(data, ref frameIndex);
                    settingsMask &= ~RealtimeSettingsMask.RealtimeSettingsMask_ITRFEpoch;
                }

                // Value 1 and every bit above 16 have no name in RealtimeSettingsMask. A mask such
                // as 0x0003 therefore leaves 1 behind and fails this check, but only after the
                // known sections have been read.
                Assert((UInt16)RealtimeSettingsMask.RealtimeSettingsMask_None == (UInt16)settingsMask, "GNSSPacketConverter", "Invalid value: {0}", settingsMask);

                return realtimeSettings;
            }
            catch (System.Exception exception)
            {
                Log.Instance(typeof(GNSSPacketConverter)).Error(exception.Message, exception);
                throw;
            }
        }
        
        /// <summary>
        /// Converts raw packet data to a <see cref="RTCSettings"/> class.
        /// </summary>
        public virtual RTCSettings ToRTCSettings(byte[] data, ref int frameIndex)
        {
            CheckArgument(data);

            try
            {
                RTCSettings rtcSettings = new RTCSettings();

                // The source byte is translated case by case rather than cast. The two enums may
                // number their members differently; the wire side uses None 0, Unknown 1, Internet
                // 2, OmniSTAR 3, SBAS 4, OmniSTAR_and_Internet 5.
                var wireSourceType = (WireSourceType)data.GetByte(ref frameIndex);
                switch (wireSourceType)
                {
                    case WireSourceType.None: rtcSettings.Source = RTCSourceType.None; break;
                    case WireSourceType.Internet: rtcSettings.Source = RTCSourceType.Internet; break;
                    case WireSourceType.OmniSTAR: rtcSettings.Source = RTCSourceType.OmniSTAR; break;
                    case WireSourceType.SBAS: rtcSettings.Source = RTCSourceType.SBAS; break;
                    case WireSourceType.OmniSTAR_and_Internet: rtcSettings.Source = RTCSourceType.OmniSTAR_and_Internet; break;
                    // Unknown (1) is a defined wire value, but it is rejected like an out-of-range
                    // byte. The exception passes through the catch and aborts the whole parse.
                    case WireSourceType.Unknown:
                        throw new ArgumentOutOfRangeException("Unknown");
                    default:
                        throw new ArgumentOutOfRangeException(string.Format("Source value out of range: {0}", wireSourceType));
                };

                // The backup-source byte follows immediately. Only None (0) and SBAS (2) are
                // accepted; Unknown (1) and every other value throw.
                var wireBackupSourceType = (WireBackupSourceType)data.GetByte(ref frameIndex);
                switch (wireBackupSourceType)
                {
                    case WireBackupSourceType.None: rtcSettings.BackupSource = RTCBackupSourceType.None; break;
                    case WireBackupSourceType.SBAS: rtcSettings.BackupSource = RTCBackupSourceType.SBAS; break;
                    case WireBackupSourceType.Unknown:
                    default:
                        throw new ArgumentOutOfRangeException(string.Format("BackupSource value out of range: {0}", wireBackupSourceType));
                };

                return rtcSettings;

            }
            catch (System.Exception exception)
            {
                Log.Instance(typeof(GNSSPacketConverter)).Error(exception.Message, exception);
                throw;
            }
        }
        
        /// <summary>
        /// Converts raw packet data to a <see cref="RTCSettingsInternet"/> class.
        /// </summary>
        public virtual RTCSettingsInternet ToInternetSettings(byte[] data, ref int frameIndex)
        {
            CheckArgument(data);

            try
            {
                RTCSettingsInternet newSettings = new RTCSettingsInternet();

                // Server byte: 0 None, 1 Direct, 2 NTRIP, 3 RTX. Any other value throws before
                // anything further is read.
                var wireServerType = (WireInternetServerType)data.GetByte(ref frameIndex);
                switch (wireServerType)
                {
                    case WireInternetServerType.None: newSettings.Server = InternetServerType.None; break;
                    case WireInternetServerType.Direct: newSettings.Server = InternetServerType.Direct; break;
                    case WireInternetServerType.NTRIP: newSettings.Server = InternetServerType.NTRIP; break;
                    case WireInternetServerType.RTX: newSettings.Server = InternetServerType.RTX; break;
                    default:
                        throw new ArgumentOutOfRangeException(string.Format("InternetServerType value out of range: {0}", wireServerType));
                };

                // Source-base byte: 0 Auto, 1 SingleBase, 2 VRS.
                var wireSourceBase = (WireSourceBaseType)data.GetByte(ref frameIndex);
                // This default never survives. The switch below either replaces it or throws.
                newSettings.SourceBase = SourceBaseType.SingleBase;
                switch (wireSourceBase)
                {
                    case WireSourceBaseType.Auto: newSettings.SourceBase = SourceBaseType.Auto; break;
                    case WireSourceBaseType.SingleBase: newSettings.SourceBase = SourceBaseType.SingleBase; break;
                    case WireSourceBaseType.VRS: newSettings.SourceBase = SourceBaseType.VRS; break;
                    default:
                        throw new ArgumentOutOfRangeException(string.Format("SourceBaseType value out of range: {0}", wireSourceBase));
                };

                // Both properties are cleared first, so for RTX and None the result carries no URI
                // or NTRIP settings, whatever the constructor assigned.
                newSettings.Uri = null;
                newSettings.NTRIPSettings = null;
                // The server type decides whether more fields follow. This branching must match
                // the writer's switch on Server, or the cursor lands in the wrong place for the
                // next realtime section.
                switch (newSettings.Server)
                {
                    case InternetServerType.Direct:
                        // Direct: one two-byte-counted string holding the URI, which must parse as
                        // an absolute URI.
                        newSettings.Uri = new Uri(data.GetStringTwoByteCount(ref frameIndex));
                        break;

                    case InternetServerType.NTRIP:
                        // NTRIP: the URI string first, then the three NTRIP strings read by
                        // ToNTRIPSettings.
                        newSettings.Uri = new Uri(data.GetStringTwoByteCount(ref frameIndex));
                        newSettings.NTRIPSettings = ToNTRIPSettings(data, ref frameIndex);
                        break;

                    case InternetServerType.RTX:
                        // Nothing
                        break;

                    case InternetServerType.None:
                        // Nothing
                        break;
                }

                return newSettings;

            }
            catch (System.Exception exception)
            {
                Log.Instance(typeof(GNSSPacketConverter)).Error(exception.Message, exception);
                throw;
            }
        }
        
        /// <summary>
        /// Converts raw packet data to a <see cref="ISettingsNTRIP"/> class.
        /// </summary>
        public virtual ISettingsNTRIP ToNTRIPSettings(byte[] data, ref int frameIndex)
        {
            CheckArgument(data);

            try
            {
                ISettingsNTRIP newSettings = new SettingsNTRIP();

                // Three two-byte-counted strings follow: the source-table entry text (parsed by
                // NTRIPSourceTableEntry.FromString), then the user name, then the password. The
                // writer emits them in the same order.
                newSettings.SourceDetails = NTRIPSourceTableEntry.FromString(data.GetStringTwoByteCount(ref frameIndex));
                newSettings.Username = data.GetStringTwoByteCount(ref frameIndex);
                newSettings.Password = data.GetStringTwoByteCount(ref frameIndex);

                return newSettings;

            }
            catch (System.Exception exception)
            {
                Log.Instance(typeof(GNSSPacketConverter)).Error(exception.Message, exception);
                throw;
            }
        }
        
        /// <summary>
        /// Converts raw packet data to a <see cref="RTCSettingsOmniSTAR"/> class.
        /// </summary>
        public virtual RTCSettingsOmniSTAR ToOmniSTARSettings(byte[] data, ref int frameIndex)
        {
            CheckArgument(data);

            try
            {
                RTCSettingsOmniSTAR newSettings = new RTCSettingsOmniSTAR();

                // Both enum bytes are read first but interpreted only after the frequency and data
                // rate. The cursor has therefore moved past all of them (1 + 1 + 4 + 2 bytes)
                // before either enum check can throw.
                var wireServiceType = (WireOmniSTARServiceType)data.GetByte(ref frameIndex);
                var wireSatelliteType = (WireOmniSTARSatelliteType)data.GetByte(ref frameIndex);

                newSettings.FrequencyHz = data.GetUInt32(ref frameIndex);
                newSettings.DataRate = data.GetUInt16(ref frameIndex);
                // On read, only Off (0) and RTX (8) are accepted. Any other service byte throws,
                // including the AutoTrack through HPG2 values that ToOmniSTARServiceType can
                // write.
                if (wireServiceType == WireOmniSTARServiceType.Off)
                {
                    newSettings.Service = OmniSTARServiceType.Off;
                }
                else if (wireServiceType == WireOmniSTARServiceType.RTX)
                {
                    newSettings.Service = OmniSTARServiceType.RTX;
                }
                else
                {
                    throw new ArgumentOutOfRangeException(string.Format("OmniSTARServiceType value out of range: {0}", wireServiceType));
                }

                // Satellite byte: 0 AutoSelect, 1 Custom. Any other value throws.
                switch (wireSatelliteType)
                {
                    case WireOmniSTARSatelliteType.AutoSelect: newSettings.Satellite = OmniSTARSatelliteType.AutoSelect; break;
                    case WireOmniSTARSatelliteType.Custom: newSettings.Satellite = OmniSTARSatelliteType.Custom; break;
                    default:
                        throw new ArgumentOutOfRangeException(string.Format("OmniSTARSatelliteType value out of range: {0}", wireSatelliteType));
                };

                return newSettings;

            }
            catch (System.Exception exception)
            {
                Log.Instance(typeof(GNSSPacketConverter)).Error(exception.Message, exception);
                throw;
            }
        }
        
        /// <summary>
        /// Converts raw packet data to a <see cref="RTCSettingsSBAS"/> class.
        /// </summary>
        public virtual RTCSettingsSBAS ToSBASSettings(byte[] data, ref int frameIndex)
        {
            CheckArgument(data);

            try
            {
                RTCSettingsSBAS newSettings = new RTCSettingsSBAS();

                // The SBAS section is a single boolean.
                newSettings.AllowTestMode = data.GetBool(ref frameIndex);

                return newSettings;

            }
            catch (System.Exception exception)
            {
                Log.Instance(typeof(GNSSPacketConverter)).Error(exception.Message, exception);
                throw;
            }
        }
        
        /// <summary>
        /// Converts raw packet data to a <see cref="RTCSettingsITRFEpoch"/> class.
        /// </summary>
        public virtual RTCSettingsITRFEpoch ToRTCSettingsITRFEpoch(byte[] data, ref int frameIndex)
        {
            CheckArgument(data);

            try
            {
                RTCSettingsITRFEpoch newSettings = new RTCSettingsITRFEpoch();

                // Layout: frame-flag byte, 16-bit epoch, tectonic-plate byte, 16-bit apply flags.
                // The enum casts do no range check, so any byte value is accepted without error.
                newSettings.FrameFlag = (FrameFlagType)data.GetByte(ref frameIndex);
                newSettings.Epoch = data.GetInt16(ref frameIndex);
                newSettings.TectonicPlate = (TectonicPlateType)data.GetByte(ref frameIndex);
                newSettings.ApplyFlag = (ApplyFlagType)data.GetUInt16(ref frameIndex);

                return newSettings;
            }
            catch (System.Exception exception)
            {
                Log.Instance(typeof(GNSSPacketConverter)).Error(exception.Message, exception);
                throw;
            }
        }
        
        /// <summary>
        /// Converts raw packet data to an <see cref="InstallOptionRequest"/> class.
        /// </summary>
        public virtual InstallOptionRequest ToInstallOptionRequest(byte[] data)
        {
            CheckArgument(data);

            try
            {
                int frameIndex = 0;

                // The whole payload is one two-byte-counted string, passed unparsed to
                // InstallOptionRequest.
                return new InstallOptionRequest(data.GetStringTwoByteCount(ref frameIndex));
            }
            catch (System.Exception exception)
            {
                Log.Instance(typeof(GNSSPacketConverter)).Error(exception.Message, exception);
                throw;
            }
        }

        /// <summary>
        /// Converts the given identifier to an unframed packet.
        /// </summary>
        public virtual byte[] ToPacket(GNSSPacketID id)
        {
            try
            {
                // Builds a packet with no payload. It carries only the identifier as a 16-bit
                // value and the API version held by the base type.
                return PacketFramer.CreatePacket((UInt16)id, this._apiVersion);
            }
            catch (System.Exception exception)
            {
                Log.Instance(typeof(GNSSPacketConverter)).Error(exception.Message, exception);
                throw;
            }
        }

        /// <summary>
        /// Converts the given identifier and extra data to an unframed packet.
        /// </summary>
        public virtual byte[] ToPacket(GNSSPacketID id, byte[] data)
        {
            // Forwards to the UInt16 overload with the payload already assembled by the caller.
            // This is the shared exit for every typed ToPacket overload below.
            return ToPacket((UInt16)id, data);
        }

        /// <summary>
        /// Converts the given <see cref="UserPermissionRequest"/> object to an unframed packet.
        /// </summary>
        public virtual byte[] ToPacket(UserPermissionRequest userPermissionRequest)
        {
            CheckArgument(userPermissionRequest);

            try
            {
                using (MemoryStream mstream = new MemoryStream())
                {
                    // The payload is only the request's Identifier, written with the Write
                    // overload matching its type.
                    mstream.Write(userPermissionRequest.Identifier);

                    return ToPacket(GNSSPacketID.UserPermissionRequest, mstream.ToArray());
                }
            }
            catch (System.Exception exception)
            {
                Log.Instance(typeof(GNSSPacketConverter)).Error(exception.Message, exception);
                throw;
            }
        }

        /// <summary>
        /// Converts the given <see cref="ConnectedResponse"/> object to an unframed packet.
        /// </summary>
        public virtual byte[] ToPacket(ConnectedResponse dataObject)
        {
            CheckArgument(dataObject);

            try
            {
                using (MemoryStream mstream = new MemoryStream())
                {
                    // The body is written by the protected overload so that its field order is
                    // defined in one place.
                    ToPacket(mstream, dataObject);

                    return ToPacket(GNSSPacketID.Connected, mstream.ToArray());
                }
            }
            catch (System.Exception exception)
            {
                Log.Instance(typeof(GNSSPacketConverter)).Error(exception.Message, exception);
                throw;
            }
        }

        /// <summary>
        /// Converts the given <see cref="ConnectedResponse"/> object to a stream of raw data.
        /// </summary>
        protected void ToPacket(MemoryStream stream, ConnectedResponse dataObject)
        {
            CheckArguments(stream, dataObject);

            try
            {
                // Two two-byte-counted identity strings come first: device ID, then serial ID.
                stream.WriteTwoByteCount(dataObject.Info.DeviceID);
                stream.WriteTwoByteCount(dataObject.Info.SerialID);
                // When ReferenceVersion exists, the two version slots hold the reference version
                // and then the product version. Otherwise the product version moves into the first
                // slot and the second slot is an empty string. A reader must therefore check the
                // second slot to know what the first one holds.
                if (dataObject.Info.ReferenceVersion != null)
                {
                    stream.WriteTwoByteCount(dataObject.Info.ReferenceVersion.ToString());
                    stream.WriteTwoByteCount(dataObject.Info.ProductVersion.ToString());
                }
                else
                {
                    stream.WriteTwoByteCount(dataObject.Info.ProductVersion.ToString());
                    stream.WriteTwoByteCount(String.Empty);
                }
                // Six capability booleans follow in this fixed order. Adding or reordering one
                // changes the layout the client parses.
                stream.Write(dataObject.Capabilities.PowerLevelCapable);
                stream.Write(dataObject.Capabilities.HasInternalAntenna);
                stream.Write(dataObject.Capabilities.HasExternalAntenna);
                stream.Write(dataObject.Capabilities.MultiHzPositionsCapable);
                stream.Write(dataObject.Capabilities.RTXCapable);
                stream.Write(dataObject.Capabilities.RTXLBandCapable);
            }
            catch (System.Exception exception)
            {
                Log.Instance(typeof(GNSSPacketConverter)).Error(exception.Message, exception);
                throw;
            }
        }

        /// <summary>
        /// Converts the given <see cref="DisconnectedReason"/> enumeration to an unframed packet.
        /// </summary>
        public virtual byte[] ToPacket(DisconnectedReason reason)
        {
            try
            {
                using (MemoryStream mstream = new MemoryStream())
                {
                    // Each reason is translated rather than cast because the numbering differs. On
                    // the wire, ReceiverReset is 3 and ReceiverPowerDown is 4.
                    WireDisconnectedReason wireReason;
                    switch (reason)
                    {
                        case DisconnectedReason.Normal:
                            wireReason = WireDisconnectedReason.Normal;
                            break;

                        case DisconnectedReason.TimeoutOccurred:
                            wireReason = WireDisconnectedReason.TimeoutOccurred;
                            break;

                        case DisconnectedReason.ReceiverPowerDown:
                            wireReason = WireDisconnectedReason.ReceiverPowerDown;
                            break;

                        case DisconnectedReason.ReceiverReset:
                            wireReason = WireDisconnectedReason.ReceiverReset;
                            break;

                        case DisconnectedReason.Unknown:
                            wireReason = WireDisconnectedReason.Unknown;
                            break;

                        // An unmapped reason still produces a packet, carrying Unknown (0), while
                        // AssertFail reports the value.
                        default:
                            wireReason = WireDisconnectedReason.Unknown;
                            AssertFail("Invalid value: {0}", reason);
                            break;
                    }

                    // The payload is this one byte.
                    mstream.Write((byte)wireReason);

                    return ToPacket(GNSSPacketID.Disconnected, mstream.ToArray());
                }
            }
            catch (System.Exception exception)
            {
                Log.Instance(typeof(GNSSPacketConverter)).Error(exception.Message, exception);
                throw;
            }
        }

        /// <summary>
        /// Converts the given <see cref="UriConnectFailedReason"/> enumeration to an unframed packet.
        /// </summary>
        public virtual byte[] ToPacket(UriConnectFailedReason reason)
        {
            try
            {
                using (MemoryStream mstream = new MemoryStream())
                {
                    // The reason becomes one byte. Each case writes its wire number directly.
                    switch (reason)
                    {
                        case UriConnectFailedReason.BadUri:
                            mstream.Write((byte)WireUriConnectFailedReason.BadUri);
                            break;

                        case UriConnectFailedReason.FailedToConnect:
                            mstream.Write((byte)WireUriConnectFailedReason.FailedToConnect);
                            break;

                        case UriConnectFailedReason.FailedToOpen:
                            mstream.Write((byte)WireUriConnectFailedReason.FailedToOpen);
                            break;

                        case UriConnectFailedReason.Unknown:
                            mstream.Write((byte)WireUriConnectFailedReason.Unknown);
                            break;

                        case UriConnectFailedReason.TimeoutOccurred:
                            mstream.Write((byte)WireUriConnectFailedReason.TimeoutOccurred);
                            break;

                        // WireUriConnectFailedReason has no NotAuthorized member, so this reason
                        // goes out as Unknown (0).
                        case UriConnectFailedReason.NotAuthorized:
                            mstream.Write((byte)WireUriConnectFailedReason.Unknown);
                            break;

                        // Unlike the disconnect mapping, unmapped values fall back to Unknown
                        // without an assertion.
                        default:
                            mstream.Write((byte)WireUriConnectFailedReason.Unknown);
                            break;
                    }

                    return ToPacket(GNSSPacketID.ConnectFailed, mstream.ToArray());
                }
            }
            catch (System.Exception exception)
            {
                Log.Instance(typeof(GNSSPacketConverter)).Error(exception.Message, exception);
                throw;
            }
        }

        /// <summary>
        /// Converts the given <see cref="OperationOccurring"/> class to an unframed packet.
        /// </summary>
        public virtual byte[] ToPacket(OperationOccurring dataObject)
        {
            CheckArgument(dataObject);

            try
            {
                using (MemoryStream mstream = new MemoryStream())
                {
                    // Payload: the operation byte, then the IsOriginator flag.
                    ToOperationType(dataObject.Operation, mstream);
                    mstream.Write(dataObject.IsOriginator);

                    return ToPacket(GNSSPacketID.OperationOccurring, mstream.ToArray());
                }
            }
            catch (System.Exception exception)
            {
                Log.Instance(typeof(GNSSPacketConverter)).Error(exception.Message, exception);
                throw;
            }
        }

        /// <summary>
        /// Converts the given <see cref="OperationOccurred"/> class to an unframed packet.
        /// </summary>
        public virtual byte[] ToPacket(OperationOccurred dataObject)
        {
            CheckArgument(dataObject);

            try
            {
                using (MemoryStream mstream = new MemoryStream())
                {
                    // The payload starts like OperationOccurring, but the second field is
                    // Originator, written with the Write overload for its type.
                    ToOperationType(dataObject.Operation, mstream);
                    mstream.Write(dataObject.Originator);

                    return ToPacket(GNSSPacketID.OperationOccurred, mstream.ToArray());
                }
            }
            catch (System.Exception exception)
            {
                Log.Instance(typeof(GNSSPacketConverter)).Error(exception.Message, exception);
                throw;
            }
        }

        /// <summary>
        /// Converts the given <see cref="ConfigurationChanging"/> class to an unframed packet.
        /// </summary>
        public virtual byte[] ToPacket(ConfigurationChanging dataObject)
        {
            CheckArgument(dataObject);

            try
            {
                using (MemoryStream mstream = new MemoryStream())
                {
                    // The payload is the complete receiver configuration, including both
                    // length-prefixed blocks. ToReceiverConfiguration reads that same layout.
                    ToPacket(mstream, dataObject.Configuration);

                    return ToPacket(GNSSPacketID.ConfigurationChanging, mstream.ToArray());
                }
            }
            catch (System.Exception exception)
            {
                Log.Instance(typeof(GNSSPacketConverter)).Error(exception.Message, exception);
                throw;
            }
        }

        /// <summary>
        /// Converts the given <see cref="ReceiverConfiguration"/> class to a stream of raw data.
        /// </summary>
        public virtual void ToPacket(Stream stream, IReceiverConfiguration dataObject)
        {
            CheckArgument(dataObject);

            try
            {
                // Starts as None, so a PositionFrequency value with no case below goes out as 0
                // without any error.
                WirePositionFrequencyType positionFrequencyType = WirePositionFrequencyType.None;

                switch (dataObject.ReceiverSettings.PositionFrequency)
                {
                    case Brimeto.GalneNix.GNSS.System.GNSS.SendData.Types.PositionFrequencyType.None:
                        positionFrequencyType = WirePositionFrequencyType.None;
                        break;

                    case Brimeto.GalneNix.GNSS.System.GNSS.SendData.Types.PositionFrequencyType.OneHz:
                        positionFrequencyType = WirePositionFrequencyType.OneHz; 
                        break;

                    case Brimeto.GalneNix.GNSS.System.GNSS.SendData.Types.PositionFrequencyType.TwoHz:
                        positionFrequencyType = WirePositionFrequencyType.TwoHz; 
                        break;

                    case Brimeto.GalneNix.GNSS.System.GNSS.SendData.Types.PositionFrequencyType.FiveHz:
                        positionFrequencyType = WirePositionFrequencyType.FiveHz; 
                        break;

                    case Brimeto.GalneNix.GNSS.System.GNSS.SendData.Types.PositionFrequencyType.TenHz:
                        positionFrequencyType = WirePositionFrequencyType.TenHz;
                        break;
                }

                // Each block is built in its own MemoryStream first, so its length is known before
                // it is copied to the output stream.
                using (MemoryStream mstreamReceiverSettings = new MemoryStream())
                {
                    mstreamReceiverSettings.Write((byte)positionFrequencyType);

                    using (MemoryStream mstreamRTCSettings = new MemoryStream())
                    {
                        ToPacket(mstreamRTCSettings, dataObject.RealtimeSettings);

                        // The length is cast to byte, so a block must stay below 256 bytes for the
                        // prefix to equal its size. The receiver block here is always one byte, so
                        // its prefix is 1.
                        stream.Write((byte)mstreamReceiverSettings.Length);
                        stream.Write(mstreamReceiverSettings.ToArray());

                        // The realtime block gets the same one-byte length prefix.
                        // ToReceiverConfiguration reads this byte and then parses the block.
                        stream.Write((byte)mstreamRTCSettings.Length);
                        stream.Write(mstreamRTCSettings.ToArray());
                    }
                }
            }
            catch (System.Exception exception)
            {
                Log.Instance(typeof(GNSSPacketConverter)).Error(exception.Message, exception);
                throw;
            }
        }
        
        /// <summary>
        /// Converts the given <see cref="RealtimeSettings"/> class to a stream of raw data.
        /// </summary>
        public virtual void ToPacket(Stream stream, IRealtimeSettings dataObject)
        {
            try
            {
                // The mask is derived from which sections are non-null, so a section is sent
                // exactly when its object exists. Example: Internet and ITRFEpoch present give 2 |
                // 16 = 0x0012.
                RealtimeSettingsMask settingsMask = RealtimeSettingsMask.RealtimeSettingsMask_None;

                if (dataObject.InternetSettings != null)
                {
                    settingsMask |= RealtimeSettingsMask.RealtimeSettingsMask_Internet;
                }

                if (dataObject.OmniSTARSettings != null)
                {
                    settingsMask |= RealtimeSettingsMask.RealtimeSettingsMask_OmniSTAR;
                }

                if (dataObject.SBASSettings != null)
                {
                    settingsMask |= RealtimeSettingsMask.RealtimeSettingsMask_SBAS;
                }

                if (dataObject.ITRFEpochSettings != null)
                {
                    settingsMask |= RealtimeSettingsMask.RealtimeSettingsMask_ITRFEpoch;
                }

                // BitConverter.GetBytes follows the machine's byte order. On little-endian hosts
                // the low byte comes first, giving 0x12, 0x00 for the example.
                stream.Write(BitConverter.GetBytes((UInt16)settingsMask));

                // The two RTC source bytes always follow the mask, whatever it holds, because the
                // reader always calls ToRTCSettings.
                ToPacket(stream, dataObject.RTCSettings);

                // Sections are written in the order Internet, OmniSTAR, SBAS, ITRFEpoch, which is
                // the order ToRealtimeSettings reads them. Reordering either side breaks the
                // other.
                if (RealtimeSettingsMask.RealtimeSettingsMask_Internet == (RealtimeSettingsMask.RealtimeSettingsMask_Internet & settingsMask))
                {
                    ToPacket(stream, dataObject.InternetSettings);                    
                }

                if (RealtimeSettingsMask.RealtimeSettingsMask_OmniSTAR == (RealtimeSettingsMask.RealtimeSettingsMask_OmniSTAR & settingsMask))
                {
                    ToPacket(stream, dataObject.OmniSTARSettings);
                }

                if (RealtimeSettingsMask.RealtimeSettingsMask_SBAS == (RealtimeSettingsMask.RealtimeSettingsMask_SBAS & settingsMask))
                {
                    ToPacket(stream, dataObject.SBASSettings);                    
                }

                if (RealtimeSettingsMask.RealtimeSettingsMask_ITRFEpoch == (RealtimeSettingsMask.RealtimeSettingsMask_ITRFEpoch & settingsMask))
                {
                    ToPacket(stream, dataObject.ITRFEpochSettings);
                }
            }
            catch (System.Exception exception)
            {
                Log.Instance(typeof(GNSSPacketConverter)).Error(exception.Message, exception);
                throw;
            }
        }
        
        /// <summary>
        /// Converts the given <see cref="RTCSettings"/> class to the wire type.
        /// </summary>
        public virtual void ToPacket(Stream stream, IRTCSettings dataObject)
        {
            CheckArguments(stream, dataObject);
            
            try
            {
                // Source byte. A Source with no case here is written as None (0) without an
                // assertion.
                switch (dataObject.Source)
                {
                    case RTCSourceType.None:
                        stream.Write((byte)WireSourceType.None);
                        break;
                    case RTCSourceType.Internet:
                        stream.Write((byte)WireSourceType.Internet);
                        break;
                    case RTCSourceType.OmniSTAR:
                        stream.Write((byte)WireSourceType.OmniSTAR);
                        break;
                    case RTCSourceType.OmniSTAR_and_Internet:
                        stream.Write((byte)WireSourceType.OmniSTAR_and_Internet);
                        break;
                    case RTCSourceType.SBAS:
                        stream.Write((byte)WireSourceType.SBAS);
                        break;
                    default:
                        stream.Write((byte)WireSourceType.None);
                        break;
                };

                // Backup-source byte. Only None and SBAS have wire values; anything else is
                // written as None.
                switch (dataObject.BackupSource)
                {
                    case RTCBackupSourceType.None:
                        stream.Write((byte)WireBackupSourceType.None);
                        break;
                    case RTCBackupSourceType.SBAS:
                        stream.Write((byte)WireBackupSourceType.SBAS);
                        break;
                    default:
                        stream.Write((byte)WireBackupSourceType.None);
                        break;
                };
            }
            catch (System.Exception exception)
            {
                Log.Instance(typeof(GNSSPacketConverter)).Error(exception.Message, exception);
                throw;
            }
        }
        
        /// <summary>
        /// Converts the given <see cref="RTCSettingsInternet"/> class to the wire type.
        /// </summary>
        public virtual void ToPacket(Stream stream, IRTCSettingsInternet dataObject)
        {
            try
            {
                // The server byte comes from the helper that the Internet status packet also uses,
                // so both share one numbering.
                ToInternetServerType(stream, dataObject.Server);

                // Source-base byte. An unmapped value is written as Auto (0) and reported by
                // AssertFail.
                switch (dataObject.SourceBase)
                {
                    case SourceBaseType.Auto:
                        stream.Write((byte)WireSourceBaseType.Auto);
                        break;
                    case SourceBaseType.VRS:
                        stream.Write((byte)WireSourceBaseType.VRS);
                        break;
                    case SourceBaseType.SingleBase:
                        stream.Write((byte)WireSourceBaseType.SingleBase);
                        break;
                    default:
                        stream.Write((byte)WireSourceBaseType.Auto);
                        AssertFail("SourceBaseType value out of range: {0}", dataObject.SourceBase);
                        break;
                };

                // The trailing fields depend on Server and mirror ToInternetSettings: Direct adds
                // the URI, NTRIP adds the URI and the NTRIP strings, RTX and None add nothing. Uri
                // must be set for Direct and NTRIP, since its ToString is called.
                switch (dataObject.Server)
                {
                    case InternetServerType.Direct:
                        stream.WriteTwoByteCount(dataObject.Uri.ToString());
                        break;

                    case InternetServerType.NTRIP:
                        stream.WriteTwoByteCount(dataObject.Uri.ToString());
                        ToPacket(stream, dataObject.NTRIPSettings);
                        break;

                    case InternetServerType.RTX:
                        // Nothing
                        break;

                    case InternetServerType.None:
                        // Nothing
                        break;
                }
            }
            catch (System.Exception exception)
            {
                Log.Instance(typeof(GNSSPacketConverter)).Error(exception.Message, exception);
                throw;
            }
        }
        
        /// <summary>
        /// Converts the given <see cref="SettingsNTRIP"/> class to the wire type.
        /// </summary>
        public virtual void ToPacket(Stream stream, ISettingsNTRIP dataObject)
        {
            try
            {
                // Source details are serialized with NTRIPSourceTableEntry.ToString and read back
                // with FromString. The credentials follow as separate counted strings.
                stream.WriteTwoByteCount(NTRIPSourceTableEntry.ToString(dataObject.SourceDetails));
                stream.WriteTwoByteCount(dataObject.Username);
                stream.WriteTwoByteCount(dataObject.Password);
            }
            catch (System.Exception exception)
            {
                Log.Instance(typeof(GNSSPacketConverter)).Error(exception.Message, exception);
                throw;
            }
        }

        /// <summary>
        /// Converts the given <see cref="RTCSettingsOmniSTAR"/> class to the wire type.
        /// </summary>
        public virtual void ToPacket(Stream stream, IRTCSettingsOmniSTAR dataObject)
        {
            try
            {
                // The stream is cast to MemoryStream to fit the helper's parameter type. Passing
                // any other Stream type raises InvalidCastException, which is logged and rethrown.
                ToOmniSTARServiceType(dataObject.Service, (MemoryStream)stream);

                // Satellite byte after service. Unmapped values become AutoSelect (0) and are
                // reported by an assertion.
                switch (dataObject.Satellite)
                {
                    case OmniSTARSatelliteType.AutoSelect: 
                        stream.Write((byte)WireOmniSTARSatelliteType.AutoSelect);
                        break;
                    case OmniSTARSatelliteType.Custom: 
                        stream.Write((byte)WireOmniSTARSatelliteType.Custom);
                        break;
                    default:
                        stream.Write((byte)WireOmniSTARSatelliteType.AutoSelect);
                        AssertFail("OmniSTARSatelliteType value out of range: {0}", dataObject.Satellite);
                        break;
                };

                // Frequency then data rate, each as BitConverter bytes in machine byte order.
                // ToOmniSTARSettings reads them as a 32-bit value and then a 16-bit value after
                // the two enum bytes.
                stream.Write(BitConverter.GetBytes(dataObject.FrequencyHz));
                stream.Write(BitConverter.GetBytes(dataObject.DataRate));
            }
            catch (System.Exception exception)
            {
                Log.Instance(typeof(GNSSPacketConverter)).Error(exception.Message, exception);
                throw;
            }
        }
        
        /// <summary>
        /// Converts the given <see cref="RTCSettingsSBAS"/> class to the wire type.
        /// </summary>
        public virtual void ToPacket(Stream stream, IRTCSettingsSBAS dataObject)
        {
            try
            {
                // One boolean, matching ToSBASSettings.
                stream.Write(dataObject.AllowTestMode);
            }
            catch (System.Exception exception)
            {
                Log.Instance(typeof(GNSSPacketConverter)).Error(exception.Message, exception);
                throw;
            }
        }

        /// <summary>
        /// Converts the given <see cref="RTCSettingsITRFEpoch"/> class to the wire type.
        /// </summary>
        public virtual void ToPacket(Stream stream, IRTCSettingsITRFEpoch dataObject)
        {
            try
            {
                // Field order matches ToRTCSettingsITRFEpoch: frame-flag byte, epoch, plate byte,
                // 16-bit apply flags.
                stream.Write((byte)dataObject.FrameFlag);
                stream.Write(dataObject.Epoch);
                stream.Write((byte)dataObject.TectonicPlate);
                stream.Write((UInt16)dataObject.ApplyFlag);
            }
            catch (System.Exception exception)
            {
                Log.Instance(typeof(GNSSPacketConverter)).Error(exception.Message, exception);
                throw;
            }
        }

        /// <summary>
        /// Converts the given <see cref="IHardwareStatus"/> interface to an unframed packet.
        /// </summary>
        public virtual byte[] ToPacket(IHardwareStatus dataObject)
        {
            CheckArgument(dataObject);

            try
            {
                using (MemoryStream mstream = new MemoryStream())
                {
                    // Six fields in fixed order, each written with the Write overload for its
                    // property type, so field widths follow those types.
                    mstream.Write(dataObject.IsCharging);
                    mstream.Write(dataObject.PowerPercent);
                    mstream.Write(dataObject.BatteryLowPercent);
                    mstream.Write(dataObject.BatteryDeadPercent);
                    mstream.Write(dataObject.AntennaConnected);
                    mstream.Write(dataObject.ExternalAntenna);

                    return ToPacket(GNSSPacketID.HardwareStatusReceived, mstream.ToArray());
                }
            }
            catch (System.Exception exception)
            {
                Log.Instance(typeof(GNSSPacketConverter)).Error(exception.Message, exception);
                throw;
            }
        }

        /// <summary>
        /// Converts the given <see cref="IWeekTime"/> class to an unframed packet.
        /// </summary>
        public virtual byte[] ToPacket(IWeekTime dataObject)
        {
            CheckArgument(dataObject);

            try
            {
                using (MemoryStream mstream = new MemoryStream())
                {
                    // The payload is the GPS time triple written by ToPacket(Stream, GPSDateTime).
                    ToPacket(mstream, dataObject.DateTime);

                    return ToPacket(GNSSPacketID.WeekTimeReceived, mstream.ToArray());
                }
            }
            catch (System.Exception exception)
            {
                Log.Instance(typeof(GNSSPacketConverter)).Error(exception.Message, exception);
                throw;
            }
        }

        /// <summary>
        /// Converts the given <see cref="ITrackingState"/> class to an unframed packet.
        /// </summary>
        public virtual byte[] ToPacket(ITrackingState dataObject)
        {
            CheckArgument(dataObject);

            try
            {
                using (MemoryStream mstream = new MemoryStream())
                {
                    // The satellite count is one byte, so a count above 255 keeps only its low 8
                    // bits while every satellite is still written. Each satellite record has a
                    // variable length because of its band list.
                    mstream.Write((byte)dataObject.Count);
                    foreach (SatelliteDetails sv in dataObject)
                    {
                        ToPacket(mstream, sv);
                    }

                    return ToPacket(GNSSPacketID.TrackingStateReceived, mstream.ToArray());
                }
            }
            catch (System.Exception exception)
            {
                Log.Instance(typeof(GNSSPacketConverter)).Error(exception.Message, exception);
                throw;
            }
        }

        /// <summary>
        /// Converts the given <see cref="IPositionSolution"/> class to an unframed packet.
        /// </summary>
        public virtual byte[] ToPacket(IPositionSolution dataObject)
        {
            CheckArgument(dataObject);

            try
            {
                using (MemoryStream mstream = new MemoryStream())
                {
                    // Every position packet starts with the week time and a solution-mode byte,
                    // followed by a 16-bit flag word.
                    ToPacket(mstream, dataObject.WeekTime);
                    mstream.Write((byte)dataObject.SolutionMode);

                    // GetPositionSolutionFlags decides which optional sections follow. The flags
                    // are written before any section so the client knows which ones to parse.
                    PositionSolutionFlags flags = GetPositionSolutionFlags(dataObject);
                    mstream.Write((UInt16)flags);
                    // Sections are written in this order, which is not bit order: DOPInfo (32)
                    // comes before CEA (16). Example: flags 0x0061 write Position, then DOPInfo,
                    // then Augmentation.
                    if(PositionSolutionFlags.PositionValid == (flags & PositionSolutionFlags.PositionValid))
                    {
                        ToPacket(mstream, dataObject.Position);
                    }
                    if (PositionSolutionFlags.Velocity2DValid == (flags & PositionSolutionFlags.Velocity2DValid))
                    {
                        ToPacket(mstream, dataObject.Velocity2D);
                    }
                    if (PositionSolutionFlags.Velocity3DValid == (flags & PositionSolutionFlags.Velocity3DValid))
                    {
                        ToPacket(mstream, dataObject.Velocity3D);
                    }
                    if (PositionSolutionFlags.HeadingValid == (flags & PositionSolutionFlags.HeadingValid))
                    {
                        ToPacket(mstream, dataObject.Heading);
                    }
                    if (PositionSolutionFlags.DOPInfoValid == (flags & PositionSolutionFlags.DOPInfoValid))
                    {
                        ToPacket(mstream, dataObject.DOPInfo);
                    }
                    if (PositionSolutionFlags.CEAValid == (flags & PositionSolutionFlags.CEAValid))
                    {
                        ToPacket(mstream, dataObject.CEA);
                    }
                    if (PositionSolutionFlags.AugmentationValid == (flags & PositionSolutionFlags.AugmentationValid))
                    {
                        ToPacket(mstream, dataObject.Augmentation);
                    }
                    if (PositionSolutionFlags.SatellitesValid == (flags & PositionSolutionFlags.SatellitesValid))
                    {
                        ToPacket(mstream, dataObject.Satellites);
                    }

                    return ToPacket(GNSSPacketID.PositionSolutionReceived, mstream.ToArray());
                }
            }
            catch (System.Exception exception)
            {
                Log.Instance(typeof(GNSSPacketConverter)).Error(exception.Message, exception);
                throw;
            }
        }

        /// <summary>
        /// Converts the given <see cref="IRTCStatus"/> class to an unframed packet.
        /// </summary>
        public virtual byte[] ToPacket(IRTCStatus dataObject)
        {
            CheckArgument(dataObject);

            try
            {
                using (MemoryStream mstream = new MemoryStream())
                {
                    // The payload is only the RTC age, written with the Write overload for its
                    // type.
                    mstream.Write(dataObject.RTCAge);

                    return ToPacket(GNSSPacketID.RTCStatusReceived, mstream.ToArray());
                }
            }
            catch (System.Exception exception)
            {
                Log.Instance(typeof(GNSSPacketConverter)).Error(exception.Message, exception);
                throw;
            }
        }

        /// <summary>
        /// Converts the given <see cref="IRTCStatusInternet"/> class to an unframed packet.
        /// </summary>
        public virtual byte[] ToPacket(IRTCStatusInternet dataObject)
        {
            CheckArgument(dataObject);

            try
            {
                using (MemoryStream mstream = new MemoryStream())
                {
                    // Field order: server byte, connected flag, connection-error byte, bytes
                    // received, time connected.
                    ToInternetServerType(mstream, dataObject.ServerType);
                    mstream.Write(dataObject.IsConnected);
                    ToInternetConnectionError(dataObject, mstream);
                    mstream.Write(dataObject.BytesReceived);
                    mstream.Write(dataObject.TimeConnected);

                    return ToPacket(GNSSPacketID.InternetStatusReceived, mstream.ToArray());
                }
            }
            catch (System.Exception exception)
            {
                Log.Instance(typeof(GNSSPacketConverter)).Error(exception.Message, exception);
                throw;
            }
        }

        /// <summary>
        /// Converts the given <see cref="IRTCStatusSBAS.Satellites"/> class to an unframed packet.
        /// </summary>
        public virtual byte[] ToPacket(IRTCStatusSBAS dataObject)
        {
            CheckArgument(dataObject);

            try
            {
                using (MemoryStream mstream = new MemoryStream())
                {
                    // A null list is sent as a zero count, which looks the same as an empty list
                    // on the wire.
                    if (dataObject.Satellites == null)
                    {
                        mstream.Write((byte)0);
                    }
                    else
                    {
                        // The count is one byte. Each satellite uses the same record layout as the
                        // tracking-state packet.
                        mstream.Write((byte)dataObject.Satellites.Count);
                        foreach (SatelliteDetails satelliteDetail in dataObject.Satellites)
                        {
                            ToPacket(mstream, satelliteDetail);
                        }
                    }

                    return ToPacket(GNSSPacketID.SBASStatusReceived, mstream.ToArray());
                }
            }
            catch (System.Exception exception)
            {
                Log.Instance(typeof(GNSSPacketConverter)).Error(exception.Message, exception);
                throw;
            }
        }

        /// <summary>
        /// Converts the given <see cref="IRTCStatusOmniSTAR"/> class to an unframed packet.
        /// </summary>
        public virtual byte[] ToPacket(IRTCStatusOmniSTAR dataObject)
        {
            CheckArgument(dataObject);

            try
            {
                using (MemoryStream mstream = new MemoryStream())
                {
                    // The service byte comes from the shared helper, followed by the status byte.
                    ToOmniSTARServiceType(dataObject.Service, mstream);

                    switch (dataObject.Status)
                    {
                        case OmniSTARStatusType.None:
                            mstream.Write((byte)WireOmniSTARStatusType.None);
                            break;
                        case OmniSTARStatusType.Off:
                            mstream.Write((byte)WireOmniSTARStatusType.Off);
                            break;
                        case OmniSTARStatusType.Searching:
                            mstream.Write((byte)WireOmniSTARStatusType.Searching);
                            break;
                        case OmniSTARStatusType.Acquired:
                            mstream.Write((byte)WireOmniSTARStatusType.Acquired);
                            break;
                        // An unmapped status goes out as None (0) and is reported by an assertion.
                        default:
                            mstream.Write((byte)WireOmniSTARStatusType.None);
                            AssertFail("OmniSTARStatusType value out of range: {0}", dataObject.Status);
                            break;
                    };

                    // SVID is cast to byte, so only its low 8 bits survive if its type is wider.
                    mstream.Write((byte)dataObject.SVID);

                    // Frequency, data rate and SNR follow, each written with the Write overload
                    // for its type.
                    mstream.Write(dataObject.FrequencyHz);
                    mstream.Write(dataObject.DataRate);
                    mstream.Write(dataObject.SNR);

                    return ToPacket(GNSSPacketID.OmniSTARStatusReceived, mstream.ToArray());
                }
            }
            catch (System.Exception exception)
            {
                Log.Instance(typeof(GNSSPacketConverter)).Error(exception.Message, exception);
                throw;
            }
        }

        /// <summary>
        /// Converts the given <see cref="IRTCStatusITRFEpoch"/> class to an unframed packet.
        /// </summary>
        public virtual byte[] ToPacket(IRTCStatusITRFEpoch dataObject)
        {
            CheckArgument(dataObject);

            try
            {
                using (MemoryStream mstream = new MemoryStream())
                {
                    // Six fields in order. Unlike the ITRF-epoch settings writer, FrameFlag and
                    // TectonicPlate are written without a byte cast, so their width follows their
                    // property types.
                    mstream.Write(dataObject.FrameFlag);
                    mstream.Write(dataObject.Epoch);
                    mstream.Write(dataObject.TectonicPlate);
                    mstream.Write(dataObject.VelocityX);
                    mstream.Write(dataObject.VelocityY);
                    mstream.Write(dataObject.VelocityZ);

                    return ToPacket(GNSSPacketID.ITRFEpochStatusReceived, mstream.ToArray());
                }
            }
            catch (System.Exception exception)
            {
                Log.Instance(typeof(GNSSPacketConverter)).Error(exception.Message, exception);
                throw;
            }
        }

        /// <summary>
        /// Converts the given map of <see cref="IRTCStatusRTXSubscription"/> class to an unframed packet.
        /// </summary>
        public virtual byte[] ToPacket(ReadOnlyDictionary<RTXSubscriptionType, IRTCStatusRTXSubscription> dataObject)
        {
            CheckArgument(dataObject);

            try
            {
                using (MemoryStream mstream = new MemoryStream())
                {
                    // A count byte comes first, then one record per entry. The dictionary key is
                    // not written; the subscription type inside each value identifies the record,
                    // and the dictionary's enumeration order decides the record order.
                    mstream.Write((byte)dataObject.Count);
                    foreach (KeyValuePair<RTXSubscriptionType, IRTCStatusRTXSubscription> kvp in dataObject)
                    {
                        ToPacket(mstream, kvp.Value);
                    }

                    return ToPacket(GNSSPacketID.RTXSubscriptionStatusReceived, mstream.ToArray());
                }
            }
            catch (System.Exception exception)
            {
                Log.Instance(typeof(GNSSPacketConverter)).Error(exception.Message, exception);
                throw;
            }
        }

        /// <summary>
        /// Converts the given <see cref="GPSDateTime"/> class to a stream of raw data.
        /// </summary>
        public virtual void ToPacket(Stream stream, GPSDateTime dataObject)
        {
            CheckArguments(stream, dataObject);

            try
            {
                // Week, time of week in milliseconds, then UTC offset in seconds, each at the
                // width of its property type.
                stream.Write(dataObject.Week);
                stream.Write(dataObject.TimeOfWeekMS);
                stream.Write(dataObject.UTCOffsetSecs);
            }
            catch (System.Exception exception)
            {
                Log.Instance(typeof(GNSSPacketConverter)).Error(exception.Message, exception);
                throw;
            }
        }

        /// <summary>
        /// Converts the given <see cref="SVID"/> class to a stream of raw data.
        /// </summary>
        public virtual void ToPacket(Stream stream, SVID dataObject)
        {
            CheckArguments(stream, dataObject);

            try
            {
                // PRN first, then the constellation byte.
                stream.Write(dataObject.PRN);
                switch (dataObject.System)
                {
                    case GNSSType.Invalid: stream.Write((byte)WireGNSSType.Invalid); break;
                    case GNSSType.GPS: stream.Write((byte)WireGNSSType.GPS); break;
                    case GNSSType.SBAS: stream.Write((byte)WireGNSSType.SBAS); break;
                    case GNSSType.GLONASS: stream.Write((byte)WireGNSSType.GLONASS); break;
                    case GNSSType.Galileo: stream.Write((byte)WireGNSSType.Galileo); break;
                    case GNSSType.QZSS: stream.Write((byte)WireGNSSType.QZSS); break;
                    case GNSSType.BeiDou: stream.Write((byte)WireGNSSType.BeiDou); break;
                    case GNSSType.OmniSTAR: stream.Write((byte)WireGNSSType.OmniSTAR); break;
                    // An unmapped system is written as its raw enum number cast to byte. Most
                    // other helpers here fall back to a fixed wire value instead.
                    default:
                        stream.Write((byte)dataObject.System);
                        AssertFail("GNSSType value out of range: {0}", dataObject.System);
                        break;
                };
            }
            catch (System.Exception exception)
            {
                Log.Instance(typeof(GNSSPacketConverter)).Error(exception.Message, exception);
                throw;
            }
        }

        /// <summary>
        /// Converts the given <see cref="SVBandDetails"/> class to a stream of raw data.
        /// </summary>
        public virtual void ToPacket(Stream stream, KeyValuePair<SVBandType, SVBandDetails> dataObject)
        {
            CheckArguments(stream, dataObject);

            try
            {
                // The band byte comes first, followed by SNR and the two tracking flags.
                switch (dataObject.Key)
                {
                    case SVBandType.None: stream.Write((byte)WireSVBandType.None); break;
                    case SVBandType.L1: stream.Write((byte)WireSVBandType.L1); break;
                    case SVBandType.L2: stream.Write((byte)WireSVBandType.L2); break;
                    case SVBandType.L5: stream.Write((byte)WireSVBandType.L5); break;
                    case SVBandType.G1: stream.Write((byte)WireSVBandType.G1); break;
                    case SVBandType.G2: stream.Write((byte)WireSVBandType.G2); break;
                    case SVBandType.G3: stream.Write((byte)WireSVBandType.G3); break;
                    case SVBandType.E1: stream.Write((byte)WireSVBandType.E1); break;
                    case SVBandType.E5A: stream.Write((byte)WireSVBandType.E5A); break;
                    case SVBandType.E5B: stream.Write((byte)WireSVBandType.E5B); break;
                    case SVBandType.E5AB: stream.Write((byte)WireSVBandType.E5AB); break;
                    case SVBandType.E6: stream.Write((byte)WireSVBandType.E6); break;
                    case SVBandType.B1: stream.Write((byte)WireSVBandType.B1); break;
                    case SVBandType.B2: stream.Write((byte)WireSVBandType.B2); break;
                    case SVBandType.B3: stream.Write((byte)WireSVBandType.B3); break;
                    default:
                        stream.Write((byte)WireSVBandType.None);
                        AssertFail("SVBandType value out of range: {0}", dataObject.Key);
                        break;
                };

                stream.Write(dataObject.Value.SNR);
                stream.Write(dataObject.Value.IsTracking);
                stream.Write(dataObject.Value.IsTrackingAtBase);
            }
            catch (System.Exception exception)
            {
                Log.Instance(typeof(GNSSPacketConverter)).Error(exception.Message, exception);
                throw;
            }
        }

        /// <summary>
        /// Converts the given <see cref="SatelliteDetails"/> class to a stream of raw data.
        /// </summary>
        public virtual void ToPacket(Stream stream, SatelliteDetails dataObject)
        {
            CheckArguments(stream, dataObject);

            try
            {
                // Record layout: SVID (PRN plus system byte), band count, band entries, elevation,
                // azimuth, then four status flags.
                ToPacket(stream, dataObject.ID);

                if (dataObject.Bands != null)
                {
                    // The count is written as an int, and so is the literal 0 in the null branch,
                    // so both branches give the count field the same width. A null Bands looks the
                    // same as an empty one on the wire.
                    stream.Write(dataObject.Bands.Count);
                    foreach (KeyValuePair<SVBandType, SVBandDetails> kvp in dataObject.Bands)
                    {
                        ToPacket(stream, kvp);
                    }
                }
                else
                {
                    stream.Write(0);
                }

                stream.Write(dataObject.Elevation);
                stream.Write(dataObject.Azimuth);
                stream.Write(dataObject.IsTracked);
                stream.Write(dataObject.IsDisabled);
                stream.Write(dataObject.IsUnhealthy);
                stream.Write(dataObject.IsUsed);
            }
            catch (System.Exception exception)
            {
                Log.Instance(typeof(GNSSPacketConverter)).Error(exception.Message, exception);
                throw;
            }
        }

        /// <summary>
        /// Converts the given <see cref="SVID"/> array to a stream of raw data.
        /// </summary>
        public virtual void ToPacket(Stream stream, SVID[] dataObject)
        {
            CheckArguments(stream, dataObject);

            try
            {
                // A one-byte count, then each SVID in array order.
                stream.Write((byte)dataObject.Length);
                foreach (SVID svid in dataObject)
                {
                    ToPacket(stream, svid);
                }
            }
            catch (System.Exception exception)
            {
                Log.Instance(typeof(GNSSPacketConverter)).Error(exception.Message, exception);
                throw;
            }
        }
        
        /// <summary>
        /// Converts the given <see cref="Position3D"/> class to a stream of raw data.
        /// </summary>
        public virtual void ToPacket(Stream stream, Position3D dataObject)
        {
            try
            {
                // Latitude, longitude and altitude, followed by the AltitudeIsHAE flag.
                stream.Write(dataObject.Latitude);
                stream.Write(dataObject.Longitude);
                stream.Write(dataObject.Altitude);
                stream.Write(dataObject.AltitudeIsHAE);
            }
            catch (System.Exception exception)
            {
                Log.Instance(typeof(GNSSPacketConverter)).Error(exception.Message, exception);
                throw;
            }
        }

        /// <summary>
        /// Converts the given <see cref="Axis2D"/> structure to a stream of raw data.
        /// </summary>
        public virtual void ToPacket(Stream stream, Axis2D dataObject)
        {
            try
            {
                // Horizontal first, then vertical.
                stream.Write(dataObject.Horizontal);
                stream.Write(dataObject.Vertical);
            }
            catch (System.Exception exception)
            {
                Log.Instance(typeof(GNSSPacketConverter)).Error(exception.Message, exception);
                throw;
            }
        }

        /// <summary>
        /// Converts the given <see cref="Axis3D"/> structure to a stream of raw data.
        /// </summary>
        public virtual void ToPacket(Stream stream, Axis3D dataObject)
        {
            try
            {
                // Components in North, East, Up order.
                stream.Write(dataObject.North);
                stream.Write(dataObject.East);
                stream.Write(dataObject.Up);
            }
            catch (System.Exception exception)
            {
                Log.Instance(typeof(GNSSPacketConverter)).Error(exception.Message, exception);
                throw;
            }
        }

        /// <summary>
        /// Converts the given <see cref="Heading"/> class to a stream of raw data.
        /// </summary>
        public virtual void ToPacket(Stream stream, Heading dataObject)
        {
            try
            {
                // Locked first, then Unlocked.
                stream.Write(dataObject.Locked);
                stream.Write(dataObject.Unlocked);
            }
            catch (System.Exception exception)
            {
                Log.Instance(typeof(GNSSPacketConverter)).Error(exception.Message, exception);
                throw;
            }
        }
        
        /// <summary>
        /// Converts the given <see cref="DOPInfo"/> class to a stream of raw data.
        /// </summary>
        public virtual void ToPacket(Stream stream, DOPInfo dataObject)
        {
            try
            {
                // DOP values in PDOP, HDOP, VDOP, TDOP order.
                stream.Write(dataObject.PDOP);
                stream.Write(dataObject.HDOP);
                stream.Write(dataObject.VDOP);
                stream.Write(dataObject.TDOP);
            }
            catch (System.Exception exception)
            {
                Log.Instance(typeof(GNSSPacketConverter)).Error(exception.Message, exception);
                throw;
            }
        }

        /// <summary>
        /// Converts the given <see cref="Augmentation"/> class to a stream of raw data.
        /// </summary>
        public virtual void ToPacket(Stream stream, Augmentation dataObject)
        {
            try
            {
                // The augmentation record is six single bytes: solution, engine, source,
                // occupation, frequency mask and RTX type.
                switch(dataObject.Solution)
                {
                    case Brimeto.GalneNix.GNSS.Core.Data.Augmentation.SolutionType.Uncorrected: 
                        stream.Write((byte)WireAugmentationSolutionType.Uncorrected); 
                        break;

                    case Brimeto.GalneNix.GNSS.Core.Data.Augmentation.SolutionType.Unknown: 
                        stream.Write((byte)WireAugmentationSolutionType.Unknown); 
                        break;

                    case Brimeto.GalneNix.GNSS.Core.Data.Augmentation.SolutionType.CodeCorrected:
                        stream.Write((byte)WireAugmentationSolutionType.CodeCorrected); 
                        break;

                    case Brimeto.GalneNix.GNSS.Core.Data.Augmentation.SolutionType.CarrierFloat: 
                        stream.Write((byte)WireAugmentationSolutionType.CarrierFloat); 
                        break;

                    case Brimeto.GalneNix.GNSS.Core.Data.Augmentation.SolutionType.CarrierFixed: 
                        stream.Write((byte)WireAugmentationSolutionType.CarrierFixed); 
                        break;

                    default:
                        stream.Write((byte)WireAugmentationSolutionType.Unknown);
                        AssertFail("Solution value out of range: {0}", dataObject.Solution);
                        break;
                }

                switch (dataObject.Engine)
                {
                    case Brimeto.GalneNix.GNSS.Core.Data.Augmentation.EngineType.None:
                        stream.Write((byte)WireAugmentationEngineType.None);
                        break;

                    case Brimeto.GalneNix.GNSS.Core.Data.Augmentation.EngineType.Unknown:
                        stream.Write((byte)WireAugmentationEngineType.Unknown);
                        break;

                    case Brimeto.GalneNix.GNSS.Core.Data.Augmentation.EngineType.RTX:
                        stream.Write((byte)WireAugmentationEngineType.RTX);
                        break;

                    case Brimeto.GalneNix.GNSS.Core.Data.Augmentation.EngineType.SBAS:
                        stream.Write((byte)WireAugmentationEngineType.SBAS);
                        break;

                    case Brimeto.GalneNix.GNSS.Core.Data.Augmentation.EngineType.RTK:
                        stream.Write((byte)WireAugmentationEngineType.RTK);
                        break;

                    // These two engines have no wire value. They go out as Unknown and are logged
                    // as a warning using the Resources.UnreachableCode format, rather than
                    // asserting.
                    case Brimeto.GalneNix.GNSS.Core.Data.Augmentation.EngineType.BlackwingWARTK:
                    case Brimeto.GalneNix.GNSS.Core.Data.Augmentation.EngineType.RawDataRelay:
                        stream.Write((byte)WireAugmentationEngineType.Unknown);
                        Log.Instance(this).WarnFormat(Resources.UnreachableCode, dataObject.Engine);
                        break;

                    default:
                        stream.Write((byte)WireAugmentationEngineType.Unknown);
                        AssertFail("AugmentationEngineType value out of range: {0}", dataObject.Engine);
                        break;
                }

                switch (dataObject.Source)
                {
                    case Brimeto.GalneNix.GNSS.Core.Data.Augmentation.SourceType.None:
                        stream.Write((byte)WireAugmentationSourceType.None);
                        break;

                    case Brimeto.GalneNix.GNSS.Core.Data.Augmentation.SourceType.Unknown:
                        stream.Write((byte)WireAugmentationSourceType.Unknown);
                        break;

                    case Brimeto.GalneNix.GNSS.Core.Data.Augmentation.SourceType.SBAS:
                        stream.Write((byte)WireAugmentationSourceType.SBAS);
                        break;

                    case Brimeto.GalneNix.GNSS.Core.Data.Augmentation.SourceType.Internet:
                        stream.Write((byte)WireAugmentationSourceType.Internet);
                        break;

                    // Reference shares the default path and goes out as Unknown (1) without an
                    // assertion. WireAugmentationSourceType.OmniSTAR (4) is never produced here.
                    case Brimeto.GalneNix.GNSS.Core.Data.Augmentation.SourceType.Reference:
                    default:
                        stream.Write((byte)WireAugmentationSourceType.Unknown);                        
                        break;
                }

                switch (dataObject.Occupation)
                {
                    case Brimeto.GalneNix.GNSS.Core.Data.Augmentation.OccupationType.None:
                        stream.Write((byte)WireAugmentationOccupationType.None);
                        break;

                    case Brimeto.GalneNix.GNSS.Core.Data.Augmentation.OccupationType.Unknown:
                        stream.Write((byte)WireAugmentationOccupationType.Unknown);
                        break;

                    case Brimeto.GalneNix.GNSS.Core.Data.Augmentation.OccupationType.Static:
                        stream.Write((byte)WireAugmentationOccupationType.Static);
                        break;

                    case Brimeto.GalneNix.GNSS.Core.Data.Augmentation.OccupationType.Kinematic:
                        stream.Write((byte)WireAugmentationOccupationType.Kinematic);
                        break;

                    default:
                        stream.Write((byte)WireAugmentationOccupationType.Unknown);
                        AssertFail("Occupation value out of range: {0}", dataObject.Occupation);
                        break;
                }

                // The frequency flag set is rebuilt bit by bit into the wire byte, so any library
                // bit without a wire counterpart is dropped.
                Brimeto.GalneNix.GNSS.Core.Data.Augmentation.FrequencyType frequency = dataObject.Frequency;
                byte wireFrequency = (byte)WireAugmentationFrequencyType.None;
                if (Brimeto.GalneNix.GNSS.Core.Data.Augmentation.FrequencyType.L1 == (frequency & Brimeto.GalneNix.GNSS.Core.Data.Augmentation.FrequencyType.L1))
                {
                    wireFrequency |= (byte)WireAugmentationFrequencyType.L1;
                }
                if (Brimeto.GalneNix.GNSS.Core.Data.Augmentation.FrequencyType.L2 == (frequency & Brimeto.GalneNix.GNSS.Core.Data.Augmentation.FrequencyType.L2))
                {
                    wireFrequency |= (byte)WireAugmentationFrequencyType.L2;
                }
                // Unknown overrides any L1 or L2 bits: L1 | L2 gives 3, but L1 | Unknown gives
                // 128, not 129.
                if (Brimeto.GalneNix.GNSS.Core.Data.Augmentation.FrequencyType.Unknown == (frequency & Brimeto.GalneNix.GNSS.Core.Data.Augmentation.FrequencyType.Unknown))
                {
                    wireFrequency = (byte)WireAugmentationFrequencyType.Unknown;
                }

                stream.Write(wireFrequency);

                // The RTX type byte closes the record.
                ToAugmentationRTXType(stream, dataObject.RTX);
            }
            catch (System.Exception exception)
            {
                Log.Instance(typeof(GNSSPacketConverter)).Error(exception.Message, exception);
                throw;
            }
        }

        /// <summary>
        /// Converts the given <see cref="IRTCStatusRTXSubscription"/> class to a stream of raw data.
        /// </summary>
        public virtual void ToPacket(Stream stream, IRTCStatusRTXSubscription dataObject)
        {
            CheckArguments(stream, dataObject);

            try
            {
                // The type byte comes first, then the start and end dates as Ticks values: 64-bit
                // counts of 100-nanosecond intervals.
                ToRTXSubscriptionType(stream, dataObject.Type);
                stream.Write(dataObject.StartDate.Ticks);
                stream.Write(dataObject.EndDate.Ticks);
            }
            catch (System.Exception exception)
            {
                Log.Instance(typeof(GNSSPacketConverter)).Error(exception.Message, exception);
                throw;
            }
        }

        /// <summary>
        /// Converts the given <see cref="Augmentation.RTXType"/> enumeration to a stream of raw data.
        /// </summary>
        protected virtual void ToAugmentationRTXType(Stream stream, Augmentation.RTXType type)
        {
            try
            {
                // The RTX type uses WireAugmentationRTXType numbers, which differ from
                // WireRTXSubscriptionType. For example, RangePoint is 4 here but 3 as a
                // subscription type.
                switch (type)
                {
                    case Brimeto.GalneNix.GNSS.Core.Data.Augmentation.RTXType.None:
                        stream.Write((byte)WireAugmentationRTXType.None);
                        break;
                    case Brimeto.GalneNix.GNSS.Core.Data.Augmentation.RTXType.xFill:
                        stream.Write((byte)WireAugmentationRTXType.xFill);
                        break;
                    case Brimeto.GalneNix.GNSS.Core.Data.Augmentation.RTXType.CenterPoint:
                        stream.Write((byte)WireAugmentationRTXType.CenterPoint);
                        break;
                    case Brimeto.GalneNix.GNSS.Core.Data.Augmentation.RTXType.FieldPoint:
                        stream.Write((byte)WireAugmentationRTXType.FieldPoint);
                        break;
                    case Brimeto.GalneNix.GNSS.Core.Data.Augmentation.RTXType.GVBS:
                        stream.Write((byte)WireAugmentationRTXType.GVBS);
                        break;
                    case Brimeto.GalneNix.GNSS.Core.Data.Augmentation.RTXType.RangePoint:
                        stream.Write((byte)WireAugmentationRTXType.RangePoint);
                        break;
                    case Brimeto.GalneNix.GNSS.Core.Data.Augmentation.RTXType.ViewPoint:
                        stream.Write((byte)WireAugmentationRTXType.ViewPoint);
                        break;
                    // Unmapped values go out as None (0) and are reported by an assertion.
                    default:
                        stream.Write((byte)WireAugmentationRTXType.None);
                        AssertFail("RTXType value out of range: {0}", type);
                        break;
                }
            }
            catch (System.Exception exception)
            {
                Log.Instance(typeof(GNSSPacketConverter)).Error(exception.Message, exception);
                throw;
            }
        }

        /// <summary>
        /// Converts the given <see cref="RTXSubscriptionType"/> class to a stream of raw data.
        /// </summary>
        protected virtual void ToRTXSubscriptionType(Stream stream, RTXSubscriptionType type)
        {
            try
            {
                // Values come from WireRTXSubscriptionType, which has no xFill or GVBS member.
                switch (type)
                {
                    case RTXSubscriptionType.None: 
                        stream.Write((byte)WireRTXSubscriptionType.None); 
                        break;
                    case RTXSubscriptionType.CenterPointFastInit: 
                        stream.Write((byte)WireRTXSubscriptionType.CenterPointFastInit); 
                        break;
                    case RTXSubscriptionType.CenterPoint: 
                        stream.Write((byte)WireRTXSubscriptionType.CenterPoint); 
                        break;
                    case RTXSubscriptionType.xFill:
                        break;
                    case RTXSubscriptionType.RangePoint: 
                        stream.Write((byte)WireRTXSubscriptionType.RangePoint); 
                        break;
                    case RTXSubscriptionType.FieldPoint: 
                        stream.Write((byte)WireRTXSubscriptionType.FieldPoint); 
                        break;
                    case RTXSubscriptionType.ViewPoint: 
                        stream.Write((byte)WireRTXSubscriptionType.ViewPoint); 
                        break;
                    // The fallback byte is taken from WireAugmentationRTXType.None. Both None
                    // members are 0, so the byte sent is 0 either way.
                    default:
                        stream.Write((byte)WireAugmentationRTXType.None);
                        AssertFail("RTXSubscriptionType value out of range: {0}", type);
                        break;
                }
            }
            catch (System.Exception exception)
            {
                Log.Instance(typeof(GNSSPacketConverter)).Error(exception.Message, exception);
                throw;
            }
        }

        /// <summary>
        /// Writes the operation byte for the two operation packets. An unmapped operation goes out
        /// as None (0) without an assertion.
        /// </summary>
        protected virtual void ToOperationType(IReceiverOperation operation, MemoryStream stream)
        {
            try
            {
                switch(operation.Operation)
                {
                    case ReceiverOperationType.None: 
                        stream.Write((byte)WireReceiverOperationType.None); 
                        break;

                    case ReceiverOperationType.InstallOption: 
                        stream.Write((byte)WireReceiverOperationType.InstallOption); 
                        break;

                    case ReceiverOperationType.Reset: 
                        stream.Write((byte)WireReceiverOperationType.Reset); 
                        break;

                    case ReceiverOperationType.PowerDown: 
                        stream.Write((byte)WireReceiverOperationType.PowerDown); 
                        break;

                    default:
                        stream.Write((byte)WireReceiverOperationType.None);
                        break;
                }
            }
            catch (System.Exception exception)
            {
                Log.Instance(typeof(GNSSPacketConverter)).Error(exception.Message, exception);
                throw;
            }
        }

        /// <summary>
        /// Shared by the Internet settings writer and the Internet status packet, so both use one
        /// server numbering: None 0, Direct 1, NTRIP 2, RTX 3.
        /// </summary>
        protected virtual void ToInternetServerType(Stream stream, InternetServerType server)
        {
            try
            {
                switch (server)
                {
                    case InternetServerType.None:
                        stream.Write((byte)WireInternetServerType.None);
                        break;
                    case InternetServerType.Direct:
                        stream.Write((byte)WireInternetServerType.Direct);
                        break;
                    case InternetServerType.NTRIP:
                        stream.Write((byte)WireInternetServerType.NTRIP);
                        break;
                    case InternetServerType.RTX:
                        stream.Write((byte)WireInternetServerType.RTX);
                        break;
                    default:
                        stream.Write((byte)WireInternetServerType.None);
                        AssertFail("InternetServerType value out of range: {0}", server);
                        break;
                };
            }
            catch (System.Exception exception)
            {
                Log.Instance(typeof(GNSSPacketConverter)).Error(exception.Message, exception);
                throw;
            }
        }

        /// <summary>
        /// Writes the connection-error byte for the Internet status packet. The wire member is
        /// spelled NotAuthorised; unmapped errors go out as None with an assertion.
        /// </summary>
        protected virtual void ToInternetConnectionError(IRTCStatusInternet dataObject, MemoryStream stream)
        {
            try
            {
                switch (dataObject.ConnectionError)
                {
                    case InternetConnectionError.None:
                        stream.Write((byte)WireInternetConnectionErrorType.None);
                        break;
                    case InternetConnectionError.NotAuthorized:
                        stream.Write((byte)WireInternetConnectionErrorType.NotAuthorised);
                        break;
                    case InternetConnectionError.InvalidSettings:
                        stream.Write((byte)WireInternetConnectionErrorType.InvalidSettings);
                        break;
                    case InternetConnectionError.CannotOpenConnection:
                        stream.Write((byte)WireInternetConnectionErrorType.CannotOpenConnection);
                        break;
                    case InternetConnectionError.ServerNotResponding:
                        stream.Write((byte)WireInternetConnectionErrorType.ServerNotResponding);
                        break;
                    case InternetConnectionError.NoNetworkAvailable:
                        stream.Write((byte)WireInternetConnectionErrorType.NoNetworkAvailable);
                        break;
                    case InternetConnectionError.ConnectionDropped:
                        stream.Write((byte)WireInternetConnectionErrorType.ConnectionDropped);
                        break;
                    case InternetConnectionError.WaitingForPosition:
                        stream.Write((byte)WireInternetConnectionErrorType.WaitingForPosition);
                        break;
                    default:
                        stream.Write((byte)WireInternetConnectionErrorType.None);
                        AssertFail("InternetConnectionError value out of range: {0}", dataObject.ConnectionError);
                        break;
                };
            }
            catch (System.Exception exception)
            {
                Log.Instance(typeof(GNSSPacketConverter)).Error(exception.Message, exception);
                throw;
            }
        }

        /// <summary>
        /// Writes any of the nine service values and is used by both the OmniSTAR settings writer
        /// and the status writer. On read, ToOmniSTARSettings accepts only Off and RTX.
        /// </summary>
        protected virtual void ToOmniSTARServiceType(OmniSTARServiceType service, MemoryStream stream)
        {
            try
            {
                switch (service)
                {
                    case OmniSTARServiceType.Off:
                        stream.Write((byte)WireOmniSTARServiceType.Off);
                        break;
                    case OmniSTARServiceType.AutoTrack:
                        stream.Write((byte)WireOmniSTARServiceType.AutoTrack);
                        break;
                    case OmniSTARServiceType.VBS:
                        stream.Write((byte)WireOmniSTARServiceType.VBS);
                        break;
                    case OmniSTARServiceType.XP:
                        stream.Write((byte)WireOmniSTARServiceType.XP);
                        break;
                    case OmniSTARServiceType.HP:
                        stream.Write((byte)WireOmniSTARServiceType.HP);
                        break;
                    case OmniSTARServiceType.HPXP:
                        stream.Write((byte)WireOmniSTARServiceType.HPXP);
                        break;
                    case OmniSTARServiceType.G2:
                        stream.Write((byte)WireOmniSTARServiceType.G2);
                        break;
                    case OmniSTARServiceType.HPG2:
                        stream.Write((byte)WireOmniSTARServiceType.HPG2);
                        break;
                    case OmniSTARServiceType.RTX:
                        stream.Write((byte)WireOmniSTARServiceType.RTX);
                        break;
                    default:
                        stream.Write((byte)WireOmniSTARServiceType.Off);
                        AssertFail("OmniSTARServiceType value out of range: {0}", service);
                        break;
                };
            }
            catch (System.Exception exception)
            {
                Log.Instance(typeof(GNSSPacketConverter)).Error(exception.Message, exception);
                throw;
            }
        }

        /// <summary>
        /// Flag word for the optional sections of a position-solution packet, one bit per section,
        /// sent as UInt16.
        /// </summary>
        [Flags]
        protected enum PositionSolutionFlags : ushort
        {
            PositionValid = 1,
            Velocity2DValid = 2,
            Velocity3DValid = 4,
            HeadingValid = 8,
            CEAValid = 16,
            DOPInfoValid = 32,
            AugmentationValid = 64,
            SatellitesValid = 128,
        }

        /// <summary>
        /// Bits of the realtime-settings mask. Value 1 is unassigned, so the reader's final check
        /// fails if it is ever set.
        /// </summary>
        [Flags]
        protected enum RealtimeSettingsMask : ushort
        {
            RealtimeSettingsMask_None = 0,
            RealtimeSettingsMask_Internet = 2,
            RealtimeSettingsMask_OmniSTAR = 4,
            RealtimeSettingsMask_SBAS = 8,
            RealtimeSettingsMask_ITRFEpoch = 16,
        }

        /// <summary>
        /// In the Wire enums each number is the byte the client receives, so existing members must
        /// keep their numbers. OmniSTAR and WARTK here are never produced by the augmentation
        /// writer.
        /// </summary>
        protected enum WireAugmentationEngineType
        {
            None = 0,
            Unknown = 1,
            RTX = 2,
            SBAS = 3,
            RTK = 4,
            OmniSTAR = 5,
            WARTK = 6,
        }

        /// <summary>
        /// L1 and L2 can combine to 3. Unknown is a separate high bit that the writer sends alone.
        /// </summary>
        [Flags]
        protected enum WireAugmentationFrequencyType
        {
            None = 0,
            L1 = 1,
            L2 = 2,
            Unknown = 128,
        }

        /// <summary>
        /// Occupation byte of the augmentation record.
        /// </summary>
        protected enum WireAugmentationOccupationType
        {
            None = 0,
            Unknown = 1,
            Static = 2,
            Kinematic = 3,
        }

        /// <summary>
        /// Used for the RTX byte that closes each augmentation record.
        /// </summary>
        protected enum WireAugmentationRTXType
        {
            None = 0,
            CenterPointFastInit = 1,
            CenterPoint = 2,
            xFill = 3,
            RangePoint = 4,
            FieldPoint = 5,
            ViewPoint = 6,
            GVBS = 7,
        }

        /// <summary>
        /// Uncorrected is 0 here, so a zero solution byte does not mean Unknown.
        /// </summary>
        protected enum WireAugmentationSolutionType
        {
            Uncorrected = 0,
            Unknown = 1,
            CodeCorrected = 2,
            CarrierFloat = 3,
            CarrierFixed = 4,
        }

        /// <summary>
        /// Source byte of the augmentation record. Reference has no member and is sent as Unknown.
        /// </summary>
        protected enum WireAugmentationSourceType
        {
            None = 0,
            Unknown = 1,
            SBAS = 2,
            Internet = 3,
            OmniSTAR = 4,
        }

        /// <summary>
        /// Unknown is defined here, but ToRTCSettings rejects it.
        /// </summary>
        protected enum WireBackupSourceType
        {
            None = 0,
            Unknown = 1,
            SBAS = 2,
        }

        /// <summary>
        /// Unknown is 0 here, unlike most other wire enums, where 0 means None.
        /// </summary>
        protected enum WireDisconnectedReason
        {
            Unknown = 0,
            Normal = 1,
            TimeoutOccurred = 2,
            ReceiverReset = 3,
            ReceiverPowerDown = 4,
        }

        /// <summary>
        /// Constellation byte written after each PRN.
        /// </summary>
        protected enum WireGNSSType
        {
            Invalid = 0,
            GPS = 1,
            SBAS = 2,
            GLONASS = 3,
            Galileo = 4,
            QZSS = 5,
            BeiDou = 6,
            OmniSTAR = 7,
        }

        /// <summary>
        /// Connection-error byte of the Internet status packet.
        /// </summary>
        protected enum WireInternetConnectionErrorType
        {
            None = 0,
            NotAuthorised = 1,
            InvalidSettings = 2,
            CannotOpenConnection = 3,
            ServerNotResponding = 4,
            NoNetworkAvailable = 5,
            ConnectionDropped = 6,
            WaitingForPosition = 7,
        }

        /// <summary>
        /// Server numbering shared by the Internet settings reader, the settings writer and the
        /// status packet.
        /// </summary>
        protected enum WireInternetServerType
        {
            None = 0,
            Direct = 1,
            NTRIP = 2,
            RTX = 3,
        }

        /// <summary>
        /// The reader accepts only these two values.
        /// </summary>
        protected enum WireOmniSTARSatelliteType
        {
            AutoSelect = 0,
            Custom = 1,
        }

        /// <summary>
        /// The writer emits all nine values, but the reader accepts only Off (0) and RTX (8).
        /// </summary>
        protected enum WireOmniSTARServiceType
        {
            Off = 0,
            AutoTrack = 1,
            VBS = 2,
            XP = 3,
            HP = 4,
            HPXP = 5,
            G2 = 6,
            HPG2 = 7,
            RTX = 8,
        }

        /// <summary>
        /// Status byte of the OmniSTAR status packet.
        /// </summary>
        protected enum WireOmniSTARStatusType
        {
            None = 0,
            Off = 1,
            Searching = 2,
            Acquired = 3,
        }

        /// <summary>
        /// The writer translates PositionFrequencyType to these numbers, while the reader casts the
        /// byte straight to PositionFrequencyType.
        /// </summary>
        protected enum WirePositionFrequencyType
        {
            None = 0,
            OneHz = 1,
            TwoHz = 2,
            FiveHz = 3,
            TenHz = 4,
        }

        /// <summary>
        /// Numbering differs from WireAugmentationRTXType after CenterPoint.
        /// </summary>
        protected enum WireRTXSubscriptionType
        {
            None = 0,
            CenterPointFastInit = 1,
            CenterPoint = 2,
            RangePoint = 3,
            FieldPoint = 4,
            ViewPoint = 5,
        }

        /// <summary>
        /// Operation byte shared by the OperationOccurring and OperationOccurred packets.
        /// </summary>
        protected enum WireReceiverOperationType
        {
            None = 0,
            InstallOption = 1,
            Reset = 2,
            PowerDown = 3,
        }

        /// <summary>
        /// Band numbering for the band entries inside satellite records.
        /// </summary>
        protected enum WireSVBandType
        {
            None = 0,
            L1 = 1,
            L2 = 2,
            L5 = 3,
            G1 = 4,
            G2 = 5,
            G3 = 6,
            E1 = 7,
            E5A = 8,
            E5B = 9,
            E5AB = 10,
            E6 = 11,
            B1 = 12,
            B2 = 13,
            B3 = 14,
        }

        /// <summary>
        /// Auto is 0, which the writer also uses as its fallback.
        /// </summary>
        protected enum WireSourceBaseType
        {
            Auto = 0,
            SingleBase = 1,
            VRS = 2,
        }

        /// <summary>
        /// Numbering shared by ToRTCSettings on read and the RTC settings writer.
        /// </summary>
        protected enum WireSourceType
        {
            None = 0,
            Unknown = 1,
            Internet = 2,
            OmniSTAR = 3,
            SBAS = 4,
            OmniSTAR_and_Internet = 5,
        }

        /// <summary>
        /// NotAuthorized has no member here, so the writer sends Unknown for it.
        /// </summary>
        protected enum WireUriConnectFailedReason
        {
            Unknown = 0,
            FailedToOpen = 1,
            FailedToConnect = 2,
            TimeoutOccurred = 3,
            BadUri = 4,
        }
    }
}
