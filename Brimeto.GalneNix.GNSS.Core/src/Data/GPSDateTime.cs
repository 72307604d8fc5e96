using System;
using System.Linq;

namespace Brimeto.GalneNix.GNSS.Core.Data
{
	/// <summary>
	/// This class represents Date/Time information as defined by the GPS time-system.
	/// This structure offers methods to convert between different days/dates reference systems.
	/// </summary>
	public sealed partial class GPSDateTime
	{
		#region Member Constants
		/// <summary>
		/// Identifies the number of seconds in a GPS week.
		/// </summary>
		public const double SecondsInWeek = 7 * SecondsInDay;
		/// <summary>
		/// Identifies the number of seconds in a day.
		/// </summary>
		public const double SecondsInDay = 24 * SecondsInHour;
		/// <summary>
		/// Identifies the number of seconds in an hour.
		/// </summary>
		public const double SecondsInHour = 60 * SecondsInMinute;
		/// <summary>
		/// Identifies the number of seconds in a minute.
		/// </summary>
		public const double SecondsInMinute = 60;

		private const uint DaysInWeek = 7;
		private const uint DaysInNormalYear = 365;
		private const uint DaysInLeapYear = 366;
		private const uint FirstYear = 1980;
		private const uint MsInSecond = 1000;
		private const uint MsInMinute = 60 * MsInSecond;
		private const uint MsInHour = 60 * MsInMinute;
		private const uint MsInDay = 24 * MsInHour;
		private const uint MsInWeek = DaysInWeek * MsInDay;
		#endregion

		#region Member variables
		private ushort _nWeek = 0;
		private uint _nTimeOfWeekMS = 0;
		private ushort _nUTCOffsetSecs = 0;

		#endregion

		#region Member Properties

		/// <summary>
		/// Identifies the GPS week number.
		/// </summary>
		public ushort Week
		{
			get { return _nWeek; }
			set { _nWeek = value; }
		}
		/// <summary>
		/// Identifies the time into the current week at which this instance is defined.
		/// </summary>
		public uint TimeOfWeekMS
		{
			get { return _nTimeOfWeekMS; }
			set { _nTimeOfWeekMS = value; }
		}
		/// <summary>
		/// Identifies the current UTC offset from when this date/time represents time.
		/// </summary>
		public ushort UTCOffsetSecs
		{
			get { return _nUTCOffsetSecs; }
			set { _nUTCOffsetSecs = value; }
		}
		/// <summary>
		/// Identifies the current date/time state of this instance in milliseconds from GPS start date.
		/// This value has been adjusted for the current UTC offset.
		/// </summary>
		public ulong TimeMS
		{
			// The result is the elapsed milliseconds plus the UTC offset. For example, week 1, TOW
			// 1000 and offset 18 give 604800000 + 1000 + 18000 = 604819000.
			get { return ((ulong)Week * MsInWeek + TimeOfWeekMS + ((ulong)UTCOffsetSecs * MsInSecond)); }
		}

		#endregion

		#region Static Properties
		/// <summary>
		/// Returns the start of GPS system time
		/// January 5/6 00:00:00 1980 (Sunday).
		/// Adding leap seconds to this date GPSStartDate discovers
		/// UTC date/time.
		/// </summary>
		public static DateTime GPSStartDate
		{
			get
			{
				DateTime gpsStart = new DateTime(1980, 1, 6, 0, 0, 0, DateTimeKind.Utc);
				return (gpsStart);
			}
		}

		#endregion

