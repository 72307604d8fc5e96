/*
 * Holds the URI scheme names a connection type accepts, plus an optional default scheme. IsValid
 * checks a URI's scheme against the list while ignoring case. The Equals overloads compare either
 * a single scheme name or another instance's list. Constructors copy the given schemes, so later
 * changes to the caller's collection do not affect the instance.
 */
using System;
using System.Collections.Generic;
using System.Globalization;
using Brimeto.GalneNix.Core.Connections.Schemes;

namespace Brimeto.GalneNix.Connections.Schemes
{
	public class ConnectionScheme : IConnectionScheme, IEquatable<string>
	{
		private readonly List<string> _schemes;

		private string _defaultScheme;

		public IEnumerable<string> SupportedSchemes
		{
			get { return _schemes; }
		}

		public string DefaultScheme
		{
			get { return _defaultScheme; }
			private set { _defaultScheme = value; }
		}

		public ConnectionScheme()
		{
		}

		/// <summary>
		/// The first scheme becomes the default, and an empty array leaves DefaultScheme null.
		/// </summary>
		public ConnectionScheme(params string[] schemes)
		{
			if (schemes == null)
			{
				throw new ArgumentNullException();
			}
			_schemes = new List<string>(schemes);
			if (schemes.Length > 0)
			{
				DefaultScheme = schemes[0];
			}
		}

		public ConnectionScheme(string[] schemes, int defaultIndex)
		{
			if (schemes == null)
			{
				throw new ArgumentNullException();
			}
			_schemes = new List<string>(schemes);
			// The default is set only when defaultIndex lies within the array; for example, index
			// 3 with two schemes leaves it null.
			if (schemes.Length > defaultIndex)
			{
				DefaultScheme = schemes[defaultIndex];
			}
		}

		public ConnectionScheme(ICollection<string> schemes)
		{
			if (schemes == null)
			{
				throw new ArgumentNullException();
			}
			_schemes = new List<string>(schemes);
			if (schemes.Count > 0)
			{
				// The default is the first scheme in the collection's enumeration order.
				using (IEnumerator<string> enumerator = schemes.GetEnumerator())
				{
					if (enumerator.MoveNext())
					{
						DefaultScheme = enumerator.Current;
					}
				}
			}
		}

		public ConnectionScheme(ICollection<string> schemes, string defaultScheme)
		{
			if (schemes == null)
			{
				throw new ArgumentNullException();
			}
			_schemes = new List<string>(schemes);
			// A default that is not present in the collection is ignored, and DefaultScheme stays
			// null.
			if (schemes.Contains(defaultScheme))
			{
				DefaultScheme = defaultScheme;
			}
		}

		public bool IsValid(Uri connectionUri)
		{
			bool valid = false;
			foreach (string scheme in _schemes)
			{
				// string.Compare is called with ignoreCase true, so "TCP" in the list accepts a
				// URI whose scheme is "tcp".
				if (string.Compare(scheme, connectionUri.Scheme, true) != 0)
				{
					continue;
				}
				valid = true;
				return valid;
			}
			return valid;
		}

		public override bool Equals(object other)
		{
			return this.Equals(other as ConnectionScheme);
		}

		public bool Equals(string other)
		{
			// Exact, case-sensitive match against the list.
			return _schemes.Contains(other);
		}

		public bool Equals(ConnectionScheme other)
		{
			// Returns true as soon as one of this list's schemes, lowercased, appears in the
			// other's list. For example, {"Tcp", "udp"} against {"udp"}: "tcp" is not found but
			// "udp" is, so the result is true.
			bool equal = false;
			if (other == null)
			{
				return equal;
			}
			foreach (string scheme in _schemes)
			{
				if (!other._schemes.Contains(scheme.ToLower(CultureInfo.InvariantCulture)))
				{
					continue;
				}
				equal = true;
				return equal;
			}
			return equal;
		}

		public override int GetHashCode()
		{
			// A constant hash code keeps hashing consistent with Equals, which treats instances
			// sharing just one scheme as equal.
			return 0;
		}
	}
}
