#region Using statements
using System;
using System.Linq;
using System.Globalization;

using Brimeto.GalneNix.Core;
using Brimeto.GalneNix.GNSS.Core.Algorithms;
#endregion

namespace Brimeto.GalneNix.GNSS.Corrections
{
	/// <summary>
	/// Holds one entry of the Source Table returned by an NTRIP Caster when connected as a client.
	/// </summary>
	public class NTRIPSourceTableEntry : IEquatable<NTRIPSourceTableEntry>
	{
		#region Type enumerations
		/// <summary>
		/// Carrier phase data support
		/// </summary>
		public enum CarrierPhaseType : int
		{
			/// <summary>
			/// No carrier phase data
			/// </summary>
			None = 0,
			/// <summary>
			/// single-frequency carrier phase observations
			/// </summary>
			SingleFrequency = 1,
			/// <summary>
			/// dual-frequency carrier phase observations
			/// </summary>
			DualFrequency = 2
		}
		/// <summary>
		/// <para>
		/// The optional authentication scheme overrides the value
		/// defined on the service level. This allows to optimize the
		/// transmission, when using authentication on the service
		/// level, for example to download the source table from the
		/// NTRIP Broadcaster in general and to identify the available
		/// streams.
		/// </para>
		/// <para>
		/// Currently these authentication schemes are supported:
		/// 'B' for HTTP basic authentication; 'D' for HTTP digest
		/// authentication corresponding to RFC2617, see Appendix C and
		/// [8]. The authentication is based on an NTRIP username and
		/// password.
		/// </para>
		/// </summary>
		public enum AuthenticationType : int
		{
			/// <summary>
			/// No authentication
			/// </summary>
			None = 0,
			/// <summary>
			/// Basic authentication
			/// </summary>
			Basic = 1,
			/// <summary>
			/// Digest authentication
			/// </summary>
			Digest = 2
		}
		#endregion

		#region Properties

		/// <summary>
		/// <para>
		/// Stream, data stream identifier of up to 16
		/// characters. The identifier does not need to have
		/// any relationship to a subordinated mountpoint.
		/// </para>
		/// </summary>
		public string MountPoint { get; set; }
		/// <summary>
		/// SourceID, reference station identifier. In the case of
		/// RTCM messages Types 1,3,9, and 14 where the
		/// reference station id is not used in the message or is not
		/// available, the product ID of Message Type 23 applies
		/// </summary>
		public string SourceID { get; set; }
		/// <summary>
		/// Format, format of data stream such as RTCM 2.1, RTCM
		/// 2.3, RTCM 3.0, RTCM 3.1, RTCA, CMR, CMR+, etc.
		/// </summary>
		public string Format { get; set; }
		/// <summary>
		/// Format-details, details of the message type of the
		/// data stream as a comma-separated list. For details
		/// see Appendix A. Multiple entries are not allowed
		/// per mountpoint.
		/// </summary>
		public string FormatDetails { get; set; }
		/// <summary>
		/// Carrier, carrier phase data indicator
		/// </summary>
		public CarrierPhaseType CarrierPhase { get; set; }
		/// <summary>
		/// Navigation-system, navigation system type and corresponding tracked
		/// signals such as GPS, GLONASS, GPS+GLONASS, WAAS+EGNOS+MSAS, or other.
		/// </summary>
		public string NavigationSystems { get; set; }
		/// <summary>
		/// Network, name of the local or regional reference
		/// station network to which the data stream belongs
		/// </summary>
		public string Network { get; set; }
		/// <summary>
		/// Country, country code, see [17] reference
		/// </summary>
		public string Country { get; set; }
		/// <summary>
		/// Latitude, approximate latitude of the reference
		/// station rounded to the nearest degree
		/// </summary>
		public double Latitude { get; set; }
		/// <summary>
		/// Longitude, approximate longitude of the reference
		/// station rounded to the nearest degree
		/// </summary>
		public double Longitude { get; set; }
		/// <summary>
		/// If a Nmea string has to be transmitted as input data for this reference station. ('Y meaning Yes')
		/// </summary>
		public bool RequiresPosition { get; set; }
		/// <summary>
		/// If networked solutions are transmitted for this reference station. ('Y meaning Yes')
		/// </summary>
		public bool NetworkedSolutions { get; set; }
		/// <summary>
		/// Identifier of the generator, software or model
		/// </summary>
		public string Generator { get; set; }
		/// <summary>
		/// Compression/Encryption algorithm, none, Gzip or other
		/// </summary>
		public string CompressionAlgorithm { get; set; }
		/// <summary>
		/// Authentication, optimized authentication scheme, see further below
		/// </summary>
		public AuthenticationType Authentication { get; set; }
		/// <summary>
		/// Fee of this stream. ('Y meaning Yes')
		/// </summary>
		public bool UsageFee { get; set; }
		/// <summary>
		/// Bitrate, maximum bit rate, approximate value in bps
		/// </summary>
		public int BitRate { get; set; }
		/// <summary>
		/// Miscellaneous information as a small-case text string
		/// </summary>
		public string Misc { get; set; }
		/// <summary>
		/// Distance in kilometres from the position supplied when parsing.
		/// </summary>
		public double DistanceKM { get; set; }
		/// <summary>
		/// Retrieves a (multi-line) string of all the base station properties
		/// </summary>
		public override string ToString()
		{
			return NTRIPSourceTableEntry.ToString(this);
		}
		#endregion

