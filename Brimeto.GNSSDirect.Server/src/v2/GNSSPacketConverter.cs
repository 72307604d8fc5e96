/*
 * Converts between GNSS receiver data objects and the byte payloads of version-2 wire packets, in
 * both directions. Decoders walk a byte array through a shared ref frameIndex. Each reads its
 * fields in a fixed order and leaves the index just past them, so nested readers must run in
 * exactly the order the matching encoder wrote the blocks. Encoders write fields into a stream
 * through StreamAccessor, mapping library enums to the nested Wire* enums so the bytes keep fixed
 * values, and then frame the result with a packet id through ToPacket(id, data). One instance
 * remembers the last week time and the last CenterPoint and ViewPoint RTX subscriptions, which the
 * subscription encoder uses to merge those two entries into one. Most methods log any exception
 * and rethrow it unchanged.
 */
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.IO;

using Brimeto.GalneNix.Core;
using Brimeto.GalneNix.Data.XBO;
using Brimeto.GalneNix.GNSS.Core.Constants;
using Brimeto.GalneNix.GNSS.Core.Data;
using Brimeto.GalneNix.GNSS.Core.Data.Epoch;
using Brimeto.GalneNix.GNSS.Corrections;
using Brimeto.GalneNix.GNSS.Engine;
using Brimeto.GalneNix.GNSS.System.GNSS;
using Brimeto.GalneNix.GNSS.System.GNSS.RTC;
using Brimeto.GalneNix.GNSS.System.GNSS.RTC.ReceivedData;
using Brimeto.GalneNix.GNSS.System.GNSS.RTC.SendData;
using Brimeto.GalneNix.GNSS.System.GNSS.RTC.Settings;
using Brimeto.GalneNix.GNSS.System.GNSS.RTC.Types;
using Brimeto.GalneNix.GNSS.System.GNSS.SendData;
using Brimeto.GalneNix.GNSS.System.GNSS.SendData.Types;
using UserPermissionRequest = Brimeto.GNSSDirect.Server.v1.UserPermissionRequest;

namespace Brimeto.GNSSDirect.Server.v2
{
	//=========================================================================
	//! GNSSPacketConverter
	//-------------------------------------------------------------------------
	public partial class GNSSPacketConverter : PacketConverterBase
	{
		//---------------------------------------------------------------------
		private GPSDateTime mPreviousDateTime;

		/// <summary>
		/// Last CenterPoint subscription seen by the RTX-subscription encoder, null until one
		/// arrives. When a later update has no CenterPoint entry, this cached one stands in so the
		/// two-way merge can still happen. It persists across calls on the same instance.
		/// </summary>
		private IRTCStatusRTXSubscription mPreviousCenterPointRTXSubscription;
		private IRTCStatusRTXSubscription mPreviousViewPointRTXSubscription;

		//---------------------------------------------------------------------
		/// <summary>
		/// This value goes to the base constructor and sets the converter version for this wire
		/// layout. Any change to the byte layout here needs it bumped so peers can tell the formats
		/// apart.
		/// </summary>
		private const byte ConverterVersion = (byte)APIVersion.DirectServerV2;

		//---------------------------------------------------------------------
		protected enum WirePositionFrequencyType : int
		{
			/// <summary>
			/// Each value is the byte carried in the receiver configuration block for the position
			/// rate. The encoder maps PositionFrequencyType to these by name, and anything unmapped
			/// is written as None (0).
			/// </summary>
			None = 0,
			OneHz = 1,
			TwoHz = 2,
			FiveHz = 3,
			TenHz = 4,
		}

		//-------------------------------------------------------------------------
		protected enum WireSourceType : int
		{
			/// <summary>
			/// Source byte at the start of the RTC settings. The decoder rejects Unknown (1) and
			/// any byte above 5. The encoder never writes Unknown.
			/// </summary>
			None = 0,
			Unknown = 1,
			Internet = 2,
			OmniSTAR = 3,
			SBAS = 4,
			OmniSTAR_and_Internet = 5,
		}

		//-------------------------------------------------------------------------
		protected enum WireBackupSourceType : int
		{
			/// <summary>
			/// Backup source byte. The decoder accepts only None (0) and SBAS (2), so Unknown (1)
			/// and anything else throws when read.
			/// </summary>
			None = 0,
			Unknown = 1,
			SBAS = 2,
		}

		//-------------------------------------------------------------------------
		protected enum WireInternetServerType : int
		{
			/// <summary>
			/// Server byte that opens an Internet settings block and an Internet status payload.
			/// Its value decides which strings follow the source base byte.
			/// </summary>
			None = 0,
			Direct = 1,
			NTRIP = 2,
			RTX = 3,
		}

		//-------------------------------------------------------------------------
		protected enum WireSourceBaseType : int
		{
			/// <summary>
			/// Values are implicit (Auto 0, SingleBase 1, VRS 2), so member order is the wire
			/// format. Inserting or reordering members changes the bytes that peers expect.
			/// </summary>
			Auto,
			SingleBase,
			VRS,
		}

		//-------------------------------------------------------------------------
		protected enum WireOmniSTARServiceType : int
		{
			/// <summary>
			/// Service byte values 0 to 8, taken from member order. The same values serve the
			/// settings encoder, the status encoder and the static decoder, so all three change
			/// together if a member moves.
			/// </summary>
			Off,
			AutoTrack,
			VBS,
			XP,
			HP,
			HPXP,
			G2,
			HPG2,
			RTX,
		}

		//-------------------------------------------------------------------------
		protected enum WireOmniSTARStatusType : int
		{
			/// <summary>
			/// Status byte in the OmniSTAR status payload. None is 0 and Off is 1, so the two are
			/// distinct on the wire.
			/// </summary>
			None,
			Off,
			Searching,
			Acquired,
		}

		//-------------------------------------------------------------------------
		protected enum WireOmniSTARSatelliteType : int
		{
			/// <summary>
			/// Satellite byte values follow member order, from AutoSelect 0 through RTXCN 18.
			/// Adding a member in the middle renumbers every later one on the wire.
			/// </summary>
			AutoSelect,
			Custom,
			PASAT,
			IOR,
			POR,
			ESAT,
			AORE,
			AORW,
			ASAT,
			AUSAT,
			MSVWN,
			MSVCN,
			MSVEN,
			RTXEN,
			RTXWN,
			RTXAP,
			RTXAE,
			RTXSA,
			RTXCN,
		}

		//-------------------------------------------------------------------------
		protected enum WireRTXSubscriptionType : int
		{
			/// <summary>
			/// Subscription type byte. ToRTXSubscriptionType folds CenterPoint into RangePoint (2),
			/// so the CenterPoint value (1) is declared but never written.
			/// </summary>
			None,
			CenterPoint,
			RangePoint,
			FieldPoint,
			ViewPoint,
		}

		//-------------------------------------------------------------------------
		protected enum WireDisconnectedReason : int
		{
			/// <summary>
			/// Disconnect reason byte, numbered by member order. None is 5, not 0. The encoder
			/// emits only Unknown, Normal, TimeoutOccurred, ReceiverReset and ReceiverPowerDown
			/// from this list.
			/// </summary>
			Unknown,
			Normal,
			TimeoutOccurred,
			ReceiverReset,
			ReceiverPowerDown,
			None,
			InactivityTimeout,
			LostConnection,
			RequestedDisconnect,
			BluetoothException,
			ConnectHandshakeFailed,
		}

		//-------------------------------------------------------------------------
		protected enum WireUriConnectFailedReason : int
		{
			/// <summary>
			/// Byte carried in a ConnectFailed packet. It has no NotAuthorized value, so that
			/// reason is sent as Unknown (0).
			/// </summary>
			Unknown = 0,
			FailedToOpen = 1,
			FailedToConnect = 2,
			TimeoutOccurred = 3,
			BadUri = 4,
		}

		//-------------------------------------------------------------------------
		protected enum WireInternetConnectionErrorType : int
		{
			/// <summary>
			/// Connection error byte in the Internet status payload, numbered 0 to 7 by member
			/// order.
			/// </summary>
			None,
			NotAuthorised,
			InvalidSettings,
			CannotOpenConnection,
			ServerNotResponding,
			NoNetworkAvailable,
			ConnectionDropped,
			WaitingForPosition
		}

		//-------------------------------------------------------------------------
		protected enum WireGNSSType : int
		{
			/// <summary>
			/// System byte written after the PRN of each satellite id. An unlisted system is
			/// written as its raw numeric value rather than as one of these.
			/// </summary>
			Invalid = 0,
			GPS = 1,
			SBAS = 2,
			GLONASS = 3,
			Galileo = 4,
			QZSS = 5,
			BeiDou = 6,
			OmniSTAR = 7,
		}

		//-------------------------------------------------------------------------
		protected enum WireSVBandType : int
		{
			/// <summary>
			/// Band key byte written before the SNR and tracking flags of each band entry.
			/// </summary>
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

		//-------------------------------------------------------------------------
		protected enum WireReceiverOperationType : int
		{
			/// <summary>
			/// Operation byte in the OperationOccurring and OperationOccurred payloads.
			/// ToOperationType never writes InitializingServices (4).
			/// </summary>
			None = 0,
			InstallOption,
			Reset,
			PowerDown,
			InitializingServices,
		}

		//-------------------------------------------------------------------------
		protected enum WireAugmentationSolutionType : int
		{
			/// <summary>
			/// Solution byte that opens an augmentation block. The encoder writes unmapped
			/// solutions as Unknown (1).
			/// </summary>
			Uncorrected = 0,
			Unknown = 1,
			CodeCorrected = 2,
			CarrierFloat = 3,
			CarrierFixed = 4,
		}

		//-------------------------------------------------------------------------
		protected enum WireAugmentationEngineType : int
		{
			/// <summary>
			/// Engine byte of an augmentation block. The encoder never writes OmniSTAR (5) or WARTK
			/// (6). The library's OmniSTAR engine is sent as Unknown.
			/// </summary>
			None = 0,
			Unknown = 1,
			RTX = 2,
			SBAS = 3,
			RTK = 4,
			OmniSTAR = 5,
			WARTK = 6,
		}

		//-------------------------------------------------------------------------
		[Flags]
		protected enum WireAugmentationFrequencyType : int
		{
			/// <summary>
			/// Flag byte: L1 and L2 combine by OR into 1, 2 or 3. Unknown (128) replaces any other
			/// bits instead of joining them.
			/// </summary>
			None = 0,
			L1 = 1,
			L2 = 2,
			Unknown = 128,
		}

		//-------------------------------------------------------------------------
		protected enum WireAugmentationSourceType : int
		{
			/// <summary>
			/// Source byte of an augmentation block. The encoder writes Unknown (1) for every
			/// library source other than None, SBAS and Internet.
			/// </summary>
			None = 0,
			Unknown = 1,
			SBAS = 2,
			Internet = 3,
			OmniSTAR = 4,
		}

		//-------------------------------------------------------------------------
		protected enum WireAugmentationOccupationType : int
		{
			/// <summary>
			/// Occupation byte of an augmentation block. Unmapped values go out as Unknown (1) with
			/// an assert.
			/// </summary>
			None = 0,
			Unknown = 1,
			Static = 2,
			Kinematic = 3,
		}

		//-------------------------------------------------------------------------
		protected enum WireAugmentationNetworkType : int
		{
			/// <summary>
			/// Network byte that comes second to last in an augmentation block.
			/// </summary>
			None = 0,
			Local = 1,
			Regional = 2,
			Global = 3,
		}

		//-------------------------------------------------------------------------
		protected enum WireAugmentationRTXType : int
		{
			/// <summary>
			/// RTX type byte that closes an augmentation block.
			/// </summary>
			None = 0,
			CenterPoint = 1,
			xFill = 2,
			RangePoint = 3,
			FieldPoint = 4,
			ViewPoint = 5,
			GVBS = 6,
		}

		//-------------------------------------------------------------------------
		[Flags]
		protected enum PositionSolutionFlags : ushort
		{
			/// <summary>
			/// Bits of the UInt16 written after the solution mode. Each set bit means its block
			/// follows. The blocks are written in a fixed code order, and that order puts DOP
			/// before CEA even though CEA has the lower bit.
			/// </summary>
			PositionValid = 0x0001,
			Velocity2DValid = 0x0002,
			Velocity3DValid = 0x0004,
			HeadingValid = 0x0008,
			CEAValid = 0x0010,
			DOPInfoValid = 0x0020,
			AugmentationValid = 0x0040,
			SatellitesValid = 0x0080,
		}

		//-------------------------------------------------------------------------
		[Flags]
		protected enum RealtimeSettingsMask : ushort
		{
			/// <summary>
			/// Bits of the UInt16 that opens a realtime settings block. Bit 0x01 has no block. When
			/// reading, each recognised bit is cleared as its block is consumed, and any bit left
			/// over is reported by an assert.
			/// </summary>
			RealtimeSettingsMask_None = 0x00,
			RealtimeSettingsMask_Internet = 0x02,
			RealtimeSettingsMask_OmniSTAR = 0x04,
			RealtimeSettingsMask_SBAS = 0x08,
			RealtimeSettingsMask_ITRFEpoch = 0x10,
		};


		//---------------------------------------------------------------------
		//! Class Constructor
		//---------------------------------------------------------------------
		public GNSSPacketConverter() :
			base(ConverterVersion)
		{

		}

		//---------------------------------------------------------------------
		//! ToConnectRequest
		//---------------------------------------------------------------------
		public virtual ConnectRequest ToConnectRequest(Byte[] data)
		{
			CheckArgument(data);

			try
			{
				Int32 frameIndex = 0;

				// The payload is only a two-byte-count string. new Uri throws UriFormatException
				// for text that is not an absolute URI, and that exception is logged and rethrown
				// below.
				return new ConnectRequest(new Uri(ByteAccessor.GetStringTwoByteCount(data, ref frameIndex)));
			}
			catch (Exception err)
			{
				// Logs the exception with its message. The bare throw then rethrows the same
				// exception object with its original stack trace, so the caller still sees the
				// failure.
				Log.Instance(typeof(GNSSPacketConverter)).Error(err.Message, err);
				throw;
			}
		}

