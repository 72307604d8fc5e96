/*
 * Parses a comma-separated receiver description into the read-only properties of ReceiverReport;
 * within each field, colons separate a tag from its values. The constructor trims each tag and
 * matches it case-insensitively, fills the property that tag maps to, and ignores unknown tags; a
 * repeated tag overwrites the earlier result. RCVROPT values become a ParsedFields, STOREV, BVER
 * and BUILD values become VersionInfo objects, and the rest are kept as raw strings. Any parse
 * failure is logged and ends the loop, so properties from earlier fields stay set and later ones
 * stay null.
 */
using System;
using System.Globalization;
using System.Collections.ObjectModel;
using Brimeto.GalneNix.GNSS.System.Core;
using Brimeto.GalneNix.Core;

internal sealed class ReceiverReport
{
    /// <summary>
    /// Positional values of the RCVROPT field: five integers followed by two single characters.
    /// Each is left at 0 or '\0' when its sub-field is absent or empty.
    /// </summary>
    public class ParsedFields
    {
        public int Major { get; set; }
        public int Minor { get; set; }
        public int Build { get; set; }
        public int Revision { get; set; }
        public int Patch { get; set; }
        public char Prefix { get; set; }
        public char Suffix { get; set; }
    }

    public class Header
    {
        public string Name { get; set; }
        public int Major { get; set; }
        public int Minor { get; set; }
        public int Build { get; set; }
    }
    /// <summary>
    /// A null strVersionInfo throws inside the try, is logged, and leaves every property null.
    /// Values after the colon are not trimmed, so "SER: X" stores " X" with its leading space.
    /// </summary>
    public ReceiverReport(string strVersionInfo)
    {
        try
        {
            string[] fields = strVersionInfo.Split(new char[] { ',' });

            string[] subFields = null;
            foreach (string field in fields)
            {
                subFields = field.Split(new char[] { ':' });

                // Only the tag is normalized, so " ser " and "SER" both match. Each tag's values
                // are then read from subFields by position.
                switch (subFields[0].ToUpper(CultureInfo.InvariantCulture).Trim())
                {
                    case "SER":
                        if (subFields.Length > 1)
                            this.ProductName = subFields[1];
                        break;
                    case "RCVROPT":
                        // Sub-fields are read in order starting at 1, and an empty sub-field still
                        // advances index, so "RCVROPT:1:2::4" gives Major 1, Minor 2, Build 0,
                        // Revision 4. A non-numeric value throws, and Details is then never
                        // assigned because the assignment comes after all parsing.
                        ParsedFields details = new ParsedFields();
                        int index = 1;
                        string option = null;

                        if (subFields.Length > index)
                        {
                            option = subFields[index];
                            if (!string.IsNullOrEmpty(option))
                                details.Major = int.Parse(option, CultureInfo.InvariantCulture);
                            index++;
                        }

                        if (subFields.Length > index)
                        {
                            option = subFields[index];
                            if (!string.IsNullOrEmpty(option))
                                details.Minor = int.Parse(option, CultureInfo.InvariantCulture);
                            index++;
                        }

                        if (subFields.Length > index)
                        {
                            option = subFields[index];
                            if (!string.IsNullOrEmpty(option))
                                details.Build = int.Parse(option, CultureInfo.InvariantCulture);
                            index++;
                        }

                        if (subFields.Length > index)
                        {
                            option = subFields[index];
                            if (!string.IsNullOrEmpty(option))
                                details.Revision = int.Parse(option, CultureInfo.InvariantCulture);
                            index++;
                        }

                        if (subFields.Length > index)
                        {
                            option = subFields[index];
                            if (!string.IsNullOrEmpty(option))
                                details.Patch = int.Parse(option, CultureInfo.InvariantCulture);
                            index++;
                        }

                        // Only the first character of each of the last two sub-fields is kept; an
                        // empty sub-field here leaves the default '\0'.
                        if (subFields.Length > index && subFields[index++].Length > 0)
                            details.Prefix = subFields[index - 1][0];

                        // The index++ sits after the length test, so it only advances when the
                        // sub-field exists. It runs before the emptiness check, which keeps an
                        // empty prefix from shifting the suffix onto its position.
                        if (subFields.Length > index && subFields[index++].Length > 0)
                            details.Suffix = subFields[index - 1][0];

                        this.Details = details;
                        break;
                    case "IF":
                        if (subFields.Length > 1)
                            this.Model = subFields[1];
                        break;
                    case "STOREV":
                        {
                            // By position, STOREV holds firmware version, firmware date,
                            // application version and application date. The firmware pair feeds
                            // FirmwareVersion and the application pair feeds HardwareVersion.
                            double firmwareVersion = 0;

                            if (subFields.Length > 1)
                            {
                                string version = subFields[1];
                                if (!string.IsNullOrEmpty(version))
                                    firmwareVersion = double.Parse(version, CultureInfo.InvariantCulture);
                            }

                            // Date parts stay 0 when the firmware date sub-field is missing or
                            // empty.
                            int day = 0;
                            int month = 0;
                            int year = 0;

                            if (subFields.Length > 2)
                            {
                                string version = subFields[2];
                                if (!string.IsNullOrEmpty(version))
                                {
                                    // The date is read month first, then day, then year. A string
                                    // that does not parse throws and ends the whole report parse,
                                    // leaving FirmwareVersion unset.
                                    DateTimeFormatInfo dtfi = new DateTimeFormatInfo();
                                    dtfi.ShortDatePattern = "MM/dd/yyyy";
                                    DateTime dt = DateTime.Parse(version, dtfi);

                                    day = dt.Day;
                                    month = dt.Month;
                                    year = dt.Year;
                                }
                            }

                            this.FirmwareVersion = new VersionInfo(firmwareVersion, year, month, day);

                            // The application version defaults to the firmware version. Because
                            // day, month and year are reused, a missing or empty application date
                            // also inherits the firmware date.
                            double appVersion = firmwareVersion;

                            if (subFields.Length > 3)
                            {
                                string version = subFields[3];
                                if (!string.IsNullOrEmpty(version))
                                    appVersion = double.Parse(version, CultureInfo.InvariantCulture);
                            }

                            if (subFields.Length > 4)
                            {
                                string version = subFields[4];
                                if (!string.IsNullOrEmpty(version))
                                {
                                    DateTimeFormatInfo dtfi = new DateTimeFormatInfo();
                                    dtfi.ShortDatePattern = "MM/dd/yyyy";
                                    DateTime dt = DateTime.Parse(version, dtfi);

                                    day = dt.Day;
                                    month = dt.Month;
                                    year = dt.Year;
                                }
                            }

                            this.HardwareVersion = new VersionInfo(appVersion, year, month, day);
                        }
                        break;
                    case "OSC":
                        if (subFields.Length > 1)
                            this.Manufacturer = subFields[1];
                        break;
                    case "OPTION":
                        if (subFields.Length > 1)
                            this.SerialNumber = subFields[1];
                        break;
                    case "CHANGE":
                        if (subFields.Length > 1)
                            this.Label = subFields[1];
                        break;
                    case "BVER":
                        if (subFields.Length > 1)
                        {
                            string item = subFields[1];
                            if (!string.IsNullOrEmpty(item))
                            {
                                // A value that is present but not a number throws here. An empty
                                // or missing value leaves BootVersion null.
                                double bootLoaderVersion = double.Parse(item, CultureInfo.InvariantCulture);
                                this.BootVersion = new VersionInfo(bootLoaderVersion);
                            }
                        }
                        break;
                    case "BUILD":
                        if (subFields.Length > 1)
                        {
                            string item = subFields[1];
                            if (!string.IsNullOrEmpty(item))
                            {
                                double buildVersion = double.Parse(item, CultureInfo.InvariantCulture);
                                // Same rule as BVER: an empty or missing value leaves CoreVersion
                                // null, and a non-numeric one throws.
                                this.CoreVersion = new VersionInfo(buildVersion);
                            }
                        }
                        break;
                    default:
                        break;
                }
            }
        }
        catch (Exception e)
        {
            // The exception is only logged, not rethrown, so callers can get a partly filled
            // report and must check each property for null.
            Log.Instance(this).Error(e.Message, e);
        }
    }

    public string ProductName { get; private set; }
    public ParsedFields Details { get; private set; }
    public string Model { get; private set; }
    /// <summary>
    /// FirmwareVersion and HardwareVersion are assigned together, and only while handling a STOREV
    /// field that parsed without error.
    /// </summary>
    public IVersionInfo FirmwareVersion { get; private set; }
    public IVersionInfo HardwareVersion { get; private set; }
    public ReadOnlyCollection<string> Options { get; set; }
    public string Manufacturer { get; private set; }
    public string SerialNumber { get; private set; }
    public string Label { get; private set; }
    public IVersionInfo BootVersion { get; private set; }
    public IVersionInfo CoreVersion { get; private set; }
}
