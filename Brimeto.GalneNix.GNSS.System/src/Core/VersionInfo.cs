/*
 * Represents a version as integer Major and Minor parts plus an optional Date. Value and
 * DoubleValue pack the pair into one number with Minor in four fractional digits, so Major 3 and
 * Minor 250 read as 3.025. ToString and the string constructor instead use the text form
 * major.minor, with an optional date after a space. The AtLeast overloads build a temporary
 * version from their arguments and pass it to the AtLeast overload that takes a version object.
 */
using System;
using System.Globalization;

namespace Brimeto.GalneNix.GNSS.System.Core
{
    /// <inheritdoc />
    public partial class VersionInfo : ICloneable, IVersionInfo
    {
        /// <inheritdoc />
        public decimal Value
        {
            // Minor is divided by 10000, so Minor 5 gives 3.0005, and a Minor of 10000 or more
            // spills into the integer part.
            get { return Major + ((decimal)Minor / 10000); }
            set
            {
                // The cast truncates toward zero, and the fraction is scaled by 10000 and
                // truncated again. For example, 3.02509 gives Major 3 and Minor 250, dropping the
                // fifth digit, and -1.5 gives Major -1 and Minor -5000.
                Major = (int)value;
                decimal decimalPart = (value % 1) * 10000;
                Minor = (int)decimalPart;
            }
        }

        /// <inheritdoc />
        public double DoubleValue
        {
            get { return Major + (Minor / 10000.0); }
            set
            {
                Major = (int)value;
                // The double is converted to decimal before the remainder is taken, so the
                // fraction is scaled in decimal arithmetic; 2.5 gives Major 2 and Minor 5000.
                decimal decimalPart = ((decimal)value % 1) * 10000;
                Minor = (int)decimalPart;
            }
        }

        /// <inheritdoc />
        public DateTime? Date { get; set; }
        /// <inheritdoc />
        public int Major { get; set; }
        /// <inheritdoc />
        public int Minor { get; set; }

        /// <inheritdoc />
        public VersionInfo(decimal value)
        {
            Value = value;
            Date = null;
        }

        /// <inheritdoc />
        public VersionInfo(double value)
        {
            DoubleValue = value;
            Date = null;
        }

        /// <inheritdoc />
        public VersionInfo(int major, int minor)
        {
            Major = major;
            Minor = minor;
            Date = null;
        }

        /// <inheritdoc />
        public VersionInfo(decimal value, int year, int month, int day)
        {
            Value = value;
            Date = new DateTime(year, month, day);
        }

        /// <inheritdoc />
        public VersionInfo(double value, int year, int month, int day)
        {
            DoubleValue = value;
            Date = new DateTime(year, month, day);
        }

        /// <inheritdoc />
        public VersionInfo(decimal value, DateTime dateTime)
        {
            Value = value;
            Date = dateTime;
        }

        /// <inheritdoc />
        public VersionInfo(double value, DateTime dateTime)
        {
            DoubleValue = value;
            Date = dateTime;
        }

        /// <inheritdoc />
        public VersionInfo(int major, int minor, int year, int month, int day)
        {
            Major = major;
            Minor = minor;
            Date = new DateTime(year, month, day);
        }

        /// <inheritdoc />
        public VersionInfo(string version)
        {
            // Splits on single spaces. The first token needs at least two dot-separated integers,
            // otherwise Parse or the index throws. A second token is parsed as an
            // invariant-culture date, and any further tokens are ignored; "4.7" gives Major 4,
            // Minor 7 and no Date.
            string[] parts = version.Trim().Split(' ');
            if (parts.Length > 0) {
                string[] numbers = parts[0].Split('.');
                Major = Int32.Parse(numbers[0]);
                Minor = Int32.Parse(numbers[1]);
            }

            if (parts.Length > 1) {
                Date = DateTime.Parse(parts[1], DateTimeFormatInfo.InvariantInfo);
            }
        }

        /// <inheritdoc />
        public bool AtLeast(int major, int minor)
        {
            return AtLeast(new VersionInfo(major, minor));
        }

        /// <inheritdoc />
        public bool AtLeast(int major, int minor, int year, int month, int day)
        {
            return AtLeast(new VersionInfo(major, minor, year, month, day));
        }

        /// <inheritdoc />
        public object Clone()
        {
            return new VersionInfo(this);
        }

        /// <inheritdoc />
        public override string ToString()
        {
            // Minor is printed as a plain integer, so Major 3 with Minor 5 prints "3.5" although
            // its Value is 3.0005. The invariant yyyy-MM-dd date keeps the text readable by the
            // string constructor.
            switch (Date)
            {
                case null:
                    return $"{Major.ToString(NumberFormatInfo.InvariantInfo)}.{Minor.ToString(NumberFormatInfo.InvariantInfo)}";
                default:
                    return $"{Major.ToString(NumberFormatInfo.InvariantInfo)}.{Minor.ToString(NumberFormatInfo.InvariantInfo)} {Date.Value.ToString("yyyy-MM-dd", DateTimeFormatInfo.InvariantInfo)}";
            }
        }

        /// <summary>
        /// Construct an empty VersionInfo
        /// </summary>
        protected VersionInfo()
        {
        }

        /// <summary>
        /// Construct a new VersionInfo from another VersionInfo-like argument
        /// </summary>
        /// <param name="version">Version to copy</param>
        private VersionInfo(IVersionInfo version)
        {
            Major = version.Major;
            Minor = version.Minor;
            Date = version.Date;
        }
    }
}