		//---------------------------------------------------------------------
		//! ToReceiverConfiguration
		//---------------------------------------------------------------------
		public virtual IReceiverConfiguration ToReceiverConfiguration(Byte[] data)
		{
			CheckArgument(data);

			try
			{
				Int32 frameIndex = 0;
				// Records where the configuration block starts, so the reader can jump past it
				// once the frequency is read.
				int offsetIndex = frameIndex;

				// Static Configuration
				byte configurationLength = ByteAccessor.GetByte(data, ref frameIndex);
				// offsetIndex now points one length byte plus configurationLength bytes past the
				// start, where the realtime length byte sits. With the encoder's one-byte block
				// holding only the frequency, configurationLength is 1 and offsetIndex is 2.
				offsetIndex += configurationLength + 1;
				
				// First byte inside the configuration block. It is cast straight to
				// PositionFrequencyType without a lookup through WirePositionFrequencyType.
				byte positionFrequency = ByteAccessor.GetByte(data, ref frameIndex);
				var receiverConfig = new ReceiverConfiguration()
				{
					ReceiverSettings = new ReceiverSettings() { PositionFrequency = (PositionFrequencyType)positionFrequency }
				};

				// Jumping to offsetIndex skips any configuration bytes after the frequency that
				// this reader does not interpret. A longer configuration block therefore still
				// leaves the index on the realtime length byte.
				frameIndex = offsetIndex;

				byte realtimeLength = ByteAccessor.GetByte(data, ref frameIndex);

				// The realtime block is parsed by its own mask bits, and frameIndex ends after the
				// last block those bits announced.
				receiverConfig.RealtimeSettings = ToRealtimeSettings(data, ref frameIndex);

				return receiverConfig;
			}
			catch (Exception err)
			{
				Log.Instance(typeof(GNSSPacketConverter)).Error(err.Message, err);
				throw;
			}
		}

		//---------------------------------------------------------------------
		//! ToRealtimeSettings
		//---------------------------------------------------------------------
		public virtual IRealtimeSettings ToRealtimeSettings(Byte[] data)
		{
			CheckArgument(data);

			try
			{
				// Here the realtime block starts at the first byte of the payload, with no length
				// prefix in front of it as there is inside a receiver configuration.
				Int32 frameIndex = 0;

				return ToRealtimeSettings(data, ref frameIndex);
			}
			catch (Exception err)
			{
				Log.Instance(typeof(GNSSPacketConverter)).Error(err.Message, err);
				throw;
			}
		}

		//---------------------------------------------------------------------
		//! ToRealtimeSettings
		//---------------------------------------------------------------------
		public virtual IRealtimeSettings ToRealtimeSettings(Byte[] data, ref Int32 frameIndex)
		{
			CheckArgument(data);

			try
			{
				// Realtime Configuration
				RealtimeSettingsMask realtimeSettingsMask = (RealtimeSettingsMask)ByteAccessor.GetUInt16(data, ref frameIndex);
				// Working copy of the mask. A bit is cleared here as soon as its block has been
				// read, so whatever remains at the end was never consumed.
				RealtimeSettingsMask realtimeSettingsDecodedCheck = realtimeSettingsMask;
				// The RTC settings (source, backup, antenna) always come directly after the mask,
				// whatever the bits say.
				RTCSettings rtcSettings = ToRTCSettings(data, ref frameIndex);

				IRTCSettingsInternet internetSettings = null;
				IRTCSettingsOmniSTAR omniSTARSettings = null;
				IRTCSettingsSBAS sbasSettings = null;

				if ((realtimeSettingsMask & RealtimeSettingsMask.RealtimeSettingsMask_Internet) ==
					RealtimeSettingsMask.RealtimeSettingsMask_Internet)
				{
					// Each optional reader advances frameIndex past its own block. The blocks sit
					// back to back, so these reads must stay in this order.
					internetSettings = ToInternetSettings(data, ref frameIndex);
					realtimeSettingsDecodedCheck &= ~RealtimeSettingsMask.RealtimeSettingsMask_Internet;
				}

				if ((realtimeSettingsMask & RealtimeSettingsMask.RealtimeSettingsMask_OmniSTAR) ==
					RealtimeSettingsMask.RealtimeSettingsMask_OmniSTAR)
				{
					omniSTARSettings = ToOmniSTARSettings(data, ref frameIndex);
					realtimeSettingsDecodedCheck &= ~RealtimeSettingsMask.RealtimeSettingsMask_OmniSTAR;
				}

				if ((realtimeSettingsMask & RealtimeSettingsMask.RealtimeSettingsMask_SBAS) ==
					RealtimeSettingsMask.RealtimeSettingsMask_SBAS)
				{
					sbasSettings = ToSBASSettings(data, ref frameIndex);
					realtimeSettingsDecodedCheck &= ~RealtimeSettingsMask.RealtimeSettingsMask_SBAS;
				}

				if ((realtimeSettingsMask & RealtimeSettingsMask.RealtimeSettingsMask_ITRFEpoch) ==
					RealtimeSettingsMask.RealtimeSettingsMask_ITRFEpoch)
				{
					ToRTCSettingsITRFEpoch(data, ref frameIndex);
					realtimeSettingsDecodedCheck &= ~RealtimeSettingsMask.RealtimeSettingsMask_ITRFEpoch;
				}

				// A bit still set names a block this reader cannot parse, such as 0x0001. Those
				// bytes cannot be skipped because their length is unknown. Example: mask 0x0003
				// reads the Internet block and leaves 0x01, which the assert reports in hex.
				Assert(realtimeSettingsDecodedCheck == RealtimeSettingsMask.RealtimeSettingsMask_None,
					"Failed to decode all realtime settings", "Remaining={0:X2}", realtimeSettingsDecodedCheck);

				// Realtime Settings
				IRealtimeSettings iRetval = new RealtimeSettings();
				// Only the settings that the RTC source calls for, and below the backup source,
				// are copied into the result. A decoded block that neither source needs is
				// dropped. Example: source Internet, backup None and mask 0x0A give
				// InternetSettings only, and the SBAS block read above is discarded.
				switch (rtcSettings.Source)
				{
					case RTCSourceType.Internet:
						if ((realtimeSettingsMask & RealtimeSettingsMask.RealtimeSettingsMask_Internet) ==
							RealtimeSettingsMask.RealtimeSettingsMask_Internet)
						{
							iRetval.InternetSettings = internetSettings;
						}

						break;
					case RTCSourceType.OmniSTAR:
						if ((realtimeSettingsMask & RealtimeSettingsMask.RealtimeSettingsMask_OmniSTAR) ==
							RealtimeSettingsMask.RealtimeSettingsMask_OmniSTAR)
						{
							iRetval.OmniSTARSettings = omniSTARSettings;
						}

						break;
					case RTCSourceType.OmniSTAR_and_Internet:
						if ((realtimeSettingsMask & RealtimeSettingsMask.RealtimeSettingsMask_Internet) ==
							RealtimeSettingsMask.RealtimeSettingsMask_Internet)
						{
							iRetval.InternetSettings = internetSettings;
							iRetval.OmniSTARSettings = omniSTARSettings;
						}

						break;
					case RTCSourceType.SBAS:

						if ((realtimeSettingsMask & RealtimeSettingsMask.RealtimeSettingsMask_SBAS) ==
						RealtimeSettingsMask.RealtimeSettingsMask_SBAS)
						{
							iRetval.SBASSettings = sbasSettings;
						}

						break;
					case RTCSourceType.None:
						break;
				}

				// An SBAS backup also fills SBASSettings, so SBAS settings survive when SBAS backs
				// up another primary source. When SBAS is both source and backup, the same object
				// is assigned twice.
				switch (rtcSettings.BackupSource)
				{
					case RTCBackupSourceType.SBAS:
						if ((realtimeSettingsMask & RealtimeSettingsMask.RealtimeSettingsMask_SBAS) ==
							RealtimeSettingsMask.RealtimeSettingsMask_SBAS)
						{
							iRetval.SBASSettings = sbasSettings;
						}

						break;
					case RTCBackupSourceType.None:
						break;
				}

				// Copies the RTC fields one at a time into the result's own RTCSettings object
				// rather than replacing that object.
				iRetval.RTCSettings.Source = rtcSettings.Source;
				iRetval.RTCSettings.BackupSource = rtcSettings.BackupSource;
				iRetval.RTCSettings.AntennaType = rtcSettings.AntennaType;

				return iRetval;
			}
			catch (Exception err)
			{
				Log.Instance(typeof(GNSSPacketConverter)).Error(err.Message, err);
				throw;
			}
		}

		//---------------------------------------------------------------------
		//! ToRTCSettings
		//---------------------------------------------------------------------
		public virtual RTCSettings ToRTCSettings(Byte[] data, ref Int32 frameIndex)
		{
			CheckArgument(data);

			try
			{
				RTCSettings iRTCSettings = new RTCSettings();

				// Layout is a source byte, a backup byte, then a UInt16 antenna value, which the
				// encoder for IRTCSettings writes in the same order.
				byte sourceType = ByteAccessor.GetByte(data, ref frameIndex);
				switch ((WireSourceType)sourceType)
				{
					case WireSourceType.None:
						iRTCSettings.Source = RTCSourceType.None;
						break;
					// Unknown (1) and any byte above 5 throw ArgumentOutOfRangeException. By then
					// frameIndex has already moved past the offending byte. The handler below logs
					// the exception and rethrows it.
					case WireSourceType.Unknown:
						throw new ArgumentOutOfRangeException("Unknown RTC source type");
					case WireSourceType.Internet:
						iRTCSettings.Source = RTCSourceType.Internet;
						break;
					case WireSourceType.OmniSTAR:
						iRTCSettings.Source = RTCSourceType.OmniSTAR;
						break;
					case WireSourceType.SBAS:
						iRTCSettings.Source = RTCSourceType.SBAS;
						break;
					case WireSourceType.OmniSTAR_and_Internet:
						iRTCSettings.Source = RTCSourceType.OmniSTAR_and_Internet;
						break;
					default:
						throw new ArgumentOutOfRangeException(String.Format("Unknown source type {0:X2}", sourceType));
				}

				byte backupSourceType = ByteAccessor.GetByte(data, ref frameIndex);
				// Only None (0) and SBAS (2) are accepted. Unknown and any other byte fall through
				// to the same throw.
				switch ((WireBackupSourceType)backupSourceType)
				{
					case WireBackupSourceType.None:
						iRTCSettings.BackupSource = RTCBackupSourceType.None;
						break;
					case WireBackupSourceType.SBAS:
						iRTCSettings.BackupSource = RTCBackupSourceType.SBAS;
						break;
					case WireBackupSourceType.Unknown:
					default:
						throw new ArgumentOutOfRangeException(String.Format("Unknown backup source type {0:X2}", backupSourceType));
				}

				// GBP AntennaType
				UInt16 antennaMask = ByteAccessor.GetUInt16(data, ref frameIndex);
				// The antenna value is passed through as the raw UInt16, with no mapping.
				iRTCSettings.AntennaType = antennaMask;

				return iRTCSettings;
			}
			catch (Exception exception)
			{
				Log.Instance(typeof(GNSSPacketConverter)).Error(exception.Message, exception);
				throw;
			}
		}

		//---------------------------------------------------------------------
		public static InternetServerType ToInternetServerType(Byte[] data, ref Int32 frameIndex)
		{
			try
			{
				// Static, so it can decode a server byte without an instance. A byte outside 0 to
				// 3 throws ArgumentOutOfRangeException after being consumed.
				var serverType = ByteAccessor.GetByte(data, ref frameIndex);
				var type = (WireInternetServerType)serverType;

				switch (type)
				{
					case WireInternetServerType.None:
						return InternetServerType.None;
					case WireInternetServerType.Direct:
						return InternetServerType.Direct;
					case WireInternetServerType.NTRIP:
						return InternetServerType.NTRIP;
					case WireInternetServerType.RTX:
						return InternetServerType.RTX;
					default:
						throw new ArgumentOutOfRangeException(String.Format("Unknown source base {0}", serverType));
				}
			}
			catch (Exception exception)
			{
				Log.Instance(typeof(GNSSPacketConverter)).Error(exception.Message, exception);
				throw;
			}
		}

		//---------------------------------------------------------------------
		public virtual RTCSettingsInternet ToInternetSettings(Byte[] data, ref Int32 frameIndex)
		{
			CheckArgument(data);

			try
			{
				// Internet
				// Server
				InternetServerType server = ToInternetServerType(data, ref frameIndex);

				// Source Base
				SourceBaseType sourceBase = SourceBaseType.Auto;
				// The source base byte always follows the server byte, even for server types whose
				// constructor below does not take a source base.
				byte sourceBaseType = ByteAccessor.GetByte(data, ref frameIndex);
				switch ((WireSourceBaseType)sourceBaseType)
				{
					case WireSourceBaseType.Auto:
						sourceBase = SourceBaseType.Auto;
						break;
					case WireSourceBaseType.SingleBase:
						sourceBase = SourceBaseType.SingleBase;
						break;
					case WireSourceBaseType.VRS:
						sourceBase = SourceBaseType.VRS;
						break;
					default:
						throw new ArgumentOutOfRangeException(String.Format("Unknown source base {0}", sourceBaseType));
				}

				// Uri
				Uri sourceUri = null;
				string ntripDetails = string.Empty;
				string sourceUriString = null;

				// What follows the two leading bytes depends on the server. Direct carries one URI
				// string. RTX carries one string of details. NTRIP carries a URI string and then
				// the NTRIP block. None carries nothing. Each branch returns directly, so the code
				// after the switch runs only for None.
				switch (server)
				{
					case InternetServerType.Direct:
						try
						{
							sourceUriString = ByteAccessor.GetStringTwoByteCount(data, ref frameIndex);
							// new Uri throws UriFormatException for a malformed or relative
							// string. The exception is logged here and again by the outer handler
							// before reaching the caller.
							sourceUri = new Uri(sourceUriString);
						}
						catch (Exception exception)
						{
							Log.Instance(typeof(GNSSPacketConverter)).Error(exception.Message, exception);
							throw;
						}
						// Direct settings keep the server, the source base and the parsed URI.
						return new RTCSettingsInternet(server, sourceBase, sourceUri);
					case InternetServerType.RTX:
						try
						{
							ntripDetails = ByteAccessor.GetStringTwoByteCount(data, ref frameIndex);
						}
						catch (Exception exception)
						{
							Log.Instance(typeof(GNSSPacketConverter)).Error(exception.Message, exception);
							throw;
						}

						// For RTX, only the details string reaches the constructor. The source
						// base read earlier is consumed but not used in the result.
						return new RTCSettingsInternet(ntripDetails);
					case InternetServerType.NTRIP:
						try
						{
							sourceUriString = ByteAccessor.GetStringTwoByteCount(data, ref frameIndex);
							sourceUri = new Uri(sourceUriString);
						}
						catch (Exception exception)
						{
							Log.Instance(typeof(GNSSPacketConverter)).Error(exception.Message, exception);
							throw;
						}

						// The NTRIP block is read after the URI, matching the encoder, which
						// writes the URI string before calling the NTRIP settings writer.
						return new RTCSettingsInternet(sourceBase, sourceUri, ToNTRIPSettings(data, ref frameIndex));
					case InternetServerType.None:
						break;
					default:
						throw new ArgumentOutOfRangeException(String.Format("Unknown source base {0}", server));
				}

				// Reached only for server None. At that point two bytes have been consumed and the
				// caller receives null Internet settings.
				return null;
			}
			catch (Exception exception)
			{
				Log.Instance(typeof(GNSSPacketConverter)).Error(exception.Message, exception);
				throw;
			}
		}