		#region Constructors
		/// <summary>
		/// Default constructor with default week and time (GPSStartDate).
		/// </summary>
		public GPSDateTime()
		{
			Week = 0;
			TimeOfWeekMS = 0;
			UTCOffsetSecs = 0;
		}
		/// <summary>
		/// Standard constructor for class.
		/// </summary>
		/// <param name="gpsWeek">Provides the GPS week number.</param>
		/// <param name="gpsTimeOfWeekMS">Provides the current time of week in milliseconds.</param>
		public GPSDateTime(ushort gpsWeek, uint gpsTimeOfWeekMS)
		{
			Week = gpsWeek;
			TimeOfWeekMS = gpsTimeOfWeekMS;
			// This constructor and others take the offset from OffsetSeconds, but the default
			// constructor sets the offset to zero.
			UTCOffsetSecs = OffsetSeconds;
		}
		/// <summary>
		/// Standard constructor for class.
		/// </summary>
		/// <param name="gpsTimeOfWeekMS">Provides the current time of week in milliseconds.</param>
		/// <param name="gpsWeek">Provides the GPS week number.</param>
		/// <param name="utcOffsetSecs">Provides the UTC offset in seconds.</param>
		public GPSDateTime(ushort gpsWeek, uint gpsTimeOfWeekMS, ushort utcOffsetSecs)
		{
			Week = gpsWeek;
			TimeOfWeekMS = gpsTimeOfWeekMS;
			UTCOffsetSecs = utcOffsetSecs;
		}
		/// <summary>
		/// Construction for class base on days since GPSStartDate 6 Jan 1980.
		/// </summary>
		/// <param name="daysSince6Jan1980">Provides the number of days since 6 January 1980.</param>
		public GPSDateTime(ushort daysSince6Jan1980) : this()
		{
			// A zero day count leaves the result at GPS start, with the offset left at zero.
			if (0 == daysSince6Jan1980)
				return;
			// Whole weeks come from integer division and the remainder becomes whole days, so no
			// time of day is set. For example, 10 days gives week 1 and TOW 3 * 86400000 =
			// 259200000.
			double week = daysSince6Jan1980 / (double) DaysInWeek;
			Week = (ushort) week;
			week -= Week;
			double ms = Math.Round(week * DaysInWeek);
			TimeOfWeekMS = (uint) (ms * MsInDay);
			UTCOffsetSecs = OffsetSeconds;
		}
		/// <summary>
		/// Standard constructor for class.
		/// </summary>
		/// <param name="utcOffset">Provides the UTC offset in seconds.</param>
		/// <param name="gpsWeek">Provides the GPS week number.</param>
		/// <param name="glonassDay">Provides the GLONASS day.</param>
		/// <param name="gpsTimeOfWeekMS">Provides the current GPS time of week in milliseconds.</param>
		public GPSDateTime(ushort gpsWeek, uint gpsTimeOfWeekMS, ushort utcOffset, ushort glonassDay)
		{
			uint yearNum = 0;
			// Calculate the whole epoch number from the GPS date-time
			uint epochNumber = gpsWeek * DaysInWeek + gpsTimeOfWeekMS / MsInDay + (uint) (GPSStartDate.DayOfYear - 1);
			// Calculate the year number in which the given days falls.
			yearNum = dayOfYear(epochNumber);
			uint dayNumber = 0;
			// Calculate the number of days from the first year up to the year found.
			for (uint year = FirstYear; year < yearNum; year += 1)
			{
				if (DateTime.IsLeapYear((int) year))
					dayNumber += DaysInLeapYear;
				else
					dayNumber += DaysInNormalYear;
			}
			// The GLONASS day is treated as 1-based; 0 is kept as 0, so 0 and 1 both mean the
			// first day of the year.
			if (0 < glonassDay)
				glonassDay -= 1;
			dayNumber += glonassDay;
			// Weeks count from GPSStartDate, so remove the days between 1 January and that date.
			dayNumber -= (uint) (GPSStartDate.DayOfYear - 1);
			uint week = dayNumber % DaysInWeek;
			// The input week and time of week only choose the year. The result is that year's
			// start plus the GLONASS day, with no time of day and the given UTC offset.
			Week = (ushort)(dayNumber / DaysInWeek);
			// Finally update the time of week in milliseconds.
			TimeOfWeekMS = week * MsInDay;
			UTCOffsetSecs = utcOffset;
		}
		/// <summary>
		/// Standard constructor for class.
		/// </summary>
		/// <param name="dateTime">provides the date time to be converted into UTC time.</param>
		public GPSDateTime(DateTime dateTime)
		{
			switch (dateTime.Kind)
			{
				case DateTimeKind.Local:
					// Local times are rejected because their offset to GPS time is not known here.
					throw new ArgumentNullException("dateTime");
				case DateTimeKind.Utc:
					dateTime = new DateTime(dateTime.Ticks, DateTimeKind.Unspecified);
					// A UTC input is moved onto the GPS time scale by adding the leap-second
					// offset. Unspecified inputs are taken to be GPS time already.
					dateTime = dateTime.AddMilliseconds(OffsetMilliSeconds);
					break;
				case DateTimeKind.Unspecified:
				default:
					break;
			}
			TimeSpan span = dateTime - GPSStartDate;
			// Whole weeks come from the day count and the remaining days are added to the time of
			// week. For example, 10 days and 1 hour gives week 1 and TOW 3 * 86400000 + 3600000.
			double daysInWholeWeeks = span.Days % DaysInWeek;
			uint msInExtraDays = (uint)(MsInDay * daysInWholeWeeks);
			FromGPSInternal
			(
				gpsWeek: (ushort) (span.Days / DaysInWeek), 
				gpsTimeOfWeekMS: msInExtraDays + (uint)(span.Hours * MsInHour) + (uint)(span.Minutes * MsInMinute) + (uint)(span.Seconds * MsInSecond) + (uint)span.Milliseconds, 
				utcOffset: OffsetSeconds
			);
		}
		/// <summary>
		/// Provides an interface for cloning a date time instance.
		/// </summary>
		/// <param name="weekTime">Provides the date time instance from which the clone will be created.</param>
		public GPSDateTime(GPSDateTime weekTime)
		{
			if (null == weekTime)
				throw new ArgumentNullException("weekTime");
			FromGPSInternal(weekTime.Week, weekTime.TimeOfWeekMS, weekTime.UTCOffsetSecs);
		}
		#endregion