		#region Construction
		/// <summary>
		/// Creates new instance.
		/// </summary>
		public NTRIPSourceTableEntry()
		{
			this.CarrierPhase = CarrierPhaseType.None;
			this.Latitude = EmbeddedArrays.GetDouble(2);
			this.Longitude = EmbeddedArrays.GetDouble(2);
			this.RequiresPosition = false;
			this.NetworkedSolutions = false;
			this.Authentication = AuthenticationType.None;
			this.UsageFee = false;
			this.BitRate = 0;
			// NaN marks that no distance has been computed; only the FromString overloads that
			// take a position fill it in.
			this.DistanceKM = double.NaN;
		}
		/// <summary>
		/// Creates new instance.
		/// </summary>
		/// <param name="mountPoint">initial mountPoint string</param>
		public NTRIPSourceTableEntry(string mountPoint)
		{
			this.MountPoint = mountPoint;
			this.CarrierPhase = CarrierPhaseType.None;
			this.Latitude = EmbeddedArrays.GetDouble(2);
			this.Longitude = EmbeddedArrays.GetDouble(2);
			this.RequiresPosition = false;
			this.NetworkedSolutions = false;
			this.Authentication = AuthenticationType.None;
			this.UsageFee = false;
			this.BitRate = 0;
			this.DistanceKM = double.NaN;
		}
		/// <summary>
		/// Copy constructor.
		/// </summary>
		/// <param name="other">instance to copy out</param>
		public NTRIPSourceTableEntry(
			NTRIPSourceTableEntry other)
		{
			// Strings are immutable, so copying the references yields an independent entry.
			this.MountPoint = other.MountPoint;
			this.SourceID = other.SourceID;
			this.Format = other.Format;
			this.FormatDetails = other.FormatDetails;
			this.CarrierPhase = other.CarrierPhase;
			this.NavigationSystems = other.NavigationSystems;
			this.Network = other.Network;
			this.Country = other.Country;
			this.Latitude = other.Latitude;
			this.Longitude = other.Longitude;
			this.RequiresPosition = other.RequiresPosition;
			this.NetworkedSolutions = other.NetworkedSolutions;
			this.Generator = other.Generator;
			this.CompressionAlgorithm = other.CompressionAlgorithm;
			this.Authentication = other.Authentication;
			this.UsageFee = other.UsageFee;
			this.BitRate = other.BitRate;
			this.Misc = other.Misc;
			this.DistanceKM = other.DistanceKM;
		}
		/// <summary>
		/// Clone method
		/// </summary>
		/// <returns>copy of this entry</returns>
		public NTRIPSourceTableEntry Clone()
		{
			return new NTRIPSourceTableEntry(this);
		}
		#endregion