		//---------------------------------------------------------------------
		public virtual ISettingsNTRIP ToNTRIPSettings(Byte[] data, ref Int32 frameIndex)
		{
			CheckArgument(data);

			try
			{
				// Ntrip
				ISettingsNTRIP ntripSettings = new SettingsNTRIP();
				// Three two-byte-count strings in fixed order: the source table entry text, the
				// username and the password. The first is parsed with
				// NTRIPSourceTableEntry.FromString, the counterpart of the ToString call the
				// encoder uses.
				ntripSettings.SourceDetails = NTRIPSourceTableEntry.FromString(ByteAccessor.GetStringTwoByteCount(data, ref frameIndex));
				ntripSettings.Username = ByteAccessor.GetStringTwoByteCount(data, ref frameIndex);
				ntripSettings.Password = ByteAccessor.GetStringTwoByteCount(data, ref frameIndex);

				return ntripSettings;
			}
			catch (Exception exception)
			{
				Log.Instance(typeof(GNSSPacketConverter)).Error(exception.Message, exception);
				throw;
			}
		}

		//---------------------------------------------------------------------
		public static OmniSTARServiceType ToOmniSTARServiceType(Byte[] data, ref Int32 frameindex)
		{
			try
			{
				// Static reader for the one-byte service value. A byte outside 0 to 8 throws
				// ArgumentOutOfRangeException.
				var serviceType = ByteAccessor.GetByte(data, ref frameindex);
				var type = (WireOmniSTARServiceType)serviceType;

				switch (type)
				{
					case WireOmniSTARServiceType.Off:
						return OmniSTARServiceType.Off;
					case WireOmniSTARServiceType.AutoTrack:
						return OmniSTARServiceType.AutoTrack;
					case WireOmniSTARServiceType.VBS:
						return OmniSTARServiceType.VBS;
					case WireOmniSTARServiceType.XP:
						return OmniSTARServiceType.XP;
					case WireOmniSTARServiceType.HP:
						return OmniSTARServiceType.HP;
					case WireOmniSTARServiceType.HPXP:
						return OmniSTARServiceType.HPXP;
					case WireOmniSTARServiceType.G2:
						return OmniSTARServiceType.G2;
					case WireOmniSTARServiceType.HPG2:
						return OmniSTARServiceType.HPG2;
					case WireOmniSTARServiceType.RTX:
						return OmniSTARServiceType.RTX;
					default:
						throw new ArgumentOutOfRangeException(String.Format("Unknown service type {0}", serviceType));
				}
			}
			catch (Exception exception)
			{
				Log.Instance(typeof(GNSSPacketConverter)).Error(exception.Message, exception);
				throw;
			}
		}

		//---------------------------------------------------------------------
		public virtual RTCSettingsOmniSTAR ToOmniSTARSettings(Byte[] data, ref Int32 frameIndex)
		{
			CheckArgument(data);

			try
			{
				// OmniSTAR
				RTCSettingsOmniSTAR omniSTARSettings = new RTCSettingsOmniSTAR();
				// Fields arrive as a service byte, a satellite byte, a UInt32 frequency and a
				// UInt16 data rate. The satellite byte is read in its wire position but mapped
				// only after the two numeric fields, so frameIndex is already past the whole block
				// when an unknown satellite value throws.
				omniSTARSettings.Service = ToOmniSTARServiceType(data, ref frameIndex);
				byte satelliteConfigType = ByteAccessor.GetByte(data, ref frameIndex);
				omniSTARSettings.FrequencyHz = ByteAccessor.GetUInt32(data, ref frameIndex);
				omniSTARSettings.DataRate = ByteAccessor.GetUInt16(data, ref frameIndex);
				// Maps by member name, not by numeric value. The wire enum numbering is free to
				// differ from OmniSTARSatelliteType's as long as the names match.
				switch ((WireOmniSTARSatelliteType)satelliteConfigType)
				{
					case WireOmniSTARSatelliteType.AutoSelect:
						omniSTARSettings.Satellite = OmniSTARSatelliteType.AutoSelect;
						break;
					case WireOmniSTARSatelliteType.Custom:
						omniSTARSettings.Satellite = OmniSTARSatelliteType.Custom;
						break;
					case WireOmniSTARSatelliteType.PASAT:
						omniSTARSettings.Satellite = OmniSTARSatelliteType.PASAT;
						break;
					case WireOmniSTARSatelliteType.POR:
						omniSTARSettings.Satellite = OmniSTARSatelliteType.POR;
						break;
					case WireOmniSTARSatelliteType.IOR:
						omniSTARSettings.Satellite = OmniSTARSatelliteType.IOR;
						break;
					case WireOmniSTARSatelliteType.ESAT:
						omniSTARSettings.Satellite = OmniSTARSatelliteType.ESAT;
						break;
					case WireOmniSTARSatelliteType.AORE:
						omniSTARSettings.Satellite = OmniSTARSatelliteType.AORE;
						break;
					case WireOmniSTARSatelliteType.AORW:
						omniSTARSettings.Satellite = OmniSTARSatelliteType.AORW;
						break;
					case WireOmniSTARSatelliteType.ASAT:
						omniSTARSettings.Satellite = OmniSTARSatelliteType.ASAT;
						break;
					case WireOmniSTARSatelliteType.AUSAT:
						omniSTARSettings.Satellite = OmniSTARSatelliteType.AUSAT;
						break;
					case WireOmniSTARSatelliteType.MSVWN:
						omniSTARSettings.Satellite = OmniSTARSatelliteType.MSVWN;
						break;
					case WireOmniSTARSatelliteType.MSVCN:
						omniSTARSettings.Satellite = OmniSTARSatelliteType.MSVCN;
						break;
					case WireOmniSTARSatelliteType.MSVEN:
						omniSTARSettings.Satellite = OmniSTARSatelliteType.MSVEN;
						break;
					case WireOmniSTARSatelliteType.RTXEN:
						omniSTARSettings.Satellite = OmniSTARSatelliteType.RTXEN;
						break;
					case WireOmniSTARSatelliteType.RTXWN:
						omniSTARSettings.Satellite = OmniSTARSatelliteType.RTXWN;
						break;
					case WireOmniSTARSatelliteType.RTXAP:
						omniSTARSettings.Satellite = OmniSTARSatelliteType.RTXAP;
						break;
					case WireOmniSTARSatelliteType.RTXAE:
						omniSTARSettings.Satellite = OmniSTARSatelliteType.RTXAE;
						break;
					case WireOmniSTARSatelliteType.RTXSA:
						omniSTARSettings.Satellite = OmniSTARSatelliteType.RTXSA;
						break;
					case WireOmniSTARSatelliteType.RTXCN:
						omniSTARSettings.Satellite = OmniSTARSatelliteType.RTXCN;
						break;
					default:
						throw new ArgumentOutOfRangeException(String.Format("Unknown satellite type {0}", satelliteConfigType));
				}

				return omniSTARSettings;
			}
			catch (Exception exception)
			{
				Log.Instance(typeof(GNSSPacketConverter)).Error(exception.Message, exception);
				throw;
			}
		}

		//---------------------------------------------------------------------
		public virtual RTCSettingsSBAS ToSBASSettings(Byte[] data, ref Int32 frameIndex)
		{
			CheckArgument(data);

			try
			{
				RTCSettingsSBAS sbasSettings = new RTCSettingsSBAS();
				// The SBAS block is a single bool.
				sbasSettings.AllowTestMode = ByteAccessor.GetBool(data, ref frameIndex);

				return sbasSettings;
			}
			catch (Exception exception)
			{
				Log.Instance(typeof(GNSSPacketConverter)).Error(exception.Message, exception);
				throw;
			}
		}

		//---------------------------------------------------------------------
		public virtual RTCSettingsITRFEpoch ToRTCSettingsITRFEpoch(Byte[] data, ref Int32 frameIndex)
		{
			CheckArgument(data);

			try
			{
				// ITRF Epoch
				RTCSettingsITRFEpoch itrfEpochSettings = new RTCSettingsITRFEpoch();
				// Four fields in order: a byte frame flag, an Int16 epoch, a byte plate and a
				// UInt16 apply flag. Each is cast to its enum without a range check, so an
				// unlisted value passes through as a plain number.
				itrfEpochSettings.FrameFlag = (FrameFlagType)ByteAccessor.GetByte(data, ref frameIndex);
				itrfEpochSettings.Epoch = ByteAccessor.GetInt16(data, ref frameIndex);
				itrfEpochSettings.TectonicPlate = (TectonicPlateType)ByteAccessor.GetByte(data, ref frameIndex);
				itrfEpochSettings.ApplyFlag = (ApplyFlagType)ByteAccessor.GetUInt16(data, ref frameIndex);

				return itrfEpochSettings;
			}
			catch (Exception exception)
			{
				Log.Instance(typeof(GNSSPacketConverter)).Error(exception.Message, exception);
				throw;
			}
		}

		//---------------------------------------------------------------------
		//! ToInstallOptionRequest
		//---------------------------------------------------------------------
		public virtual InstallOptionRequest ToInstallOptionRequest(Byte[] data)
		{
			CheckArgument(data);

			try
			{
				Int32 frameIndex = 0;

				// The payload is a single two-byte-count string, passed to the request as read.
				return new InstallOptionRequest(ByteAccessor.GetStringTwoByteCount(data, ref frameIndex));
			}
			catch (Exception err)
			{
				Log.Instance(typeof(GNSSPacketConverter)).Error(err.Message, err);
				throw;
			}
		}

		//---------------------------------------------------------------------
		//! ToPacket
		//---------------------------------------------------------------------
		public virtual Byte[] ToPacket(GNSSPacketID id)
		{
			try
			{
				// Header-only packet carrying just the id and the _apiVersion held by the base
				// class, with no payload.
				return PacketFramer.CreatePacket((UInt16)id, _apiVersion);
			}
			catch (Exception err)
			{
				Log.Instance(typeof(GNSSPacketConverter)).Error(err.Message, err);
				throw;
			}
		}

		//---------------------------------------------------------------------
		//! ToPacket
		//---------------------------------------------------------------------
		public virtual Byte[] ToPacket(GNSSPacketID id, Byte[] data)
		{
			// Casts the id to its UInt16 value and hands the payload to the base overload for
			// framing. The payload encoders in this class end with this call.
			return ToPacket((UInt16)id, data);
		}

		//---------------------------------------------------------------------
		//! ToPacket
		//---------------------------------------------------------------------
		public virtual Byte[] ToPacket(UserPermissionRequest userPermissionRequest)
		{
			CheckArgument(userPermissionRequest);

			try
			{
				using (MemoryStream stream = new MemoryStream())
				{
					// Identifier
					StreamAccessor.Write(stream, userPermissionRequest.Identifier);

					// Request Type
					switch (userPermissionRequest.Request)
					{
						case UserPermissionRequest.RequestType.None:
							StreamAccessor.Write(stream, (byte)WireCommand.RequestType.None);
							break;
						case UserPermissionRequest.RequestType.Configuration:
							StreamAccessor.Write(stream, (byte)WireCommand.RequestType.Configuration);
							break;
						case UserPermissionRequest.RequestType.Operation:
							StreamAccessor.Write(stream, (byte)WireCommand.RequestType.Operation);
							break;
					}

					// The identifier and then the request type byte form the payload of a
					// UserPermissionRequest packet.
					return ToPacket(GNSSPacketID.UserPermissionRequest, stream.ToArray());
				}
			}
			catch (Exception err)
			{
				Log.Instance(typeof(GNSSPacketConverter)).Error(err.Message, err);
				throw;
			}
		}

		//---------------------------------------------------------------------
		//! ToPacket
		//---------------------------------------------------------------------
		public virtual Byte[] ToPacket(ConnectedResponse dataObject)
		{
			CheckArgument(dataObject);

			try
			{
				using (MemoryStream stream = new MemoryStream())
				{
					// The protected overload writes the device and capability fields into the
					// stream before the bytes are framed as a Connected packet.
					ToPacket(stream, dataObject);

					return ToPacket(GNSSPacketID.Connected, stream.ToArray());
				}
			}
			catch (Exception err)
			{
				Log.Instance(typeof(GNSSPacketConverter)).Error(err.Message, err);
				throw;
			}
		}

		//---------------------------------------------------------------------
		//! ToPacket
		//---------------------------------------------------------------------
		protected void ToPacket(MemoryStream stream, ConnectedResponse dataObject)
		{
			CheckArguments(stream, dataObject);

			try
			{
				// Device
				StreamAccessor.WriteTwoByteCount(stream, dataObject.Info.DeviceID);
				// Device section order: device id string, receiver id, serial id string, then two
				// version strings.
				StreamAccessor.Write(stream, dataObject.Info.ReceiverID);
				StreamAccessor.WriteTwoByteCount(stream, dataObject.Info.SerialID);
				// Two version strings are always written. With a reference version, it goes first
				// and the product version second. Without one, the product version takes the first
				// slot and an empty string fills the second. The reader therefore always sees the
				// same number of fields.
				if (dataObject.Info.ReferenceVersion != null)
				{
					StreamAccessor.WriteTwoByteCount(stream, dataObject.Info.ReferenceVersion.ToString());
					StreamAccessor.WriteTwoByteCount(stream, dataObject.Info.ProductVersion.ToString());
				}
				else
				{
					StreamAccessor.WriteTwoByteCount(stream, dataObject.Info.ProductVersion.ToString());
					StreamAccessor.WriteTwoByteCount(stream, String.Empty);
				}

				// Capabilities
				StreamAccessor.Write(stream, dataObject.Capabilities.PowerLevelCapable);
				// Capability flags follow in a fixed order. Any capability added to this list must
				// be added at the same position on the reading side.
				StreamAccessor.Write(stream, dataObject.Capabilities.HasInternalAntenna);
				StreamAccessor.Write(stream, dataObject.Capabilities.HasExternalAntenna);
				StreamAccessor.Write(stream, dataObject.Capabilities.MultiHzPositionsCapable);
				StreamAccessor.Write(stream, dataObject.Capabilities.RTXCapable);
				StreamAccessor.Write(stream, dataObject.Capabilities.RTXLBandCapable);
				StreamAccessor.Write(stream, dataObject.Capabilities.InternetRealtimeCapable);
				StreamAccessor.Write(stream, dataObject.Capabilities.RTXInternetCapable);
				StreamAccessor.Write(stream, dataObject.Capabilities.NTRIPInternetCapable);
				StreamAccessor.Write(stream, dataObject.Capabilities.DirectInternetCapable);
				StreamAccessor.Write(stream, dataObject.Capabilities.LBandSettingsCapable);
				StreamAccessor.Write(stream, dataObject.Capabilities.DualRTXCapable);
				StreamAccessor.Write(stream, dataObject.Capabilities.ConfigurationCapable);
				StreamAccessor.Write(stream, dataObject.Capabilities.InstallOptionCapable);
			}
			catch (Exception err)
			{
				Log.Instance(typeof(GNSSPacketConverter)).Error(err.Message, err);
				throw;
			}
		}

