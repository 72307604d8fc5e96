/*
 * Describes how to reach an internet correction source: server type, source base, an optional Uri
 * and optional NTRIP settings. Constructors cover four setups: the RTX server default, an NTRIP
 * mount point, an explicit server with a Uri, and NTRIP with full settings. Clone and the copy
 * constructor duplicate the settings, and Equals compares all four members after a runtime type
 * check.
 */
using System;
using System.Globalization;
using Brimeto.GalneNix.GNSS.Corrections;

namespace Brimeto.GalneNix.GNSS.System.GNSS.RTC.Settings
{
	public class RTCSettingsInternet : IEquatable<IRTCSettingsInternet>, IRTCSettingsInternet
	{
		private InternetServerType m_server;

		private SourceBaseType m_sourceBase;

		private Uri m_uri;

		private ISettingsNTRIP m_ntripSettings;

		public InternetServerType Server
		{
			get
			{
				return m_server;
			}
			set
			{
				m_server = value;
			}
		}

		public SourceBaseType SourceBase
		{
			get
			{
				return m_sourceBase;
			}
			set
			{
				m_sourceBase = value;
			}
		}

		public Uri Uri
		{
			get
			{
				return m_uri;
			}
			set
			{
				m_uri = value;
			}
		}

		public ISettingsNTRIP NTRIPSettings
		{
			get
			{
				return m_ntripSettings;
			}
			set
			{
				m_ntripSettings = value;
			}
		}

		public override string ToString()
		{
			// A null Uri or null NTRIP settings print as <null> rather than an empty slot.
			return string.Format(CultureInfo.InvariantCulture, "[Server={0}, SourceBase={1}, URI={2}, NTRIP={3}]", new object[4]
			{
				Server,
				SourceBase,
				(Uri == null) ? "<null>" : Uri,
				(NTRIPSettings == null) ? "<null>" : NTRIPSettings
			});
		}

		public RTCSettingsInternet()
		{
			Server = InternetServerType.RTXSRV;
			SourceBase = SourceBaseType.RTX;
			Uri = null;
			NTRIPSettings = null;
		}

		public RTCSettingsInternet(string mountPoint)
		{
			Server = InternetServerType.NTRIP;
			SourceBase = SourceBaseType.RTX;
			Uri = null;
			// The mount point is wrapped in a source-table entry; the other two SettingsNTRIP
			// arguments are passed as null.
			NTRIPSettings = new SettingsNTRIP(new NTRIPSourceTableEntry(mountPoint), null, null);
		}

		public RTCSettingsInternet(InternetServerType server, SourceBaseType sourceBase, Uri uri)
		{
			Server = server;
			SourceBase = sourceBase;
			Uri = uri;
			NTRIPSettings = null;
		}

		public RTCSettingsInternet(SourceBaseType sourceBase, Uri uri, ISettingsNTRIP ntripSettings)
		{
			Server = InternetServerType.NTRIP;
			SourceBase = sourceBase;
			Uri = uri;
			NTRIPSettings = ntripSettings;
		}

		/// <summary>
		/// other must not be null. NTRIPSettings is cloned so the copy does not share it, while the
		/// Uri reference is shared. If the source has no NTRIP settings, the field stays null.
		/// </summary>
		public RTCSettingsInternet(IRTCSettingsInternet other)
		{
			Server = other.Server;
			SourceBase = other.SourceBase;
			Uri = other.Uri;
			if (other.NTRIPSettings != null)
			{
				NTRIPSettings = other.NTRIPSettings.Clone();
			}
		}

		public virtual IRTCSettingsInternet Clone()
		{
			return new RTCSettingsInternet(this);
		}

		public static bool operator ==(RTCSettingsInternet first, IRTCSettingsInternet second)
		{
			return object.Equals(first, second);
		}

		public static bool operator !=(RTCSettingsInternet first, IRTCSettingsInternet second)
		{
			return !(first == second);
		}

		public override bool Equals(object other)
		{
			return Equals(other as IRTCSettingsInternet);
		}

		public bool Equals(IRTCSettingsInternet other)
		{
			if (ReferenceEquals(other, null))
			{
				return false;
			}
			if (ReferenceEquals(this, other))
			{
				return true;
			}
			if (GetType() != other.GetType())
			{
				return false;
			}
			// Uri and NTRIPSettings go through object.Equals, so two nulls match and non-null
			// values use their own Equals.
			if (object.Equals(Uri, other.Uri) && Server == other.Server && SourceBase == other.SourceBase)
			{
				return object.Equals(NTRIPSettings, other.NTRIPSettings);
			}
			return false;
		}

		public override int GetHashCode()
		{
			return 0;
		}
	}
}