		#region Compare
		/// <summary>
		/// Test for equality
		/// </summary>
		/// <param name="first">First item to test</param>
		/// <param name="second">Second item to test</param>
		/// <returns>true if equal</returns>
		public static bool operator ==(
			NTRIPSourceTableEntry first,
			NTRIPSourceTableEntry second)
		{
			// Object.Equals handles null on either side before calling the overridden Equals, so
			// comparing two null references gives true without throwing.
			return Object.Equals(first, second);
		}
		/// <summary>
		/// Test for inequality
		/// </summary>
		/// <param name="first">First item to test</param>
		/// <param name="second">Second item to test</param>
		/// <returns>true if inequal</returns>
		public static bool operator !=(
			NTRIPSourceTableEntry first,
			NTRIPSourceTableEntry second)
		{
			return !(first == second);
		}
		/// <summary>
		/// Test for equality
		/// </summary>
		/// <returns>true if the same</returns>
		public override bool Equals(object other)
		{
			return this.Equals(
				other as NTRIPSourceTableEntry);
		}
		/// <summary>
		/// Test for equality
		/// </summary>
		/// <returns>true if the same</returns>
		public bool Equals(NTRIPSourceTableEntry other)
		{
			// Equality is null-safe and requires the exact same runtime type, so a derived
			// instance never equals a base instance with identical fields.
			bool result = Object.ReferenceEquals(other, null) == false;

			if (result == true)
			{
				result = Object.ReferenceEquals(
					this,
					other);

				if (result == false)
				{
					result = this.GetType() == other.GetType();

					if (result == true)
					{
						// All text fields compare case-insensitively under the invariant culture;
						// this must stay in step with GetHashCode, which uses the same comparer on
						// MountPoint.
						result = StringComparer.InvariantCultureIgnoreCase.Equals(
							this.MountPoint,
							other.MountPoint) &&
								StringComparer.InvariantCultureIgnoreCase.Equals(
									this.SourceID,
									other.SourceID) &&
								StringComparer.InvariantCultureIgnoreCase.Equals(
									this.Format,
									other.Format) &&
								StringComparer.InvariantCultureIgnoreCase.Equals(
									this.FormatDetails,
									other.FormatDetails) &&
								this.CarrierPhase == other.CarrierPhase &&
								StringComparer.InvariantCultureIgnoreCase.Equals(
									this.NavigationSystems,
									other.NavigationSystems) &&
								StringComparer.InvariantCultureIgnoreCase.Equals(
									this.Network,
									other.Network) &&
								StringComparer.InvariantCultureIgnoreCase.Equals(
									this.Country,
									other.Country) &&
								this.Latitude == other.Latitude &&
								this.Longitude == other.Longitude &&
								this.RequiresPosition == other.RequiresPosition &&
								this.NetworkedSolutions == other.NetworkedSolutions &&
								StringComparer.InvariantCultureIgnoreCase.Equals(
									this.Generator,
									other.Generator) &&
								StringComparer.InvariantCultureIgnoreCase.Equals(
									this.CompressionAlgorithm,
									other.CompressionAlgorithm) &&
								this.Authentication == other.Authentication &&
								this.UsageFee == other.UsageFee &&
								this.BitRate == other.BitRate &&
								StringComparer.InvariantCultureIgnoreCase.Equals(
									this.Misc,
									other.Misc) &&
								((Double.IsNaN(this.DistanceKM) && Double.IsNaN(other.DistanceKM)) || (this.DistanceKM == other.DistanceKM));
					}
				}
			}
			return result;
		}
		/// <summary>
		/// Retrieves unique hashcode
		/// </summary>
		/// <returns>hashcode</returns>
		public override int GetHashCode()
		{
			// Only MountPoint is hashed, so entries that are equal always share a hash; a null
			// mount point hashes to 0.
			return this.MountPoint == null ? 0 : StringComparer.InvariantCultureIgnoreCase.GetHashCode(this.MountPoint);
		}
		#endregion

		#region Output methods
		/// <summary>
		/// Generates a (multi-line) text representation of this entry
		/// </summary>
		/// <param name="entry">entry to generate</param>
		public static string ToString(NTRIPSourceTableEntry entry)
		{
			string
				YesNo,
				AuthType = "";

			// The carrier indicator is printed only as Y or N, so single- and dual-frequency both
			// become "Y" and the distinction is lost in the output.
			switch (entry.CarrierPhase)
			{
			case CarrierPhaseType.SingleFrequency:
				YesNo = "Y";
				break;
			case CarrierPhaseType.DualFrequency:
				YesNo = "Y";
				break;
			case CarrierPhaseType.None:
			default:
				YesNo = "N";
				break;
			}

			switch (entry.Authentication)
			{
			case AuthenticationType.Basic:
				AuthType = "Basic";
				break;
			case AuthenticationType.Digest:
				AuthType = "Digest";
				break;
			case AuthenticationType.None:
			default:
				AuthType = "None";
				break;
			}

			// One field per line, each followed by " > ", in the same order as the parser reads
			// them. DistanceKM is not printed, and null text fields appear as empty lines.
			return
				entry.MountPoint + " > " + Environment.NewLine +
				entry.SourceID + " > " + Environment.NewLine +
				entry.Format + " > " + Environment.NewLine +
				entry.FormatDetails + " > " + Environment.NewLine +
				YesNo + " > " + Environment.NewLine +
				entry.NavigationSystems + " > " + Environment.NewLine +
				entry.Network + " > " + Environment.NewLine +
				entry.Country + " > " + Environment.NewLine +
				entry.Latitude.ToString("N4", CultureInfo.InvariantCulture) + " > " + Environment.NewLine +
				entry.Longitude.ToString("N4", CultureInfo.InvariantCulture) + " > " + Environment.NewLine +
				(entry.RequiresPosition ? "Y" : "N") + " > " + Environment.NewLine +
				(entry.NetworkedSolutions ? "Y" : "N") + " > " + Environment.NewLine +
				entry.Generator + " > " + Environment.NewLine +
				entry.CompressionAlgorithm + " > " + Environment.NewLine +
				AuthType + " > " + Environment.NewLine +
				(entry.UsageFee ? "Y" : "N") + " > " + Environment.NewLine +
				entry.BitRate.ToString(CultureInfo.InvariantCulture) + " > " + Environment.NewLine +
				entry.Misc + " > " + Environment.NewLine;
		}
		#endregion