		//---------------------------------------------------------------------
		//! ToPacket
		//---------------------------------------------------------------------
		public virtual Byte[] ToPacket(DisconnectedReason reason)
		{
			try
			{
				using (MemoryStream stream = new MemoryStream())
				{
					// Reason
					switch (reason)
					{
						case DisconnectedReason.Normal:
							StreamAccessor.Write(stream, (byte)WireDisconnectedReason.Normal);
							break;
						case DisconnectedReason.ReceiverPowerDown:
							StreamAccessor.Write(stream, (byte)WireDisconnectedReason.ReceiverPowerDown);
							break;
						case DisconnectedReason.ReceiverReset:
							StreamAccessor.Write(stream, (byte)WireDisconnectedReason.ReceiverReset);
							break;
						case DisconnectedReason.TimeoutOccurred:
							StreamAccessor.Write(stream, (byte)WireDisconnectedReason.TimeoutOccurred);
							break;
						case DisconnectedReason.Unknown:
							StreamAccessor.Write(stream, (byte)WireDisconnectedReason.Unknown);
							break;
						// Any reason without its own case goes out as Unknown (0) and is reported
						// through AssertFail. WireDisconnectedReason values such as
						// InactivityTimeout and LostConnection are never produced here.
						default:
							StreamAccessor.Write(stream, (byte)WireDisconnectedReason.Unknown);
							AssertFail("Unknown Wire Disconnect Reason Type.", "Reason:{0:X2}", reason);
							break;
					}

					return ToPacket(GNSSPacketID.Disconnected, stream.ToArray());
				}
			}
			catch (Exception err)
			{
				Log.Instance(typeof(GNSSPacketConverter)).Error(err.Message, err);
				throw;
			}
		}

		//---------------------------------------------------------------------
		//! ToPacket
		//---------------------------------------------------------------------
		public virtual Byte[] ToPacket(UriConnectFailedReason reason)
		{
			try
			{
				using (MemoryStream stream = new MemoryStream())
				{
					// Reason
					switch (reason)
					{
						case UriConnectFailedReason.Unknown:
							StreamAccessor.Write(stream, (byte)WireUriConnectFailedReason.Unknown);
							break;
						case UriConnectFailedReason.FailedToOpen:
							StreamAccessor.Write(stream, (byte)WireUriConnectFailedReason.FailedToOpen);
							break;
						case UriConnectFailedReason.FailedToConnect:
							StreamAccessor.Write(stream, (byte)WireUriConnectFailedReason.FailedToConnect);
							break;
						case UriConnectFailedReason.TimeoutOccurred:
							StreamAccessor.Write(stream, (byte)WireUriConnectFailedReason.TimeoutOccurred);
							break;
						case UriConnectFailedReason.BadUri:
							StreamAccessor.Write(stream, (byte)WireUriConnectFailedReason.BadUri);
							break;
						// NotAuthorized has no value in WireUriConnectFailedReason, so it is sent
						// as Unknown (0), without the assert used elsewhere for unlisted values.
						case UriConnectFailedReason.NotAuthorized:
							StreamAccessor.Write(stream, (byte)WireUriConnectFailedReason.Unknown);
							break;
						default:
							StreamAccessor.Write(stream, (byte)WireUriConnectFailedReason.Unknown);
							break;
					}

					return ToPacket(GNSSPacketID.ConnectFailed, stream.ToArray());
				}
			}
			catch (Exception err)
			{
				Log.Instance(typeof(GNSSPacketConverter)).Error(err.Message, err);
				throw;
			}
		}

		//---------------------------------------------------------------------
		//! ToPacket
		//---------------------------------------------------------------------
		public virtual Byte[] ToPacket(OperationOccurring dataObject)
		{
			CheckArgument(dataObject);

			try
			{
				using (MemoryStream stream = new MemoryStream())
				{
					// Operation
					ToOperationType(dataObject.Operation, stream);

					// IsOriginator
					StreamAccessor.Write(stream, dataObject.IsOriginator);

					// Payload is the operation byte followed by the IsOriginator bool.
					return ToPacket(GNSSPacketID.OperationOccurring, stream.ToArray());
				}
			}
			catch (Exception err)
			{
				Log.Instance(typeof(GNSSPacketConverter)).Error(err.Message, err);
				throw;
			}
		}

		//---------------------------------------------------------------------
		//! ToPacket
		//---------------------------------------------------------------------
		public virtual Byte[] ToPacket(OperationOccurred dataObject)
		{
			CheckArgument(dataObject);

			try
			{
				using (MemoryStream stream = new MemoryStream())
				{
					// Operation
					ToOperationType(dataObject.Operation, stream);

					// Originator
					StreamAccessor.Write(stream, dataObject.Originator);

					// Payload is the operation byte followed by the Originator value.
					return ToPacket(GNSSPacketID.OperationOccurred, stream.ToArray());
				}
			}
			catch (Exception err)
			{
				Log.Instance(typeof(GNSSPacketConverter)).Error(err.Message, err);
				throw;
			}
		}

		//---------------------------------------------------------------------
		//! ToPacket
		//---------------------------------------------------------------------
		public virtual Byte[] ToPacket(ConfigurationChanging dataObject)
		{
			CheckArgument(dataObject);

			try
			{
				using (MemoryStream stream = new MemoryStream())
				{
					// The payload holds the two length-prefixed configuration blocks, the same
					// layout ToReceiverConfiguration reads.
					ToPacket(stream, dataObject.Configuration);

					return ToPacket(GNSSPacketID.ConfigurationChanging, stream.ToArray());
				}
			}
			catch (Exception err)
			{
				Log.Instance(typeof(GNSSPacketConverter)).Error(err.Message, err);
				throw;
			}
		}

		//---------------------------------------------------------------------
		//! ToPacket
		//---------------------------------------------------------------------
		public virtual void ToPacket(Stream stream, IReceiverConfiguration dataObject)
		{
			CheckArgument(dataObject);

			try
			{
				// Position Frequency
				WirePositionFrequencyType frequency = WirePositionFrequencyType.None;
				// A frequency with no case, including None, stays WirePositionFrequencyType.None
				// (0) and raises no assert.
				switch (dataObject.ReceiverSettings.PositionFrequency)
				{
					case PositionFrequencyType.OneHz:
						frequency = WirePositionFrequencyType.OneHz;
						break;
					case PositionFrequencyType.TenHz:
						frequency = WirePositionFrequencyType.TenHz;
						break;
					case PositionFrequencyType.TwoHz:
						frequency = WirePositionFrequencyType.TwoHz;
						break;
					case PositionFrequencyType.FiveHz:
						frequency = WirePositionFrequencyType.FiveHz;
						break;
					default:
						break;
				}

				// Configuration
				using (MemoryStream configurationStream = new MemoryStream())
				{
					// The configuration block holds only the frequency byte, so its length prefix
					// will be 1.
					StreamAccessor.Write(configurationStream, (byte)frequency);

					// Net
					using (MemoryStream realtimeStream = new MemoryStream())
					{
						// The realtime block is built in its own stream first, because its length
						// prefix has to be written before its bytes.
						ToPacket(realtimeStream, dataObject.RealtimeSettings);

						// Add to stream
						StreamAccessor.Write(stream, (byte)configurationStream.Length);
						StreamAccessor.Write(stream, configurationStream.ToArray());

						StreamAccessor.Write(stream, (byte)realtimeStream.Length);
						StreamAccessor.Write(stream, realtimeStream.ToArray());
					}
				}
			}
			catch (Exception err)
			{
				Log.Instance(typeof(GNSSPacketConverter)).Error(err.Message, err);
				throw;
			}
		}

		//---------------------------------------------------------------------
		//! ToPacket
		//---------------------------------------------------------------------
		public virtual void ToPacket(Stream stream, IRealtimeSettings dataObject)
		{
			try
			{
				// The mask starts empty. Each source below sets its bit only after checking that
				// the matching settings object exists.
				RealtimeSettingsMask realtimeSettingsMask = RealtimeSettingsMask.RealtimeSettingsMask_None;

				// The source type decides which blocks are required. A missing settings object
				// throws ArgumentNullException before anything is written, so the stream is left
				// untouched on that failure.
				switch (dataObject.RTCSettings.Source)
				{
					case RTCSourceType.None:
						break;
					case RTCSourceType.Internet:
						if (dataObject.InternetSettings != null)
							realtimeSettingsMask |= RealtimeSettingsMask.RealtimeSettingsMask_Internet;
						else
							throw new ArgumentNullException("Internet Source Type specified without Internet settings!");
						break;
					case RTCSourceType.OmniSTAR:
						if (dataObject.OmniSTARSettings != null)
							realtimeSettingsMask |= RealtimeSettingsMask.RealtimeSettingsMask_OmniSTAR;
						else
							throw new ArgumentNullException("OmniSTAR Source Type specified without OmniSTAR settings!");
						break;
					case RTCSourceType.OmniSTAR_and_Internet:
						if (dataObject.InternetSettings == null)
							throw new ArgumentNullException("OmniSTAR_and_Internet Source Type specified without Internet settings!");
						if (dataObject.OmniSTARSettings == null)
							throw new ArgumentNullException("OmniSTAR_and_Internet Source Type specified without OmniSTAR settings!");

						// The combined source needs both blocks, so both bits are set after both
						// null checks pass.
						realtimeSettingsMask |= (RealtimeSettingsMask.RealtimeSettingsMask_OmniSTAR | RealtimeSettingsMask.RealtimeSettingsMask_Internet); ;
						break;
					case RTCSourceType.SBAS:
						if (dataObject.SBASSettings != null)
							realtimeSettingsMask |= RealtimeSettingsMask.RealtimeSettingsMask_SBAS;
						else
							throw new ArgumentNullException("SBAS Source Type specified without SBAS settings!");
						break;
					default:
						throw new ArgumentException("dataObject.RTCSettings.Source:Unknown rtc source type!");
				}

				// A backup of SBAS checks for SBAS settings, sets the SBAS bit, then jumps into
				// the None case, where all writing happens. When SBAS is both source and backup,
				// the bit is already set and the SBAS block is still written only once.
				switch (dataObject.RTCSettings.BackupSource)
				{
					case RTCBackupSourceType.SBAS:
						if (dataObject.SBASSettings == null)
							throw new ArgumentNullException("SBAS Source Type specified without SBAS settings!");

						realtimeSettingsMask |= RealtimeSettingsMask.RealtimeSettingsMask_SBAS;
						goto case RTCBackupSourceType.None;
					case RTCBackupSourceType.None:
						// The ITRF epoch block is optional and independent of the source: its bit
						// is set whenever the settings exist.
						if (dataObject.ITRFEpochSettings != null)
							realtimeSettingsMask |= RealtimeSettingsMask.RealtimeSettingsMask_ITRFEpoch;
						// Mask
						StreamAccessor.Write(stream, (ushort)realtimeSettingsMask);

						// Example: source Internet, backup SBAS and ITRF present give mask
						// 0x02|0x08|0x10 = 0x1A. The stream then holds 0x1A as a UInt16, the RTC
						// settings, the Internet block, the SBAS bool and the ITRF block, in the
						// order ToRealtimeSettings reads them.
						ToPacket(stream, dataObject.RTCSettings);

						// Blocks are written in the fixed order Internet, OmniSTAR, SBAS, ITRF.
						// Changing this order breaks the reader, which consumes them in the same
						// sequence.
						if ((realtimeSettingsMask & RealtimeSettingsMask.RealtimeSettingsMask_Internet) == RealtimeSettingsMask.RealtimeSettingsMask_Internet)
							ToPacket(stream, dataObject.InternetSettings);
						if ((realtimeSettingsMask & RealtimeSettingsMask.RealtimeSettingsMask_OmniSTAR) == RealtimeSettingsMask.RealtimeSettingsMask_OmniSTAR)
							ToPacket(stream, dataObject.OmniSTARSettings);
						if ((realtimeSettingsMask & RealtimeSettingsMask.RealtimeSettingsMask_SBAS) == RealtimeSettingsMask.RealtimeSettingsMask_SBAS)
							ToPacket(stream, dataObject.SBASSettings);

						// ITRF Epoch
						if ((realtimeSettingsMask & RealtimeSettingsMask.RealtimeSettingsMask_ITRFEpoch) == RealtimeSettingsMask.RealtimeSettingsMask_ITRFEpoch)
							ToPacket(stream, dataObject.ITRFEpochSettings);

						break;
					// An unlisted backup source throws before anything is written, like an
					// unlisted primary source.
					default:
						throw new ArgumentException("dataObject.RTCSettings.BackupSource:Unknown backup source type!");
				}
			}
			catch (Exception err)
			{
				Log.Instance(typeof(GNSSPacketConverter)).Error(err.Message, err);
				throw;
			}
		}

