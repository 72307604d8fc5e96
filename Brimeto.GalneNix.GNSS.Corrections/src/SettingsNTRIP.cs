using System;
using System.Globalization;

namespace Brimeto.GalneNix.GNSS.Corrections
{
    /// <summary>
    /// Implements <see cref="ISettingsNTRIP"/>.
    /// </summary>
    public class SettingsNTRIP : ISettingsNTRIP, IEquatable<ISettingsNTRIP>
    {
        /// <summary>
        /// NTRIP source details (mountpoint, etc.).
        /// </summary>
        public NTRIPSourceTableEntry SourceDetails { get; set; }

        /// <summary>
        /// User ID for the NTRIP server.
        /// </summary>
        public string Username { get; set; }

        /// <summary>
        /// Password for the NTRIP server.
        /// </summary>
        public string Password { get; set; }

        /// <summary>
        /// Shows the NTRIP settings.
        /// </summary>
        /// <returns>The NTRIP configuration settings as a string.</returns>
        public override string ToString()
        {
            return string.Format(CultureInfo.InvariantCulture, "SourceDetails: {0}, Username: {1}, Password: {2}", (SourceDetails != null) ? SourceDetails : "(null)", (Username != null) ? Username : "(null)", (Password != null) ? "********" : "(null)");
        }

        ///<overloads>
        /// Initialises an instance of this <see cref="SettingsNTRIP"/> class.
        ///</overloads>
        /// <summary>
        /// Default constructor
        /// </summary>
        public SettingsNTRIP()
        {
            SourceDetails = null;
            Username = null;
            Password = null;
        }

        /// <summary>
        /// Initialises an instance of this <see cref="SettingsNTRIP"/> class.
        /// </summary>
        /// <param name="sourceDetails">The source details (technically the NTRIP mountpoint source-table entry).</param>
        /// <param name="userID">User Id for the NTRIP server.</param>
        /// <param name="password">Password user Id for the NTRIP server.</param>
        public SettingsNTRIP(NTRIPSourceTableEntry sourceDetails, string userID, string password)
        {
            SourceDetails = sourceDetails;
            Username = userID;
            Password = password;
        }

        /// <summary>
        /// Initialises an instance of this <see cref="SettingsNTRIP"/> class. Copy constructor.
        /// </summary>
        /// <param name="other">The other instance to copy.</param>
        public SettingsNTRIP(ISettingsNTRIP other)
        {
            SourceDetails = other.SourceDetails;
            Username = other.Username;
            Password = other.Password;
        }

        /// <summary>
        /// Create a deep copy of this object; returns an object of the same type as this object.
        /// </summary>
        /// <returns>A deep copy of this object.</returns>
        public virtual ISettingsNTRIP Clone()
        {
            return new SettingsNTRIP(this);
        }

        /// <summary>
        /// Compares two instances of NTRIP settings for matching.
        /// </summary>
        public static bool operator ==(SettingsNTRIP first, ISettingsNTRIP second)
        {
            return System.Object.Equals(first, second);
        }

        /// <summary>
        /// Compares two instances of NTRIP settings for not matching.
        /// </summary>
        public static bool operator !=(SettingsNTRIP first, ISettingsNTRIP second)
        {
            return !(first == second);
        }

        /// <summary>
        /// Test for equality with another object. Implements <see cref="object.Equals(object)"/>.
        /// </summary>
        /// <param name="o">The other object.</param>
        /// <returns>Whether the two objects are considered to be equal.</returns>
        public override bool Equals(object o)
        {
            if (ReferenceEquals(o, null))
            {
                return false;
            }

            if (ReferenceEquals(this, o))
            {
                return true;
            }

            if (GetType() != o.GetType())
            {
                return false;
            }

            SettingsNTRIP other = (SettingsNTRIP)o;

            return
                System.Object.Equals(SourceDetails, other.SourceDetails) &&
                (StringComparer.InvariantCultureIgnoreCase.Equals(Username, other.Username)) &&
                (StringComparer.InvariantCultureIgnoreCase.Equals(Password, other.Password));
        }

        /// <summary>
        /// Test for equality with another <see cref="ISettingsNTRIP"/> object. Implements <see cref="IEquatable{ISettingsNTRIP}"/>.
        /// </summary>
        /// <param name="other">The other <see cref="ISettingsNTRIP"/> object.</param>
        /// <returns>Whether the two objects are considered to be equal.</returns>
        public bool Equals(ISettingsNTRIP other)
        {
            return this.Equals((object)other);
        }

        /// <summary>
        /// Calculates the hash code for this object. Should return the same value for two
        /// objects that are considered equal, and different values for non-equal objects.
        /// </summary>
        /// <returns>A valid hash.</returns>
        public override int GetHashCode()
        {
            return 0;
        }
    }
}