		#region Type conversion
		/// <summary>
		/// Converts from supplied string to NTRIPSourceTableEntryReturns new instance.
		/// </summary>
		/// <param name="fields">source string</param>
		/// <returns>new populated instance</returns>
		public static NTRIPSourceTableEntry FromString(string[] fields)
		{
			// Parses without computing a distance, so DistanceKM stays NaN.
			return FromString(
				fields,
				false,
				0,
				0);
		}
		/// <summary>
		/// Converts from supplied string to NTRIPSourceTableEntryReturns new instance.
		/// </summary>
		/// <param name="value">source string</param>
		/// <returns>new populated instance</returns>
		public static NTRIPSourceTableEntry FromString(string value)
		{
			// A null or empty line returns null; otherwise the line is split on single spaces
			// only, so consecutive spaces produce empty fields that shift every later field by
			// one.
			return string.IsNullOrEmpty(value) ?
				null :
				FromString(
					value.Split(new char[] { ' ' }),
					false,
					0,
					0);
		}
		/// <summary>
		/// Converts from supplied string to NTRIPSourceTableEntryReturns new instance.
		/// Note: This method appends the calculated DistanceKM
		/// </summary>
		/// <param name="fields">source string</param>
		/// <returns>new populated instance</returns>
		public static NTRIPSourceTableEntry FromString(string[] fields, double latitudeRadians, double longitudeRadians)
		{
			return FromString(
				fields,
				true,
				latitudeRadians,
				longitudeRadians);
		}
		/// <summary>
		/// Converts from supplied string to NTRIPSourceTableEntryReturns new instance.
		/// Note: This method appends the calculated DistanceKM
		/// </summary>
		/// <param name="value">source string</param>
		/// <returns>new populated instance</returns>
		public static NTRIPSourceTableEntry FromString(string value, double latitudeRadians, double longitudeRadians)
		{
			// Same splitting rule as the overload without a position, but DistanceKM is also
			// computed from the given radians.
			return string.IsNullOrEmpty(value) ?
				null :
				FromString(
					value.Split(new char[] { ' ' }),
					true,
					latitudeRadians,
					longitudeRadians);
		}
		/// <summary>
		/// Converts from supplied string to NTRIPSourceTableEntryReturns new instance.
		/// </summary>
		/// <param name="fields">fields</param>
		/// <param name="addDistance">true to calculate DistanceKM field</param>
		/// <returns>new populated instance</returns>
		private static NTRIPSourceTableEntry FromString(
			string[] fields,
			bool addDistance,
			double latitudeRadians,
			double longitudeRadians)
		{
			if (fields == null || fields.Length == 0)
			{
				return null;
			}

			NTRIPSourceTableEntry entry = null;

			try
			{
				entry = new NTRIPSourceTableEntry();

				int
					i = -1;

				// A leading "STR" record tag is skipped by starting the index one further, so the
				// mount point is read from fields[1] instead of fields[0]; without the tag,
				// fields[0] is the mount point.
				if (fields[0].Trim().Equals("STR", StringComparison.InvariantCultureIgnoreCase))
				{
					i += 1;
				}

				// The entry is created again here, replacing the instance made at the start of the
				// try block.
				entry = new NTRIPSourceTableEntry();

				// Each field is read in its own try block, so a missing or unparsable field leaves
				// that property at its constructor default and parsing continues. The index still
				// advances on a failed parse, so later fields stay aligned; a short array simply
				// leaves the remaining properties unset.
				try
				{
					entry.MountPoint = fields[++i];
				}
				catch (Exception) { }
				try
				{
					entry.SourceID = fields[++i];
				}
				catch (Exception) { }
				try
				{
					entry.Format = fields[++i];
				}
				catch (Exception) { }
				try
				{
					entry.FormatDetails = fields[++i];
				}
				catch (Exception) { }
				try
				{
					// The parsed integer is cast without range checking, so a value such as 5
					// yields an undefined CarrierPhaseType rather than an error; ToString then
					// prints it as "N".
					entry.CarrierPhase = (NTRIPSourceTableEntry.CarrierPhaseType)
					Int32.Parse(
						fields[++i],
						CultureInfo.InvariantCulture);
				}
				catch (Exception) { }
				try
				{
					entry.NavigationSystems = fields[++i];
				}
				catch (Exception) { }
				try
				{
					entry.Network = fields[++i];
				}
				catch (Exception) { }
				try
				{
					entry.Country = fields[++i];
				}
				catch (Exception) { }
				try
				{
					// Parsed as float and widened to double, so the stored value carries float
					// precision.
					entry.Latitude =
						float.Parse(
							fields[++i],
							CultureInfo.InvariantCulture);
				}
				catch (Exception) { }
				try
				{
					entry.Longitude =
						float.Parse(
							fields[++i],
							CultureInfo.InvariantCulture);
				}
				catch (Exception) { }
				try
				{
					// Only the integer 1 gives true; any other number gives false, and a
					// non-numeric value such as "Y" throws inside the try and leaves the default
					// false.
					entry.RequiresPosition =
						Int32.Parse(
							fields[++i],
							CultureInfo.InvariantCulture) == 1 ? true : false;
				}
				catch (Exception) { }
				try
				{
					entry.NetworkedSolutions =
						Int32.Parse(
							fields[++i],
							CultureInfo.InvariantCulture) == 1 ? true : false;
				}
				catch (Exception) { }
				try
				{
					entry.Generator = fields[++i];
				}
				catch (Exception) { }
				try
				{
					entry.CompressionAlgorithm = fields[++i];
				}
				catch (Exception) { }
				try
				{
					// Unrecognised schemes fall to None; the single letters of the source table
					// and the full words "basic" and "digest" are matched.
					switch (fields[++i].Trim().ToLower(CultureInfo.InvariantCulture))
					{
					case "b":
					case "basic":
						entry.Authentication = NTRIPSourceTableEntry.AuthenticationType.Basic;
						break;
					case "d":
					case "digest":
						entry.Authentication = NTRIPSourceTableEntry.AuthenticationType.Digest;
						break;
					case "none":
					default:
						entry.Authentication = NTRIPSourceTableEntry.AuthenticationType.None;
						break;
					}
				}
				catch (Exception) { }
				try
				{
					// Unlike the two flags above, this one is a letter comparison: only "Y" in any
					// case gives true.
					entry.UsageFee = fields[++i].Equals("Y", StringComparison.InvariantCultureIgnoreCase);
				}
				catch (Exception) { }
				try
				{
					entry.BitRate =
					Int32.Parse(
						fields[++i],
						CultureInfo.InvariantCulture);
				}
				catch (Exception) { }
				try
				{
					entry.Misc = fields[++i];
				}
				catch (Exception) { }
				try
				{
					// The caller's position is expected in radians while the entry's coordinates
					// are in degrees, so only the entry side is converted. If the latitude or
					// longitude failed to parse, the constructor defaults are used here, and if
					// the distance call throws, DistanceKM stays NaN.
					if (addDistance)
					{
						entry.DistanceKM =
							DistanceConverter.FromPositionKM(
								latitudeRadians,
								longitudeRadians,
								entry.Latitude * DistanceConverter.Deg2Rad,
								entry.Longitude * DistanceConverter.Deg2Rad);
					}
				}
				catch (Exception) { }
			}
			catch (Exception Exception)
			{
				// Failures outside the per-field blocks are logged and then rethrown, so callers
				// see the exception rather than a null.
				Log.Instance<NTRIPSourceTableEntry>(entry).Error(
					Exception.Message,
					Exception);

				throw;
			}

			return entry;
		}
		#endregion
	}
}