		//---------------------------------------------------------------------
		//! ToPacket
		//---------------------------------------------------------------------
		public virtual void ToPacket(Stream stream, IRTCSettings dataObject)
		{
			CheckArguments(stream, dataObject);

			try
			{
				// Unlisted sources are written as None (0) rather than rejected. A reader then
				// sees no source, not an error.
				switch (dataObject.Source)
				{
					case RTCSourceType.None:
						StreamAccessor.Write(stream, (byte)WireSourceType.None);
						break;
					case RTCSourceType.Internet:
						StreamAccessor.Write(stream, (byte)WireSourceType.Internet);
						break;
					case RTCSourceType.OmniSTAR:
						StreamAccessor.Write(stream, (byte)WireSourceType.OmniSTAR);
						break;
					case RTCSourceType.SBAS:
						StreamAccessor.Write(stream, (byte)WireSourceType.SBAS);
						break;
					case RTCSourceType.OmniSTAR_and_Internet:
						StreamAccessor.Write(stream, (byte)WireSourceType.OmniSTAR_and_Internet);
						break;
					default:
						StreamAccessor.Write(stream, (byte)WireSourceType.None);
						break;
				}

				// Unlisted backup sources are written as None (0), one of the two backup values
				// the reader accepts.
				switch (dataObject.BackupSource)
				{
					case RTCBackupSourceType.None:
						StreamAccessor.Write(stream, (byte)WireBackupSourceType.None);
						break;
					case RTCBackupSourceType.SBAS:
						StreamAccessor.Write(stream, (byte)WireBackupSourceType.SBAS);
						break;
					default:
						StreamAccessor.Write(stream, (byte)WireBackupSourceType.None);
						break;
				}

				// GBP Antenna
				StreamAccessor.Write(stream, (UInt16)dataObject.AntennaType);
			}
			catch (Exception err)
			{
				Log.Instance(typeof(GNSSPacketConverter)).Error(err.Message, err);
				throw;
			}
		}

		//---------------------------------------------------------------------
		//! ToPacket
		//---------------------------------------------------------------------
		public virtual void ToPacket(Stream stream, IRTCSettingsInternet dataObject)
		{
			try
			{
				// Server
				ToInternetServerType(stream, dataObject.Server);

				// Source Base
				switch (dataObject.SourceBase)
				{
					// The source base byte is always written, even for RTX, whose reader consumes
					// it without using it.
					case SourceBaseType.Auto:
						StreamAccessor.Write(stream, (byte)WireSourceBaseType.Auto);
						break;
					case SourceBaseType.SingleBase:
						StreamAccessor.Write(stream, (byte)WireSourceBaseType.SingleBase);
						break;
					case SourceBaseType.VRS:
						StreamAccessor.Write(stream, (byte)WireSourceBaseType.VRS);
						break;
					// An unlisted source base is written as Auto (0) and reported through
					// AssertFail, so the byte count stays fixed.
					default:
						StreamAccessor.Write(stream, (byte)WireSourceBaseType.Auto);
						AssertFail("Unknown Source Base Type.", "SourceBase={0:X2}", dataObject.SourceBase);
						break;
				}

				// The server byte written first tells the reader which tail follows. Direct gets a
				// URI string, RTX one string, NTRIP a URI string plus the NTRIP block, and None
				// nothing.
				switch (dataObject.Server)
				{
					case InternetServerType.Direct:
						StreamAccessor.WriteTwoByteCount(stream, dataObject.Uri.ToString());

						break;
					case InternetServerType.RTX:
						// RTX sends only the mount point from the NTRIP source details. It sends
						// an empty string when either object is null, so the reader always finds
						// exactly one string here.
						if (dataObject.NTRIPSettings != null && dataObject.NTRIPSettings.SourceDetails != null)
						{
							StreamAccessor.WriteTwoByteCount(stream, dataObject.NTRIPSettings.SourceDetails.MountPoint);
						}
						else
						{
							StreamAccessor.WriteTwoByteCount(stream, "");
						}
						break;
					case InternetServerType.NTRIP:
						StreamAccessor.WriteTwoByteCount(stream, dataObject.Uri.ToString());

						// The NTRIP block goes after the URI, matching the reader, which reads the
						// URI before calling ToNTRIPSettings.
						ToPacket(stream, dataObject.NTRIPSettings);

						break;
					default:
						break;
				}
			}
			catch (Exception err)
			{
				Log.Instance(typeof(GNSSPacketConverter)).Error(err.Message, err);
				throw;
			}
		}

		//---------------------------------------------------------------------
		//! ToPacket
		//---------------------------------------------------------------------
		public virtual void ToPacket(Stream stream, ISettingsNTRIP dataObject)
		{
			try
			{
				// ToString is the counterpart of the FromString call in the reader. The order of
				// source details, username and password must stay the same on both sides.
				StreamAccessor.WriteTwoByteCount(stream, NTRIPSourceTableEntry.ToString(dataObject.SourceDetails));
				StreamAccessor.WriteTwoByteCount(stream, dataObject.Username);
				StreamAccessor.WriteTwoByteCount(stream, dataObject.Password);
			}
			catch (Exception err)
			{
				Log.Instance(typeof(GNSSPacketConverter)).Error(err.Message, err);
				throw;
			}
		}

		//---------------------------------------------------------------------
		//! ToPacket
		//---------------------------------------------------------------------
		public virtual void ToPacket(Stream stream, IRTCSettingsOmniSTAR dataObject)
		{
			try
			{
				// The cast needs a MemoryStream because the service helper accepts only that type.
				// Any other Stream type throws InvalidCastException here, which is logged and
				// rethrown.
				ToOmniSTARServiceType(dataObject.Service, (MemoryStream)stream);
				// The satellite byte comes right after the service byte, and the reader takes it
				// in that position before the frequency and data rate.
				switch (dataObject.Satellite)
				{
					case OmniSTARSatelliteType.AutoSelect:
						StreamAccessor.Write(stream, (byte)WireOmniSTARSatelliteType.AutoSelect);
						break;
					case OmniSTARSatelliteType.Custom:
						StreamAccessor.Write(stream, (byte)WireOmniSTARSatelliteType.Custom);
						break;
					case OmniSTARSatelliteType.PASAT:
						dataObject.Satellite = OmniSTARSatelliteType.PASAT;
						StreamAccessor.Write(stream, (byte)WireOmniSTARSatelliteType.PASAT);
						break;
					case OmniSTARSatelliteType.POR:
						StreamAccessor.Write(stream, (byte)WireOmniSTARSatelliteType.POR);
						break;
					case OmniSTARSatelliteType.IOR:
						StreamAccessor.Write(stream, (byte)WireOmniSTARSatelliteType.IOR);
						break;
					case OmniSTARSatelliteType.ESAT:
						StreamAccessor.Write(stream, (byte)WireOmniSTARSatelliteType.ESAT);
						break;
					case OmniSTARSatelliteType.AORE:
						StreamAccessor.Write(stream, (byte)WireOmniSTARSatelliteType.AORE);
						break;
					case OmniSTARSatelliteType.AORW:
						StreamAccessor.Write(stream, (byte)WireOmniSTARSatelliteType.AORW);
						break;
					case OmniSTARSatelliteType.ASAT:
						StreamAccessor.Write(stream, (byte)WireOmniSTARSatelliteType.ASAT);
						break;
					case OmniSTARSatelliteType.AUSAT:
						StreamAccessor.Write(stream, (byte)WireOmniSTARSatelliteType.AUSAT);
						break;
					case OmniSTARSatelliteType.MSVWN:
						StreamAccessor.Write(stream, (byte)WireOmniSTARSatelliteType.MSVWN);
						break;
					case OmniSTARSatelliteType.MSVCN:
						StreamAccessor.Write(stream, (byte)WireOmniSTARSatelliteType.MSVCN);
						break;
					case OmniSTARSatelliteType.MSVEN:
						StreamAccessor.Write(stream, (byte)WireOmniSTARSatelliteType.MSVEN);
						break;
					case OmniSTARSatelliteType.RTXEN:
						StreamAccessor.Write(stream, (byte)WireOmniSTARSatelliteType.RTXEN);
						break;
					case OmniSTARSatelliteType.RTXWN:
						StreamAccessor.Write(stream, (byte)WireOmniSTARSatelliteType.RTXWN);
						break;
					case OmniSTARSatelliteType.RTXAP:
						StreamAccessor.Write(stream, (byte)WireOmniSTARSatelliteType.RTXAP);
						break;
					case OmniSTARSatelliteType.RTXAE:
						StreamAccessor.Write(stream, (byte)WireOmniSTARSatelliteType.RTXAE);
						break;
					case OmniSTARSatelliteType.RTXSA:
						StreamAccessor.Write(stream, (byte)WireOmniSTARSatelliteType.RTXSA);
						break;
					case OmniSTARSatelliteType.RTXCN:
						StreamAccessor.Write(stream, (byte)WireOmniSTARSatelliteType.RTXCN);
						break;
					default:
						// An unlisted satellite is sent as AutoSelect (0) and reported through
						// AssertFail, keeping the block length unchanged.
						StreamAccessor.Write(stream, (byte)WireOmniSTARSatelliteType.AutoSelect);
						AssertFail("Unknown Satellite Type.", "Satellite={0:X2}", dataObject.Satellite);
						break;
				}
				// UInt32 frequency and UInt16 data rate close the block, the widths
				// ToOmniSTARSettings reads.
				StreamAccessor.Write(stream, dataObject.FrequencyHz);
				StreamAccessor.Write(stream, dataObject.DataRate);
			}
			catch (Exception err)
			{
				Log.Instance(typeof(GNSSPacketConverter)).Error(err.Message, err);
				throw;
			}
		}

		//---------------------------------------------------------------------
		//! ToPacket
		//---------------------------------------------------------------------
		public virtual void ToPacket(Stream stream, IRTCSettingsSBAS dataObject)
		{
			try
			{
				// The SBAS block is the single AllowTestMode bool.
				StreamAccessor.Write(stream, dataObject.AllowTestMode);
			}
			catch (Exception err)
			{
				Log.Instance(typeof(GNSSPacketConverter)).Error(err.Message, err);
				throw;
			}
		}

		//---------------------------------------------------------------------
		//! ToPacket
		//---------------------------------------------------------------------
		public virtual void ToPacket(Stream stream, IRTCSettingsITRFEpoch dataObject)
		{
			try
			{
				// The frame flag and plate are narrowed to one byte each and the apply flag to a
				// UInt16, the widths ToRTCSettingsITRFEpoch reads. Epoch is written as its own
				// type, which that reader takes as an Int16.
				StreamAccessor.Write(stream, (byte)dataObject.FrameFlag);
				StreamAccessor.Write(stream, dataObject.Epoch);
				StreamAccessor.Write(stream, (byte)dataObject.TectonicPlate);
				StreamAccessor.Write(stream, (ushort)dataObject.ApplyFlag);
			}
			catch (Exception err)
			{
				Log.Instance(typeof(GNSSPacketConverter)).Error(err.Message, err);
				throw;
			}
		}

		//---------------------------------------------------------------------
		//! ToPacket
		//---------------------------------------------------------------------
		public virtual Byte[] ToPacket(Brimeto.GalneNix.GNSS.System.GNSS.ReceivedData.Status.IHardwareStatus dataObject)
		{
			CheckArgument(dataObject);

			try
			{
				using (MemoryStream stream = new MemoryStream())
				{
					// Battery Information
					StreamAccessor.Write(stream, dataObject.IsCharging);
					// Battery fields come first (charging flag and three percentages), then the
					// two antenna flags.
					StreamAccessor.Write(stream, dataObject.PowerPercent);
					StreamAccessor.Write(stream, dataObject.BatteryLowPercent);
					StreamAccessor.Write(stream, dataObject.BatteryDeadPercent);

					// Antenna
					StreamAccessor.Write(stream, dataObject.AntennaConnected);
					StreamAccessor.Write(stream, dataObject.ExternalAntenna);

					return ToPacket(GNSSPacketID.HardwareStatusReceived,
						stream.ToArray());
				}
			}
			catch (Exception err)
			{
				Log.Instance(typeof(GNSSPacketConverter)).Error(err.Message, err);
				throw;
			}
		}

		//---------------------------------------------------------------------
		//! ToPacket
		//---------------------------------------------------------------------
		public virtual Byte[] ToPacket(IWeekTime dataObject)
		{
			CheckArgument(dataObject);

			try
			{
				// Stored before the stream is built, so the RTX subscription encoder can judge
				// subscription dates against receiver time instead of the host clock. The stored
				// value stays set even if serialising below fails.
				mPreviousDateTime = dataObject.DateTime;

				using (MemoryStream stream = new MemoryStream())
				{
					// Time
					ToPacket(stream, dataObject.DateTime);

					return ToPacket(GNSSPacketID.WeekTimeReceived,
						stream.ToArray());
				}
			}
			catch (Exception err)
			{
				Log.Instance(typeof(GNSSPacketConverter)).Error(err.Message, err);
				throw;
			}
		}

		//---------------------------------------------------------------------
		//! ToPacket
		//---------------------------------------------------------------------
		public virtual Byte[] ToPacket(ITrackingState dataObject)
		{
			CheckArgument(dataObject);

			try
			{
				using (MemoryStream stream = new MemoryStream())
				{
					// Satellite Details
					StreamAccessor.Write(stream, (byte)dataObject.Count);
					// The count is written as one byte, so it must be at most 255 for the reader
					// to match the entries that follow. Each entry uses the SatelliteDetails
					// layout.
					foreach (SatelliteDetails details in dataObject)
					{
						// Satellite Details
						ToPacket(stream, details);
					}

					return ToPacket(GNSSPacketID.TrackingStateReceived,
						stream.ToArray());
				}
			}
			catch (Exception err)
			{
				Log.Instance(typeof(GNSSPacketConverter)).Error(err.Message, err);
				throw;
			}
		}

