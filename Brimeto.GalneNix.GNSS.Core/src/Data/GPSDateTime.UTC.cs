using System;

namespace Brimeto.GalneNix.GNSS.Core.Data
{
	/// <summary>
	/// The UTC half of GPSDateTime: the GPS-UTC leap-second offset and the conversion back to UTC.
	/// </summary>
	public sealed partial class GPSDateTime
	{
		#region Static Properties
		/// <summary>
		/// Identifies the current GPS-UTC offset in seconds (leap seconds since GPSStartDate, 18 since 1 January 2017).
		/// </summary>
		public static ushort OffsetSeconds
		{
			get { return 18; }
		}
		/// <summary>
		/// Identifies the current GPS-UTC offset in milliseconds.
		/// </summary>
		public static double OffsetMilliSeconds
		{
			get { return OffsetSeconds * (double) MsInSecond; }
		}
		/// <summary>
		/// Returns the start of GPS system time on today's UTC scale: GPSStartDate less the current
		/// offset, so UTC minus this date is the elapsed GPS time.
		/// </summary>
		public static DateTime GPSStartDateUTC
		{
			get { return GPSStartDate.AddSeconds(-OffsetSeconds); }
		}
		#endregion

		#region Member Methods
		/// <summary>
		/// Converts the GPS date/time into UTC by removing this instance's UTC offset.
		/// </summary>
		/// <returns>System.DateTime of kind Utc.</returns>
		public DateTime ToUTC()
		{
			return DateTime.SpecifyKind(ToDateTime().AddSeconds(-UTCOffsetSecs), DateTimeKind.Utc);
		}
		#endregion
	}
}