		#region Member Methods
		/// <summary>
		/// Converts the GPS date/time object into System.DateTime.
		/// </summary>
		/// <returns>System.DateTime containing the time value of this GPSWeekTime object.</returns>
		public DateTime ToDateTime()
		{
			DateTime dtTime = new DateTime(GPSStartDate.Ticks, DateTimeKind.Unspecified);
			// Only week and time of week are used; the UTC offset is ignored, so the result stays
			// on the GPS time scale and has kind Unspecified.
			dtTime = dtTime.AddDays(Week * DaysInWeek);
			dtTime = dtTime.AddMilliseconds(TimeOfWeekMS);
			return dtTime;
		}
		/// <summary>
		/// Provides an interface to convert an instance of System.DateTime into the equivalent GPSDateTime instance.
		/// </summary>
		/// <param name="dateTime">Provides the System.DateTime instance that has been provided.</param>
		/// <returns>Provides the GPSDateTime instance that contains information equivallent to the provided System.DateTime instance.</returns>
		public static GPSDateTime FromUTC(DateTime dateTime)
		{
			return new GPSDateTime(dateTime);
		}
		/// <summary>
		/// Provides an interface for providing new GPS date and time information for a new instance.
		/// </summary>
		/// <param name="gpsWeek">Provides the GPS week number.</param>
		/// <param name="gpsTimeOfWeekMS">Provides the number of milliseconds into the week that is to be held by the new instance.</param>
		/// <param name="utcOffset">Provides the UTC offset that should be contained within the new instance.</param>
		/// <returns>Provides a new instance containing the GPS date/time information that was provided.</returns>
		public static GPSDateTime FromGPS(ushort gpsWeek, uint gpsTimeOfWeekMS, ushort utcOffset)
		{
			return new GPSDateTime(gpsWeek, gpsTimeOfWeekMS, utcOffset);
		}
		/// <summary>
		/// Provides an interface for providing new GPS date and time information for a new instance.
		/// </summary>
		/// <param name="gpsWeek">Provides the GPS week number.</param>
		/// <param name="gpsTimeOfWeekMS">Provides the number of milliseconds into the week that is to be held by the new instance.</param>
		/// <param name="utcOffset">Provides the UTC offset that should be contained within the new instance.</param>
		/// <param name="glonassDay">Provides the GLONASS day number.</param>
		/// <returns>Provides a new instance containing the GPS date/time information that was provided.</returns>
		public static GPSDateTime FromGLONASSDay(ushort gpsWeek, uint gpsTimeOfWeekMS, ushort utcOffset, ushort glonassDay)
		{
			return new GPSDateTime(gpsWeek, gpsTimeOfWeekMS, utcOffset, glonassDay);
		}
		/// <summary>
		/// Interface for generating an instance that represents a provided date and time that has been deduced from provided UTC time and NMEA date infomration.
		/// </summary>
		/// <param name="utcTimeOfDay">Provides the UTC time-of-day value that is to be used.</param>
		/// <param name="utcDay">Provides the UTC day value that should be used in the new object.</param>
		/// <param name="utcMonth">Provides the UTC month value that should be used in the new object.</param>
		/// <param name="utcYear">Provides the UTC year value that should be used in the new object.</param>
		public static GPSDateTime FromNMEAUTC(double utcTimeOfDay, byte utcDay, byte utcMonth, ushort utcYear)
		{
			// The time of day is in NMEA hhmmss.sss form. For example, 123456.789 gives 12 h, 34
			// min, 56 s and 789 ms; floating-point error can truncate the milliseconds by one.
			byte utcHour = (byte) (utcTimeOfDay / 10000.0);
			utcTimeOfDay -= utcHour * 10000.0;
			byte utcMinute = (byte) (utcTimeOfDay / 100.0);
			utcTimeOfDay -= utcMinute * 100.0;
			byte utcSecond = (byte) utcTimeOfDay;
			utcTimeOfDay -= utcSecond;
			ushort utcMilliseconds = (ushort) (utcTimeOfDay * 1000.0);
			return FromUTC(new DateTime(utcYear, utcMonth, utcDay, utcHour, utcMinute, utcSecond, utcMilliseconds, DateTimeKind.Utc));
		}
		/// <summary>
		/// Provides an interface for converting the UTC time of day into a GPS time of day.
		/// </summary>
		/// <returns>Provides a new GPSDateTime instance containing the GPS date and time of week details.</returns>
		public static GPSDateTime FromSystemUTC()
		{
			// GPSStartDateUTC already holds the leap-second offset, so the elapsed span is GPS time.
			TimeSpan span = (DateTime.UtcNow - GPSStartDateUTC);
			double daysInWholeWeeks = span.Days % DaysInWeek;
			uint msInExtraDays = (uint)(MsInDay * daysInWholeWeeks);
			return new GPSDateTime
			(
				(ushort) (span.Days / DaysInWeek), 
				msInExtraDays + 
				(uint)(span.Hours * MsInHour) + 
				(uint)(span.Minutes * MsInMinute) + 
				(uint)(span.Seconds * MsInSecond) + 
				(uint)span.Milliseconds, 
				OffsetSeconds
			);
		}