		//---------------------------------------------------------------------
		//! ToPacket
		//---------------------------------------------------------------------
		public virtual Byte[] ToPacket(IPositionSolution dataObject)
		{
			CheckArgument(dataObject);

			try
			{
				using (MemoryStream stream = new MemoryStream())
				{
					// The week time comes first, then the solution mode byte, then the validity
					// flags.
					ToPacket(stream, dataObject.WeekTime);

					// Solution Mode
					StreamAccessor.Write(stream, (byte)dataObject.SolutionMode);

					// PositionSolutionFlags
					PositionSolutionFlags positionSolutionFlags = GetPositionSolutionFlags(dataObject);
					// The flags go out as a UInt16 before any optional block, so a reader knows
					// which blocks to expect.
					StreamAccessor.Write(stream, (UInt16)positionSolutionFlags);
					// Each block appears only when its flag bit is set, and always in this order:
					// position, 2D velocity, 3D velocity, heading, DOP, CEA, augmentation,
					// satellites. DOP precedes CEA although its bit (0x20) is higher than CEA's
					// (0x10). Example: flags 0x0041 give the position block followed directly by
					// the augmentation block.
					if (((UInt16)positionSolutionFlags & (UInt16)PositionSolutionFlags.PositionValid) == (UInt16)PositionSolutionFlags.PositionValid)
						ToPacket(stream, dataObject.Position);

					if (((UInt16)positionSolutionFlags & (UInt16)PositionSolutionFlags.Velocity2DValid) == (UInt16)PositionSolutionFlags.Velocity2DValid)
						ToPacket(stream, dataObject.Velocity2D);

					if (((UInt16)positionSolutionFlags & (UInt16)PositionSolutionFlags.Velocity3DValid) == (UInt16)PositionSolutionFlags.Velocity3DValid)
						ToPacket(stream, dataObject.Velocity3D);

					if (((UInt16)positionSolutionFlags & (UInt16)PositionSolutionFlags.HeadingValid) == (UInt16)PositionSolutionFlags.HeadingValid)
						ToPacket(stream, dataObject.Heading);

					if (((UInt16)positionSolutionFlags & (UInt16)PositionSolutionFlags.DOPInfoValid) == (UInt16)PositionSolutionFlags.DOPInfoValid)
						ToPacket(stream, dataObject.DOPInfo);

					if (((UInt16)positionSolutionFlags & (UInt16)PositionSolutionFlags.CEAValid) == (UInt16)PositionSolutionFlags.CEAValid)
						ToPacket(stream, dataObject.CEA);

					if (((UInt16)positionSolutionFlags & (UInt16)PositionSolutionFlags.AugmentationValid) == (UInt16)PositionSolutionFlags.AugmentationValid)
						ToPacket(stream, dataObject.Augmentation);

					if (((UInt16)positionSolutionFlags & (UInt16)PositionSolutionFlags.SatellitesValid) == (UInt16)PositionSolutionFlags.SatellitesValid)
						ToPacket(stream, dataObject.Satellites);

					return ToPacket(GNSSPacketID.PositionSolutionReceived,
						stream.ToArray());
				}
			}
			catch (Exception err)
			{
				Log.Instance(typeof(GNSSPacketConverter)).Error(err.Message, err);
				throw;
			}
		}

		//---------------------------------------------------------------------
		//! ToPacket
		//---------------------------------------------------------------------
		public virtual Byte[] ToPacket(IRTCStatus dataObject)
		{
			CheckArgument(dataObject);

			try
			{
				using (MemoryStream stream = new MemoryStream())
				{
					// RTC Age
					int age = dataObject.RTCAge;
					// The age goes out as a four-byte int, followed by the antenna value as a
					// UInt16 and the RTX error as one byte.
					StreamAccessor.Write(stream, age);

					// GBP Antenna Type
					StreamAccessor.Write(stream, (UInt16)dataObject.AntennaType);

					// RTX Error
					StreamAccessor.Write(stream, (byte)dataObject.RTXError);

					return ToPacket(GNSSPacketID.RTCStatusReceived,
						stream.ToArray());
				}
			}
			catch (Exception err)
			{
				Log.Instance(typeof(GNSSPacketConverter)).Error(err.Message, err);
				throw;
			}
		}

		//---------------------------------------------------------------------
		//! ToPacket
		//---------------------------------------------------------------------
		public virtual Byte[] ToPacket(IRTCStatusInternet dataObject)
		{
			CheckArgument(dataObject);

			try
			{
				using (MemoryStream stream = new MemoryStream())
				{
					// Server Type
					ToInternetServerType(stream, dataObject.ServerType);

					// Is Connected
					StreamAccessor.Write(stream, dataObject.IsConnected);

					// Connection Error
					ToInternetConnectionError(dataObject, stream);

					// Datalink Stats
					StreamAccessor.Write(stream, dataObject.BytesReceived);
					// Bytes received and time connected close the payload, each written with the
					// width of its property type.
					StreamAccessor.Write(stream, dataObject.TimeConnected);

					return ToPacket(GNSSPacketID.InternetStatusReceived,
						stream.ToArray());
				}
			}
			catch (Exception err)
			{
				Log.Instance(typeof(GNSSPacketConverter)).Error(err.Message, err);
				throw;
			}
		}

		//---------------------------------------------------------------------
		//! ToPacket
		//---------------------------------------------------------------------
		public virtual Byte[] ToPacket(IRTCStatusSBAS dataObject)
		{
			CheckArgument(dataObject);

			try
			{
				using (MemoryStream stream = new MemoryStream())
				{
					// Satellites
					if (dataObject.Satellites == null)
					{
						// A null satellite list is sent as count 0 with no entries, the same bytes
						// as an empty list.
						StreamAccessor.Write(stream, (byte)0);
					}
					else
					{
						// Count byte followed by one SatelliteDetails entry per satellite. The
						// count must be at most 255 to match the entries.
						StreamAccessor.Write(stream, (byte)dataObject.Satellites.Count);
						foreach (SatelliteDetails details in dataObject.Satellites)
						{
							ToPacket(stream, details);
						}
					}

					return ToPacket(GNSSPacketID.SBASStatusReceived,
						stream.ToArray());
				}
			}
			catch (Exception err)
			{
				Log.Instance(typeof(GNSSPacketConverter)).Error(err.Message, err);
				throw;
			}
		}

		//---------------------------------------------------------------------
		//! ToPacket
		//---------------------------------------------------------------------
		public virtual Byte[] ToPacket(IRTCStatusOmniSTAR dataObject)
		{
			CheckArgument(dataObject);

			try
			{
				using (MemoryStream stream = new MemoryStream())
				{
					// Service
					ToOmniSTARServiceType(dataObject.Service, stream);

					// Status
					switch (dataObject.Status)
					{
						case OmniSTARStatusType.None:
							StreamAccessor.Write(stream, (byte)WireOmniSTARStatusType.None);
							break;
						case OmniSTARStatusType.Off:
							StreamAccessor.Write(stream, (byte)WireOmniSTARStatusType.Off);
							break;
						case OmniSTARStatusType.Searching:
							StreamAccessor.Write(stream, (byte)WireOmniSTARStatusType.Searching);
							break;
						case OmniSTARStatusType.Acquired:
							StreamAccessor.Write(stream, (byte)WireOmniSTARStatusType.Acquired);
							break;
						// An unlisted status is written as None (0) and reported through
						// AssertFail.
						default:
							StreamAccessor.Write(stream, (byte)WireOmniSTARStatusType.None);
							AssertFail("Unknown OmniStar Status.", "Status={0:X2}", dataObject.Status);
							break;
					}

					// SVID
					StreamAccessor.Write(stream, (byte)dataObject.SVID);

					// Frequency
					StreamAccessor.Write(stream, dataObject.FrequencyHz);

					// Datarate
					StreamAccessor.Write(stream, dataObject.DataRate);

					// SNR
					StreamAccessor.Write(stream, dataObject.SNR);

					// The SVID byte, frequency, data rate and SNR follow the status byte in that
					// order.
					return ToPacket(GNSSPacketID.OmniSTARStatusReceived,
						stream.ToArray());
				}
			}
			catch (Exception err)
			{
				Log.Instance(typeof(GNSSPacketConverter)).Error(err.Message, err);
				throw;
			}
		}

		//---------------------------------------------------------------------
		//! ToPacket
		//---------------------------------------------------------------------
		public virtual Byte[] ToPacket(IRTCStatusITRFEpoch dataObject)
		{
			CheckArgument(dataObject);

			try
			{
				using (MemoryStream stream = new MemoryStream())
				{
					// Flag
					StreamAccessor.Write(stream, dataObject.FrameFlag);

					// Epoch
					StreamAccessor.Write(stream, dataObject.Epoch);

					// TectonicPlate
					StreamAccessor.Write(stream, dataObject.TectonicPlate);

					// VelocityX
					StreamAccessor.Write(stream, dataObject.VelocityX);

					// VelocityY
					StreamAccessor.Write(stream, dataObject.VelocityY);

					// VelocityZ
					StreamAccessor.Write(stream, dataObject.VelocityZ);

					// Every field here is written with the width StreamAccessor.Write picks for
					// its property type, without the byte casts used in the ITRF settings encoder.
					return ToPacket(GNSSPacketID.ITRFEpochStatusReceived,
						stream.ToArray());
				}
			}
			catch (Exception err)
			{
				Log.Instance(typeof(GNSSPacketConverter)).Error(err.Message, err);
				throw;
			}
		}

		//---------------------------------------------------------------------
		//! ToPacket
		//---------------------------------------------------------------------
		public virtual Byte[] ToPacket(ReadOnlyDictionary<RTXSubscriptionType, IRTCStatusRTXSubscription> dataObject)
		{
			CheckArgument(dataObject);

			try
			{
				// keyValuePairs keeps the incoming dictionary for the lookups below, while
				// dataObject may later be replaced by the merged set.
				var keyValuePairs = dataObject;

				IRTCStatusRTXSubscription centerPointSubscription = null;
				IRTCStatusRTXSubscription fieldPointSubscription = null;

				// A CenterPoint entry in this update replaces the cached one. If there is none,
				// the entry cached by an earlier call stands in, so a partial update can still be
				// merged.
				if (keyValuePairs.TryGetValue(RTXSubscriptionType.CenterPoint, out centerPointSubscription))
				{
					mPreviousCenterPointRTXSubscription = centerPointSubscription;
				}
				else
				{
					centerPointSubscription = mPreviousCenterPointRTXSubscription;
				}

				// The same caching applies to ViewPoint. The local fieldPointSubscription holds
				// the ViewPoint entry from here on.
				if (keyValuePairs.TryGetValue(RTXSubscriptionType.ViewPoint, out fieldPointSubscription))
				{
					mPreviousViewPointRTXSubscription = fieldPointSubscription;
				}
				else
				{
					fieldPointSubscription = mPreviousViewPointRTXSubscription;
				}

				bool isCenterPointNotNull = (centerPointSubscription != null ? true : false);
				bool isViewPointNotNull = (fieldPointSubscription != null ? true : false);

				// Merging happens only when both entries are available, from this update or from
				// the cache. Otherwise the incoming dictionary is sent unchanged and the cached
				// entries are not used.
				if (isCenterPointNotNull)
				{
					if (isViewPointNotNull)
					{
						// The reference time is the last week time sent through
						// ToPacket(IWeekTime). Before any week time has been seen, it falls back
						// to the host's current UTC time.
						DateTime validDate = DateTime.UtcNow;
						if (mPreviousDateTime != null)
							validDate = mPreviousDateTime.ToDateTime();

						// DateTime produced from GPSDateTime(0). A subscription whose start and
						// end both equal it is treated as expired below.
						DateTime mockEndDateDefault = new GPSDateTime(0).ToDateTime();

						var subscriptions = new Dictionary<RTXSubscriptionType, IRTCStatusRTXSubscription>();

						// The merged entry is always typed CenterPoint, whichever subscription
						// supplies its dates.
						IRTCStatusRTXSubscription subscriptionReturn = new RTCStatusRTXSubscription();
						subscriptionReturn.Type = RTXSubscriptionType.CenterPoint;

						// Expired here means both dates equal the placeholder. A subscription with
						// either date set counts as not expired, even if the reference time is
						// past its end.
						bool isCenterPointSubscriptionExpired = (centerPointSubscription.StartDate != mockEndDateDefault || centerPointSubscription.EndDate != mockEndDateDefault) ? false : true;
						bool isViewPointSubscriptionExpired = (fieldPointSubscription.StartDate != mockEndDateDefault || fieldPointSubscription.EndDate != mockEndDateDefault) ? false : true;

						// Inclusive range check: the reference time exactly on the start or end
						// date still counts as valid.
						bool isCenterPointSubscriptionValid = (validDate >= centerPointSubscription.StartDate && validDate <= centerPointSubscription.EndDate) ? true : false;
						bool isViewPointSubscriptionValid = (validDate >= fieldPointSubscription.StartDate && validDate <= fieldPointSubscription.EndDate) ? true : false;

						// True when CenterPoint starts earlier than ViewPoint.
						bool isViewPointStartDateBeforeCenterPointStartDate = (centerPointSubscription.StartDate < fieldPointSubscription.StartDate) ? true : false;

						// ViewPoint dates win by default. CenterPoint is used when ViewPoint has
						// only placeholder dates, or when CenterPoint has real dates and one of
						// three cases below holds.
						bool chooseViewPoint = true;
						if (isViewPointSubscriptionExpired)
						{
							chooseViewPoint = false;
						}
						else if (!isCenterPointSubscriptionExpired)
						{
							// Example at day 50: CenterPoint covers days 10 to 100 and ViewPoint
							// days 1 to 20. CenterPoint covers day 50 and ViewPoint does not, so
							// CenterPoint's dates are used.
							if (isCenterPointSubscriptionValid && !isViewPointSubscriptionValid)
							{
								chooseViewPoint = false;
							}
							else if ((validDate < centerPointSubscription.StartDate) && !isViewPointSubscriptionValid && isViewPointStartDateBeforeCenterPointStartDate)
							{
								// Example at day 5: CenterPoint covers days 10 to 100 and
								// ViewPoint days 20 to 30. Neither covers day 5 and CenterPoint
								// starts first, so CenterPoint is chosen.
								chooseViewPoint = false;
							}
							else if ((validDate > centerPointSubscription.EndDate) && !isViewPointSubscriptionValid && !isViewPointStartDateBeforeCenterPointStartDate)
							{
								// Example at day 200: CenterPoint covers days 10 to 100 and
								// ViewPoint days 5 to 30. Neither covers day 200 and CenterPoint
								// does not start first, so CenterPoint is chosen. With ViewPoint
								// on days 20 to 30 instead, ViewPoint stays.
								chooseViewPoint = false;
							}
						}

						// Only the dates and exemption are copied. The type remains CenterPoint
						// whichever subscription was picked.
						if (chooseViewPoint)
						{
							subscriptionReturn.StartDate = fieldPointSubscription.StartDate;
							subscriptionReturn.EndDate = fieldPointSubscription.EndDate;
							subscriptionReturn.Exemption = fieldPointSubscription.Exemption;
						}
						else
						{
							subscriptionReturn.StartDate = centerPointSubscription.StartDate;
							subscriptionReturn.EndDate = centerPointSubscription.EndDate;
							subscriptionReturn.Exemption = centerPointSubscription.Exemption;
						}

						// The merged entry goes in first, under the CenterPoint key.
						subscriptions.Add(subscriptionReturn.Type, subscriptionReturn);

						foreach (KeyValuePair<RTXSubscriptionType, IRTCStatusRTXSubscription> kpair in dataObject)
						{
							// Other subscription types in this update pass through unchanged. The
							// incoming CenterPoint and ViewPoint entries are replaced by the
							// merged one, so the count drops by one when both arrived in this
							// update.
							if (kpair.Value.Type != RTXSubscriptionType.CenterPoint && kpair.Value.Type != RTXSubscriptionType.ViewPoint)
							{
								subscriptions.Add(kpair.Key, kpair.Value);
							}
						}

						// Reassigning dataObject makes the writer below serialise the merged set
						// instead of the incoming dictionary.
						dataObject = new ReadOnlyDictionary<RTXSubscriptionType, IRTCStatusRTXSubscription>(subscriptions);
					}
				}

				using (MemoryStream stream = new MemoryStream())
				{
					// Count
					StreamAccessor.Write(stream, (byte)dataObject.Count);

					// A count byte is followed by one entry per pair, in the dictionary's
					// enumeration order.
					foreach (KeyValuePair<RTXSubscriptionType, IRTCStatusRTXSubscription> pair in dataObject)
					{
						ToPacket(stream, pair.Value);
					}
					return ToPacket(GNSSPacketID.RTXSubscriptionStatusReceived,
						stream.ToArray());
				}
			}
			catch (Exception err)
			{
				Log.Instance(typeof(GNSSPacketConverter)).Error(err.Message, err);
				throw;
			}
		}

		//---------------------------------------------------------------------
		//! ToPacket
		//---------------------------------------------------------------------
		public virtual void ToPacket(Stream stream, GPSDateTime dataObject)
		{
			CheckArguments(stream, dataObject);

			try
			{
				// Three fields in order: week, time of week in milliseconds, then the UTC offset
				// in seconds.
				StreamAccessor.Write(stream, dataObject.Week);
				StreamAccessor.Write(stream, dataObject.TimeOfWeekMS);
				StreamAccessor.Write(stream, dataObject.UTCOffsetSecs);
			}
			catch (Exception err)
			{
				Log.Instance(typeof(GNSSPacketConverter)).Error(err.Message, err);
				throw;
			}
		}

		//---------------------------------------------------------------------
		//! ToPacket
		//---------------------------------------------------------------------
		public virtual void ToPacket(Stream stream, SVID dataObject)
		{
			CheckArguments(stream, dataObject);

			try
			{
				// The PRN comes first, then the one-byte system value.
				StreamAccessor.Write(stream, dataObject.PRN);

				switch (dataObject.System)
				{
					case GNSSType.Invalid:
						StreamAccessor.Write(stream, (byte)WireGNSSType.Invalid);
						break;
					case GNSSType.GPS:
						StreamAccessor.Write(stream, (byte)WireGNSSType.GPS);
						break;
					case GNSSType.SBAS:
						StreamAccessor.Write(stream, (byte)WireGNSSType.SBAS);
						break;
					case GNSSType.GLONASS:
						StreamAccessor.Write(stream, (byte)WireGNSSType.GLONASS);
						break;
					case GNSSType.Galileo:
						StreamAccessor.Write(stream, (byte)WireGNSSType.Galileo);
						break;
					case GNSSType.QZSS:
						StreamAccessor.Write(stream, (byte)WireGNSSType.QZSS);
						break;
					case GNSSType.BeiDou:
						StreamAccessor.Write(stream, (byte)WireGNSSType.BeiDou);
						break;
					case GNSSType.OmniSTAR:
						StreamAccessor.Write(stream, (byte)WireGNSSType.OmniSTAR);
						break;
					// An unlisted system is written as its own numeric value narrowed to a byte,
					// not as a fallback value, and then reported through AssertFail.
					default:
						StreamAccessor.Write(stream, (byte)dataObject.System);
						AssertFail("Unknown GNSS Type.", "System={0:X2}", dataObject.System);
						break;
				}
			}
			catch (Exception err)
			{
				Log.Instance(typeof(GNSSPacketConverter)).Error(err.Message, err);
				throw;
			}
		}

		//---------------------------------------------------------------------
		//! ToPacket
		//---------------------------------------------------------------------
		public virtual void ToPacket(Stream stream, KeyValuePair<SVBandType, SVBandDetails> dataObject)
		{
			CheckArguments(stream, dataObject);

			try
			{
				// Key
				switch (dataObject.Key)
				{
					case SVBandType.None:
						StreamAccessor.Write(stream, (byte)WireSVBandType.None);
						break;
					case SVBandType.L1:
						StreamAccessor.Write(stream, (byte)WireSVBandType.L1);
						break;
					case SVBandType.L2:
						StreamAccessor.Write(stream, (byte)WireSVBandType.L2);
						break;
					case SVBandType.L5:
						StreamAccessor.Write(stream, (byte)WireSVBandType.L5);
						break;
					case SVBandType.G1:
						StreamAccessor.Write(stream, (byte)WireSVBandType.G1);
						break;
					case SVBandType.G2:
						StreamAccessor.Write(stream, (byte)WireSVBandType.G2);
						break;
					case SVBandType.G3:
						StreamAccessor.Write(stream, (byte)WireSVBandType.G3);
						break;
					case SVBandType.E1:
						StreamAccessor.Write(stream, (byte)WireSVBandType.E1);
						break;
					case SVBandType.E5A:
						StreamAccessor.Write(stream, (byte)WireSVBandType.E5A);
						break;
					case SVBandType.E5B:
						StreamAccessor.Write(stream, (byte)WireSVBandType.E5B);
						break;
					case SVBandType.E5AB:
						StreamAccessor.Write(stream, (byte)WireSVBandType.E5AB);
						break;
					case SVBandType.E6:
						StreamAccessor.Write(stream, (byte)WireSVBandType.E6);
						break;
					case SVBandType.B1:
						StreamAccessor.Write(stream, (byte)WireSVBandType.B1);
						break;
					case SVBandType.B2:
						StreamAccessor.Write(stream, (byte)WireSVBandType.B2);
						break;
					case SVBandType.B3:
						StreamAccessor.Write(stream, (byte)WireSVBandType.B3);
						break;
					// An unlisted band key is written as None (0) and reported through AssertFail.
					// The SNR and tracking flags still follow, so the entry length stays fixed.
					default:
						StreamAccessor.Write(stream, (byte)WireSVBandType.None);
						AssertFail("Unknown SV Band Type.", "Key={0:X2}", dataObject.Key);
						break;
				}

				// Value
				StreamAccessor.Write(stream, dataObject.Value.SNR);
				// The SNR precedes these two tracking flags, with the rover flag before the base
				// flag.
				StreamAccessor.Write(stream, dataObject.Value.IsTracking);
				StreamAccessor.Write(stream, dataObject.Value.IsTrackingAtBase);
			}
			catch (Exception err)
			{
				Log.Instance(typeof(GNSSPacketConverter)).Error(err.Message, err);
				throw;
			}
		}

		//---------------------------------------------------------------------
		//! ToPacket
		//---------------------------------------------------------------------
		public virtual void ToPacket(Stream stream, SatelliteDetails dataObject)
		{
			CheckArguments(stream, dataObject);

			try
			{
				// ID
				ToPacket(stream, dataObject.ID);

				// Bands
				if (dataObject.Bands != null)
				{
					// The band count is written as a four-byte int, unlike the one-byte satellite
					// counts. Each band entry follows as key byte, SNR and two flags.
					StreamAccessor.Write(stream, dataObject.Bands.Count);
					foreach (KeyValuePair<SVBandType, SVBandDetails> pair in dataObject.Bands)
					{
						ToPacket(stream, pair);
					}
				}
				else
				{
					// A null band map writes count 0 with no entries, matching an empty map.
					StreamAccessor.Write(stream, (int)0);
				}

				// Elevation
				StreamAccessor.Write(stream, dataObject.Elevation);

				// Azimuth
				StreamAccessor.Write(stream, dataObject.Azimuth);

				// Four status flags close each satellite entry, in the order tracked, disabled,
				// unhealthy, used.
				StreamAccessor.Write(stream, dataObject.IsTracked);
				StreamAccessor.Write(stream, dataObject.IsDisabled);
				StreamAccessor.Write(stream, dataObject.IsUnhealthy);
				StreamAccessor.Write(stream, dataObject.IsUsed);
			}
			catch (Exception err)
			{
				Log.Instance(typeof(GNSSPacketConverter)).Error(err.Message, err);
				throw;
			}
		}

		//---------------------------------------------------------------------
		//! ToPacket
		//---------------------------------------------------------------------
		public virtual void ToPacket(Stream stream, SVID[] dataObject)
		{
			CheckArguments(stream, dataObject);

			try
			{
				// One length byte, then each id as PRN and system byte. The array must hold at
				// most 255 ids for the count to match.
				StreamAccessor.Write(stream, (byte)dataObject.Length);

				foreach (SVID id in dataObject)
				{
					ToPacket(stream, id);
				}
			}
			catch (Exception err)
			{
				Log.Instance(typeof(GNSSPacketConverter)).Error(err.Message, err);
				throw;
			}
		}

		//---------------------------------------------------------------------
		//! ToPacket
		//---------------------------------------------------------------------
		public virtual void ToPacket(Stream stream, Position3D dataObject)
		{
			try
			{
				// Latitude, longitude and altitude, then the flag saying whether the altitude is
				// height above the ellipsoid.
				StreamAccessor.Write(stream, dataObject.Latitude);
				StreamAccessor.Write(stream, dataObject.Longitude);
				StreamAccessor.Write(stream, dataObject.Altitude);
				StreamAccessor.Write(stream, dataObject.AltitudeIsHAE);
			}
			catch (Exception err)
			{
				Log.Instance(typeof(GNSSPacketConverter)).Error(err.Message, err);
				throw;
			}
		}

		//---------------------------------------------------------------------
		//! ToPacket
		//---------------------------------------------------------------------
		public virtual void ToPacket(Stream stream, Axis2D dataObject)
		{
			try
			{
				// Horizontal component first, then vertical.
				StreamAccessor.Write(stream, dataObject.Horizontal);
				StreamAccessor.Write(stream, dataObject.Vertical);
			}
			catch (Exception err)
			{
				Log.Instance(typeof(GNSSPacketConverter)).Error(err.Message, err);
				throw;
			}
		}

		//---------------------------------------------------------------------
		//! ToPacket
		//---------------------------------------------------------------------
		public virtual void ToPacket(Stream stream, Axis3D dataObject)
		{
			try
			{
				// North, East, Up in that order.
				StreamAccessor.Write(stream, dataObject.North);
				StreamAccessor.Write(stream, dataObject.East);
				StreamAccessor.Write(stream, dataObject.Up);
			}
			catch (Exception err)
			{
				Log.Instance(typeof(GNSSPacketConverter)).Error(err.Message, err);
				throw;
			}
		}

		//---------------------------------------------------------------------
		//! ToPacket
		//---------------------------------------------------------------------
		public virtual void ToPacket(Stream stream, Heading dataObject)
		{
			try
			{
				// The locked value is written before the unlocked one.
				StreamAccessor.Write(stream, dataObject.Locked);
				StreamAccessor.Write(stream, dataObject.Unlocked);
			}
			catch (Exception err)
			{
				Log.Instance(typeof(GNSSPacketConverter)).Error(err.Message, err);
				throw;
			}
		}

		//---------------------------------------------------------------------
		//! ToPacket
		//---------------------------------------------------------------------
		public virtual void ToPacket(Stream stream, DOPInfo dataObject)
		{
			try
			{
				// PDOP, HDOP, VDOP, TDOP in that fixed order.
				StreamAccessor.Write(stream, dataObject.PDOP);
				StreamAccessor.Write(stream, dataObject.HDOP);
				StreamAccessor.Write(stream, dataObject.VDOP);
				StreamAccessor.Write(stream, dataObject.TDOP);
			}
			catch (Exception err)
			{
				Log.Instance(typeof(GNSSPacketConverter)).Error(err.Message, err);
				throw;
			}
		}