		/// <summary>
		/// Despite its name, this method returns a year and not a day of year. It removes whole
		/// years from the day count starting in 1980.
		/// </summary>
		private static uint dayOfYear(uint epochNumber)
		{
			uint yearNum = 0;
			uint year = FirstYear;
			uint days = epochNumber;
			// If days is zero, the loop returns the first year, and the caller's year loop then adds no days.
			while (0 != days)
			{
				if (DateTime.IsLeapYear((int) year))
				{
					if (DaysInLeapYear <= days)
					{
						days -= DaysInLeapYear;
						// The post-increment records the leap year just completed, not the year
						// that follows it.
						yearNum = year++;
					}
					else
						days = 0;
				}
				else
				{
					if (DaysInNormalYear > days)
						days = 0;
					else
					{
						// Completing a normal year advances the year without recording it in
						// yearNum.
						days -= DaysInNormalYear;
						year += 1;
					}
				}
			}
			return (year);
		}

		/// <summary>
		/// Provides an interface for converting the information contained within a GPSDateTime instance
		/// into the equivallent GPS date/time.
		/// </summary>
		/// <param name="gpsWeek">Provides the GPS date/time that is to be converted.</param>
		/// <param name="gpsTimeOfWeekMS">Provides the milliseconds considered into the week from the week number given.</param>
		/// <param name="utcOffset">Provides the UTC offset in seconds.</param>
		public void FromGPSInternal(ushort gpsWeek, uint gpsTimeOfWeekMS, ushort utcOffset)
		{
			Week = gpsWeek;
			TimeOfWeekMS = gpsTimeOfWeekMS;
			UTCOffsetSecs = utcOffset;
		}
		#endregion
	}
}