		//---------------------------------------------------------------------
		//! ToPacket
		//---------------------------------------------------------------------
		public virtual void ToPacket(Stream stream, Augmentation dataObject)
		{
			try
			{
				// Augmentation block order is solution, engine, source, occupation, frequency
				// flags, network, then RTX type, one byte each.
				switch (dataObject.Solution)
				{
					case Augmentation.SolutionType.Uncorrected:
						StreamAccessor.Write(stream, (byte)WireAugmentationSolutionType.Uncorrected);
						break;
					case Augmentation.SolutionType.Unknown:
						StreamAccessor.Write(stream, (byte)WireAugmentationSolutionType.Unknown);
						break;
					case Augmentation.SolutionType.CodeCorrected:
						StreamAccessor.Write(stream, (byte)WireAugmentationSolutionType.CodeCorrected);
						break;
					case Augmentation.SolutionType.CarrierFloat:
						StreamAccessor.Write(stream, (byte)WireAugmentationSolutionType.CarrierFloat);
						break;
					case Augmentation.SolutionType.CarrierFixed:
						StreamAccessor.Write(stream, (byte)WireAugmentationSolutionType.CarrierFixed);
						break;
					// An unlisted solution is written as Unknown (1) and reported through
					// AssertFail.
					default:
						StreamAccessor.Write(stream, (byte)WireAugmentationSolutionType.Unknown);
						AssertFail("Unknown Solution Type.", "Solution=0x{0}", dataObject.Solution);
						break;
				}

				switch (dataObject.Engine)
				{
					case Augmentation.EngineType.None:
						StreamAccessor.Write(stream, (byte)WireAugmentationEngineType.None);
						break;
					case Augmentation.EngineType.Unknown:
						StreamAccessor.Write(stream, (byte)WireAugmentationEngineType.Unknown);
						break;
					case Augmentation.EngineType.RTX:
						StreamAccessor.Write(stream, (byte)WireAugmentationEngineType.RTX);
						break;
					case Augmentation.EngineType.SBAS:
						StreamAccessor.Write(stream, (byte)WireAugmentationEngineType.SBAS);
						break;
					case Augmentation.EngineType.RTK:
						StreamAccessor.Write(stream, (byte)WireAugmentationEngineType.RTK);
						break;
					// The OmniSTAR engine and None_22_1_prd are both sent as Unknown (1) and only
					// logged as warnings. Other unlisted engines also become Unknown but go
					// through AssertFail.
					case Augmentation.EngineType.OmniSTAR:
					case Augmentation.EngineType.None_22_1_prd:
						StreamAccessor.Write(stream, (byte)WireAugmentationEngineType.Unknown);
						Log.Instance(this).WarnFormat("Unknown Engine type of type {0}...not supported in backwards compatible wire message. Setting to unknown.", dataObject.Engine);
						break;
					default:
						StreamAccessor.Write(stream, (byte)WireAugmentationEngineType.Unknown);
						AssertFail("Unknown Engine Type.", "Engine=0x{0}", dataObject.Engine);
						break;
				}

				// Only None, SBAS and Internet map to their own values. Every other source is
				// written as Unknown (1) without any assert or log.
				switch (dataObject.Source)
				{
					case Augmentation.SourceType.None:
						StreamAccessor.Write(stream, (byte)WireAugmentationSourceType.None);
						break;
					case Augmentation.SourceType.SBAS:
						StreamAccessor.Write(stream, (byte)WireAugmentationSourceType.SBAS);
						break;
					case Augmentation.SourceType.Internet:
						StreamAccessor.Write(stream, (byte)WireAugmentationSourceType.Internet);
						break;
					default:
						StreamAccessor.Write(stream, (byte)WireAugmentationSourceType.Unknown);
						break;
				}

				switch (dataObject.Occupation)
				{
					case Augmentation.OccupationType.None:
						StreamAccessor.Write(stream, (byte)WireAugmentationOccupationType.None);
						break;
					case Augmentation.OccupationType.Unknown:
						StreamAccessor.Write(stream, (byte)WireAugmentationOccupationType.Unknown);
						break;
					case Augmentation.OccupationType.Static:
						StreamAccessor.Write(stream, (byte)WireAugmentationOccupationType.Static);
						break;
					case Augmentation.OccupationType.Kinematic:
						StreamAccessor.Write(stream, (byte)WireAugmentationOccupationType.Kinematic);
						break;
					default:
						StreamAccessor.Write(stream, (byte)WireAugmentationOccupationType.Unknown);
						AssertFail("Unknown Occupation Type.", "Occupation=0x{0}", dataObject.Occupation);
						break;
				}

				// The L1 and L2 bits OR into 1, 2 or 3. The Unknown bit, if present, overwrites
				// the whole byte with 128. Example: L1|L2 gives 3, while L1|Unknown gives 128.
				Augmentation.FrequencyType frequency = dataObject.Frequency;
				byte _frequencyType = (byte)WireAugmentationFrequencyType.None;
				if ((frequency & Augmentation.FrequencyType.L1) == Augmentation.FrequencyType.L1)
					_frequencyType |= (byte)WireAugmentationFrequencyType.L1;
				if ((frequency & Augmentation.FrequencyType.L2) == Augmentation.FrequencyType.L2)
					_frequencyType |= (byte)WireAugmentationFrequencyType.L2;
				if ((frequency & Augmentation.FrequencyType.Unknown) == Augmentation.FrequencyType.Unknown)
					_frequencyType = (byte)WireAugmentationFrequencyType.Unknown;

				StreamAccessor.Write(stream, _frequencyType);

				// The network byte and then the RTX type byte close the augmentation block.
				ToAugmentationNetworkType(stream, dataObject.Network);

				ToAugmentationRTXType(stream, dataObject.RTX);
			}
			catch (Exception err)
			{
				Log.Instance(typeof(GNSSPacketConverter)).Error(err.Message, err);
				throw;
			}
		}

		//---------------------------------------------------------------------
		//! ToPacket
		//---------------------------------------------------------------------
		public virtual void ToPacket(Stream stream, IRTCStatusRTXSubscription dataObject)
		{
			CheckArguments(stream, dataObject);

			try
			{
				// Type byte, start ticks, end ticks, then exemption byte. Dates go out as
				// DateTime.Ticks, an Int64 in 100-nanosecond units, which carries no DateTimeKind.
				ToRTXSubscriptionType(stream, dataObject.Type);
				StreamAccessor.Write(stream, dataObject.StartDate.Ticks);
				StreamAccessor.Write(stream, dataObject.EndDate.Ticks);
				StreamAccessor.Write(stream, (byte)dataObject.Exemption);
			}
			catch (Exception err)
			{
				Log.Instance(typeof(GNSSPacketConverter)).Error(err.Message, err);
				throw;
			}
		}

		//---------------------------------------------------------------------
		protected virtual void ToAugmentationNetworkType(Stream stream, Augmentation.NetworkType type)
		{
			try
			{
				// An unlisted network type is written as None (0) and reported through AssertFail.
				switch (type)
				{
					case Augmentation.NetworkType.None:
						StreamAccessor.Write(stream, (byte)WireAugmentationNetworkType.None);
						break;
					case Augmentation.NetworkType.Local:
						StreamAccessor.Write(stream, (byte)WireAugmentationNetworkType.Local);
						break;
					case Augmentation.NetworkType.Regional:
						StreamAccessor.Write(stream, (byte)WireAugmentationNetworkType.Regional);
						break;
					case Augmentation.NetworkType.Global:
						StreamAccessor.Write(stream, (byte)WireAugmentationNetworkType.Global);
						break;
					default:
						StreamAccessor.Write(stream, (byte)WireAugmentationNetworkType.None);
						AssertFail("Unknown NetworkType.", "Type=0x{0}", type);
						break;
				}
			}
			catch (Exception err)
			{
				Log.Instance(typeof(GNSSPacketConverter)).Error(err.Message, err);
				throw;
			}
		}

		//---------------------------------------------------------------------
		protected virtual void ToAugmentationRTXType(Stream stream, Augmentation.RTXType type)
		{
			try
			{
				// An unlisted RTX type is written as None (0) and reported through AssertFail.
				switch (type)
				{
					case Augmentation.RTXType.None:
						StreamAccessor.Write(stream, (byte)WireAugmentationRTXType.None);
						break;
					case Augmentation.RTXType.CenterPoint:
						StreamAccessor.Write(stream, (byte)WireAugmentationRTXType.CenterPoint);
						break;
					case Augmentation.RTXType.xFill:
						StreamAccessor.Write(stream, (byte)WireAugmentationRTXType.xFill);
						break;
					case Augmentation.RTXType.RangePoint:
						StreamAccessor.Write(stream, (byte)WireAugmentationRTXType.RangePoint);
						break;
					case Augmentation.RTXType.FieldPoint:
						StreamAccessor.Write(stream, (byte)WireAugmentationRTXType.FieldPoint);
						break;
					case Augmentation.RTXType.ViewPoint:
						StreamAccessor.Write(stream, (byte)WireAugmentationRTXType.ViewPoint);
						break;
					case Augmentation.RTXType.GVBS:
						StreamAccessor.Write(stream, (byte)WireAugmentationRTXType.GVBS);
						break;
					default:
						StreamAccessor.Write(stream, (byte)WireAugmentationRTXType.None);
						AssertFail("Unknown RTXType.", "Type=0x{0}", type);
						break;
				}
			}
			catch (Exception err)
			{
				Log.Instance(typeof(GNSSPacketConverter)).Error(err.Message, err);
				throw;
			}
		}

		//---------------------------------------------------------------------
		protected virtual void ToRTXSubscriptionType(Stream stream, RTXSubscriptionType type)
		{
			try
			{
				switch (type)
				{
					case RTXSubscriptionType.None:
						StreamAccessor.Write(stream, (byte)WireRTXSubscriptionType.None);
						break;
					case RTXSubscriptionType.CenterPoint:
					// CenterPoint and xFill share RangePoint's wire value (2). The merged
					// CenterPoint entry from the subscription encoder therefore reaches the wire
					// as RangePoint, and WireRTXSubscriptionType.CenterPoint (1) is never written.
					case RTXSubscriptionType.xFill:
					case RTXSubscriptionType.RangePoint:
						StreamAccessor.Write(stream, (byte)WireRTXSubscriptionType.RangePoint);
						break;
					case RTXSubscriptionType.FieldPoint:
						StreamAccessor.Write(stream, (byte)WireRTXSubscriptionType.FieldPoint);
						break;
					case RTXSubscriptionType.ViewPoint:
						StreamAccessor.Write(stream, (byte)WireRTXSubscriptionType.ViewPoint);
						break;
					default:
						StreamAccessor.Write(stream, (byte)WireRTXSubscriptionType.None);
						AssertFail("Unknown RTX Subscription Type.", "Type={0:X2}", type);
						break;
				}
			}
			catch (Exception err)
			{
				Log.Instance(typeof(GNSSPacketConverter)).Error(err.Message, err);
				throw;
			}

		}

		//---------------------------------------------------------------------
		protected virtual void ToOperationType(IReceiverOperation operation, MemoryStream stream)
		{
			try
			{
				// Operation
				switch (operation.Operation)
				{
					case ReceiverOperationType.None:
						StreamAccessor.Write(stream, (byte)WireReceiverOperationType.None);
						break;
					case ReceiverOperationType.InstallOption:
						StreamAccessor.Write(stream, (byte)WireReceiverOperationType.InstallOption);
						break;
					case ReceiverOperationType.Reset:
						StreamAccessor.Write(stream, (byte)WireReceiverOperationType.Reset);
						break;
					case ReceiverOperationType.PowerDown:
						StreamAccessor.Write(stream, (byte)WireReceiverOperationType.PowerDown);
						break;
					// Any other operation is written as None (0) with no assert.
					// WireReceiverOperationType.InitializingServices is never produced here.
					default:
						StreamAccessor.Write(stream, (byte)WireReceiverOperationType.None);
						break;
				}
			}
			catch (Exception err)
			{
				Log.Instance(typeof(GNSSPacketConverter)).Error(err.Message, err);
				throw;
			}
		}

		//---------------------------------------------------------------------
		protected virtual void ToInternetServerType(Stream stream, InternetServerType server)
		{
			try
			{
				// Shared by the Internet settings writer and the Internet status writer, so the
				// server byte means the same in both payloads.
				switch (server)
				{
					case InternetServerType.None:
						StreamAccessor.Write(stream, (byte)WireInternetServerType.None);
						break;
					case InternetServerType.Direct:
						StreamAccessor.Write(stream, (byte)WireInternetServerType.Direct);
						break;
					case InternetServerType.NTRIP:
						StreamAccessor.Write(stream, (byte)WireInternetServerType.NTRIP);
						break;
					case InternetServerType.RTX:
						StreamAccessor.Write(stream, (byte)WireInternetServerType.RTX);
						break;
					// An unlisted server is written as None (0) and reported through AssertFail. A
					// settings reader then expects no strings after the source base byte.
					default:
						StreamAccessor.Write(stream, (byte)WireInternetServerType.None);
						AssertFail("Unknown Internet Server Type.", "Server={0:X2}", server);
						break;
				}
			}
			catch (Exception err)
			{
				Log.Instance(typeof(GNSSPacketConverter)).Error(err.Message, err);
				throw;
			}
		}

		//---------------------------------------------------------------------
		protected virtual void ToInternetConnectionError(IRTCStatusInternet dataObject, MemoryStream stream)
		{
			try
			{
				// Error Type
				switch (dataObject.ConnectionError)
				{
					// One byte per connection error, using WireInternetConnectionErrorType values.
					case InternetConnectionError.None:
						StreamAccessor.Write(stream, (byte)WireInternetConnectionErrorType.None);
						break;
					case InternetConnectionError.NotAuthorised:
						StreamAccessor.Write(stream, (byte)WireInternetConnectionErrorType.NotAuthorised);
						break;
					case InternetConnectionError.InvalidSettings:
						StreamAccessor.Write(stream, (byte)WireInternetConnectionErrorType.InvalidSettings);
						break;
					case InternetConnectionError.CannotOpenConnection:
						StreamAccessor.Write(stream, (byte)WireInternetConnectionErrorType.CannotOpenConnection);
						break;
					case InternetConnectionError.ServerNotResponding:
						StreamAccessor.Write(stream, (byte)WireInternetConnectionErrorType.ServerNotResponding);
						break;
					case InternetConnectionError.NoNetworkAvailable:
						StreamAccessor.Write(stream, (byte)WireInternetConnectionErrorType.NoNetworkAvailable);
						break;
					case InternetConnectionError.ConnectionDropped:
						StreamAccessor.Write(stream, (byte)WireInternetConnectionErrorType.ConnectionDropped);
						break;
					case InternetConnectionError.WaitingForPosition:
						StreamAccessor.Write(stream, (byte)WireInternetConnectionErrorType.WaitingForPosition);
						break;
					// An unlisted connection error is written as None (0) and reported through
					// AssertFail.
					default:
						StreamAccessor.Write(stream, (byte)WireInternetConnectionErrorType.None);
						AssertFail("Unknown Internet Connection Error.", "ConnectionError={0:X2}", dataObject.ConnectionError);
						break;
				}
			}
			catch (Exception err)
			{
				Log.Instance(typeof(GNSSPacketConverter)).Error(err.Message, err);
				throw;
			}
		}

		//---------------------------------------------------------------------
		protected virtual void ToOmniSTARServiceType(OmniSTARServiceType service, MemoryStream stream)
		{
			try
			{
				// Shared by the OmniSTAR settings writer and the OmniSTAR status writer, which
				// both take the same 0 to 8 service values.
				switch (service)
				{
					case OmniSTARServiceType.Off:
						StreamAccessor.Write(stream, (byte)WireOmniSTARServiceType.Off);
						break;
					case OmniSTARServiceType.AutoTrack:
						StreamAccessor.Write(stream, (byte)WireOmniSTARServiceType.AutoTrack);
						break;
					case OmniSTARServiceType.HP:
						StreamAccessor.Write(stream, (byte)WireOmniSTARServiceType.HP);
						break;
					case OmniSTARServiceType.VBS:
						StreamAccessor.Write(stream, (byte)WireOmniSTARServiceType.VBS);
						break;
					case OmniSTARServiceType.XP:
						StreamAccessor.Write(stream, (byte)WireOmniSTARServiceType.XP);
						break;
					case OmniSTARServiceType.HPXP:
						StreamAccessor.Write(stream, (byte)WireOmniSTARServiceType.HPXP);
						break;
					case OmniSTARServiceType.G2:
						StreamAccessor.Write(stream, (byte)WireOmniSTARServiceType.G2);
						break;
					case OmniSTARServiceType.HPG2:
						StreamAccessor.Write(stream, (byte)WireOmniSTARServiceType.HPG2);
						break;
					case OmniSTARServiceType.RTX:
						StreamAccessor.Write(stream, (byte)WireOmniSTARServiceType.RTX);
						break;
					default:
						// An unlisted service is written as Off (0) and reported through
						// AssertFail, keeping the payload length unchanged.
						StreamAccessor.Write(stream, (byte)WireOmniSTARServiceType.Off);
						AssertFail("Unknown OmniSTAR Service Type.", "Service={0:X2}", service);
						break;
				}
			}
			catch (Exception err)
			{
				Log.Instance(typeof(GNSSPacketConverter)).Error(err.Message, err);
				throw;
			}
		}
	}
}
