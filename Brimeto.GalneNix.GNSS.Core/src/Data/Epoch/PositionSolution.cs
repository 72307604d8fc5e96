using Brimeto.GalneNix.GNSS.Core.Algorithms;
using Brimeto.GalneNix.GNSS.Core.Data;
using System;
using System.Globalization;
using System.Text;

namespace Brimeto.GalneNix.GNSS.Core.Data.Epoch
{
	/// <summary>
	/// This class represents a position solution containing the attributes that describe multiple named properties that are commonly associated with a position solution.
	/// </summary>
	public class PositionSolution : ICloneable, IPositionSolution
	{
		#region Member variables
		private Axis3D _qaqcInfo = null;
		private Axis2D _cea = null;
		private GPSDateTime _weekTime = null;
		private PositionSolutionModeType _solution = PositionSolutionModeType.NoPosition;
		private Position3D _position = null;
		private Axis2D _velocity2D = null;
		private Axis3D _velocity3D = null;
		private DOPInfo _dops = null;
		private Heading _heading = null;
		private Axis2D _cea2D = null;
		private Clock _clock = null;
		private Augmentation _augmentation = null;
		private SVID[] _svids = null;
		private bool _ditheredPosition = false;
		#endregion

		#region Member Properties
		/// <summary>
		/// Provides information about the week number and time of the week details to which the given position solution is attributed.
		/// </summary>
		public GPSDateTime WeekTime
		{
			get { return _weekTime; }
			set { _weekTime = value; }
		}
		/// <summary>
		/// Provides detail about the solution mode that the position is in.
		/// </summary>
		public PositionSolutionModeType SolutionMode
		{
			get { return _solution; }
			set { _solution = value; }
		}
		/// <summary>
		/// Provides details about the antenna phase center position.
		/// If Position is null position is unknown.
		/// </summary>
		public Position3D Position
		{
			get { return _position; }
			set { _position = value; }
		}
		/// <summary>
		/// Provides the velocity of device in the horizontal plane.
		/// </summary>
		public Axis2D Velocity2D
		{
			get { return _velocity2D; }
			set { _velocity2D = value; }
		}
		/// <summary>
		/// Provides the 3D velocity of the device.
		/// </summary>
		public Axis3D Velocity3D
		{
			get { return _velocity3D; }
			set { _velocity3D = value; }
		}
		/// <summary>
		/// Provides the DOP values for this position solution.
		/// </summary>
		public DOPInfo DOPInfo
		{
			get { return _dops; }
			set { _dops = value; }
		}
		/// <summary>
		/// Provides the heading in degrees where north is 0.0 and east is 90.0, south 180.0, etc.
		/// </summary>
		public Heading Heading
		{
			get { return _heading; }
			set { _heading = value; }
		}
		/// <summary>
		/// Provides the Solution Quality Information
		/// Includes Standard Deviations in North, East and Down directions.
		/// </summary>
		public Axis3D QAQCInfo
		{
			get { return _qaqcInfo; }
			set
			{
				// A null value is ignored rather than stored, so once set this property cannot be
				// cleared back to null.
				if (null == value)
					return;
				_qaqcInfo = value;
				// Setting the quality info always recomputes RawCEA, which in turn overwrites CEA,
				// so any smoothed CEA set earlier is replaced by the raw value derived from these
				// standard deviations.
				RawCEA = GNSSAlgorithms.CalculateCEA(_qaqcInfo);
			}
		}
		/// <summary>
		/// Provides Circular Error Average for 68% and 95% probabilities.
		/// </summary>
		public Axis2D RawCEA
		{
			get { return _cea; }
			set
			{
				// A null value is ignored, so RawCEA and CEA keep their previous values instead of
				// being cleared.
				if (null == value)
					return;
				_cea = value;
				// Each new raw value resets the display value; smoothing must be applied by
				// setting CEA after RawCEA, never before.
				CEA = _cea;
			}
		}
		/// <summary>
		/// Provides the Circular Error Average used for display purposes which can be smoothed over time.
		/// </summary>
		public Axis2D CEA
		{
			get { return _cea2D; }
			set { _cea2D = value; }
		}
		/// <summary>
		/// Provides the the receiver clock information.
		/// </summary>
		public Clock Clock
		{
			get { return _clock; }
			set { _clock = value; }
		}
		/// <summary>
		/// Provides the solution status and the augmentation engine status of the solution associated together.
		/// </summary>
		public Augmentation Augmentation
		{
			get { return _augmentation; }
			set { _augmentation = value; }
		}
		/// <summary>
		/// Provides a list of Satellites used to compute this position.
		/// </summary>
		public SVID[] Satellites
		{
			get { return _svids; }
			set { _svids = value; }
		}
		/// <summary>
		/// If true the position is computed with a positioning algorithm that dithers (randomizes) selection of input satellites.
		/// </summary>
		public bool DitheredPosition
		{
			get { return _ditheredPosition; }
			set { _ditheredPosition = value; }
		}
		#endregion

		#region Construction and Cloning
		/// <summary>
		/// Standard constructor for class.
		/// </summary>
		public PositionSolution()
		{
			SolutionMode = PositionSolutionModeType.NoPosition;
			DitheredPosition = false;
		}
		/// <summary>
		/// Provides an interface that allows the clonning of objects that implement the ICloneable interface.
		/// </summary>
		public object Clone()
		{
			return new PositionSolution(this);
		}

		/// <summary>
		/// Formats the position solution as NMEA output.
		/// </summary>
		/// <param name="positionSolution">Provides the position solution that is to be formatted.</param>
		public static string ToNMEA(IPositionSolution positionSolution)
		{
			// Only fixes that carry a position produce a sentence; every other mode returns null,
			// so callers must handle a null result.
			if ((positionSolution.SolutionMode != PositionSolutionModeType.Position2D) && (positionSolution.SolutionMode != PositionSolutionModeType.Position3D) && (positionSolution.SolutionMode != PositionSolutionModeType.PositionOverdetermined))
				return null;

			// Latitude is held in radians and is converted to degrees here; the sign is taken
			// separately as the hemisphere letter. For example, -0.5 rad gives 28.6479 degrees,
			// printed as 28,38.873551,S.
			double dLat = Math.Abs(positionSolution.Position.Latitude * (180.0 / Math.PI));
			int nLatHours = (int) Math.Floor(dLat);
			// The fractional degrees become decimal minutes, so 28.6479 degrees gives 28 degrees
			// and 0.6479 * 60 = 38.87 minutes.
			double dLatMin = (dLat - nLatHours) * 60.0;
			string sNorth = positionSolution.Position.Latitude < 0 ? "S" : "N";
			string sLatPos = string.Format(CultureInfo.InvariantCulture, "{0:00},{1:00.000000},{2}", nLatHours, dLatMin, sNorth);

			double dLon = Math.Abs(positionSolution.Position.Longitude * (180.0 / Math.PI));
			int nLonHours = (int) Math.Floor(dLon);
			double dLonMin = (dLon - nLonHours) * 60.0;
			string sEast = positionSolution.Position.Longitude < 0 ? "W" : "E";
			// Longitude uses three digits for the whole degrees because it can reach 180, where
			// latitude only needs two.
			string sLonPos = string.Format(CultureInfo.InvariantCulture, "{0:000},{1:00.000000},{2}", nLonHours, dLonMin, sEast);

			// With no augmentation information, or with an unrecognised solution type, the fix
			// type stays 1 (uncorrected).
			string sFixType = "1";
			if (positionSolution.Augmentation != null)
			{
				switch (positionSolution.Augmentation.Solution)
				{
					case Augmentation.SolutionType.Uncorrected:
						sFixType = "1";
						break;
					case Augmentation.SolutionType.CodeCorrected:
						sFixType = "2";
						break;
					case Augmentation.SolutionType.CarrierFixed:
						switch (positionSolution.Augmentation.Engine)
						{
							// A carrier fix with no engine keeps the fix type already set, which
							// is 1 at this point.
							case Augmentation.EngineType.None:
								break;
							case Augmentation.EngineType.RTX:
							case Augmentation.EngineType.OmniSTAR:
							case Augmentation.EngineType.RTK:
							case Augmentation.EngineType.WARTK:
								sFixType = "4"; // RTK Fixed
								break;
							// A carrier fix from any engine not listed above is reported as code
							// corrected (2), not as fixed.
							default:
								sFixType = "2";
								break;
						}
						break;
					case Augmentation.SolutionType.CarrierFloat:
						switch (positionSolution.Augmentation.Engine)
						{
							case Augmentation.EngineType.None:
								break;
							case Augmentation.EngineType.RTX:
							case Augmentation.EngineType.OmniSTAR:
							case Augmentation.EngineType.RTK:
							case Augmentation.EngineType.WARTK:
								sFixType = "5"; // RTK Float
								break;
							default:
								sFixType = "2";
								break;
						}
						break;
					default:
						break;
				}
			}
			// This line, Position, WeekTime and Satellites are read without null checks, so a
			// positioned solution must have all of them set before it is exported.
			string sDOP = string.Format(CultureInfo.InvariantCulture, "{0:0.0##}", positionSolution.DOPInfo.HDOP);
			string sAltitude = string.Format(CultureInfo.InvariantCulture, "{0:0.0##}", positionSolution.Position.Altitude);
			string nmeaMessage = string.Concat
			(
				"PTNL,GGK,",
				positionSolution.WeekTime.ToUTC().ToString("HHmmss.f,MMddyy,"),
				sLatPos,
				",",
				sLonPos,
				",",
				sFixType,
				",",
				positionSolution.Satellites.Length,
				",",
				sDOP,
				",",
				sAltitude,
				",M"
			);

			// The checksum is the XOR of the ASCII bytes between "$" and "*", so it is computed
			// before "$" is added and is printed as two uppercase hex digits.
			nmeaMessage = "$" + nmeaMessage + string.Format(CultureInfo.InvariantCulture, "*{0:X2}", Brimeto.GalneNix.Core.Checksums.SimpleXORByte(Encoding.ASCII.GetBytes(nmeaMessage)));
			return nmeaMessage;
		}

		/// <summary>
		/// Builds a deep copy: each non-null component gets its own instance, so changing the clone
		/// does not affect the source.
		/// </summary>
		private PositionSolution(PositionSolution position)
		{
			if (position == null)
				throw new ArgumentNullException("position");

			if (position.WeekTime != null)
				WeekTime = new GPSDateTime(position.WeekTime);
			SolutionMode = position.SolutionMode;
			if (position.Position != null)
				Position = new Position3D(position.Position);
			if (position.Velocity2D != null)
				Velocity2D = new Axis2D(position.Velocity2D);
			if (position.Velocity3D != null)
				Velocity3D = new Axis3D(position.Velocity3D);
			if (position.Heading != null)
				Heading = new Heading(position.Heading);
			// RawCEA is copied before CEA because setting RawCEA also overwrites CEA; CEA is then
			// set again so a smoothed value carries over.
			if (position.RawCEA != null)
				RawCEA = new Axis2D(position.RawCEA);
			if (position.CEA != null)
				CEA = new Axis2D(position.CEA);
			if (position.DOPInfo != null)
				DOPInfo = new DOPInfo(position.DOPInfo);
			// QAQCInfo is copied into its field, as its setter would recalculate RawCEA and CEA and
			// so replace a smoothed CEA copied above.
			if (position.QAQCInfo != null)
				_qaqcInfo = new Axis3D(position.QAQCInfo);
			if (position.Clock != null)
				Clock = new Clock(position.Clock);
			if (position.Augmentation != null)
				Augmentation = new Augmentation(position.Augmentation);
			Satellites = null;
			if (position.Satellites != null)
			{
				// The array gets a new copy so the clone's list of satellites can be replaced
				// independently, but the elements are copied as they are.
				Satellites = new SVID[position.Satellites.Length];
				position.Satellites.CopyTo(Satellites, 0);
			}
			DitheredPosition = position.DitheredPosition;
		}
		#endregion
	}

	/// <summary>
	/// This class represents a collection of details about any number of satellites that can be used as part of a position solution.
	/// </summary>
	public class TrackingState : global::System.Collections.Generic.IEnumerable<SatelliteDetails>, ICloneable, ITrackingState
	{
		#region Member variables
		/// <summary>
		/// Provides an empty TrackingState instance.
		/// </summary>
		public static readonly TrackingState Empty = new TrackingState();

		private global::System.Collections.Generic.Dictionary<SVID, SatelliteDetails> _dict = null;
		#endregion

		#region Member properties
		/// <summary>
		/// Returns the number of details currently being contained by this instance.
		/// </summary>
		public int Count => (_dict.Count);
		#endregion

		#region Construction and Cloning
		/// <summary>
		/// Default construction for class.
		/// </summary>
		public TrackingState()
		{
			_dict = new global::System.Collections.Generic.Dictionary<SVID, SatelliteDetails>();
		}
		/// <summary>
		/// Provides an interface for setting, or replacing, the detail associated with a provided satellite identifier.
		/// </summary>
		/// <param name="svDetails">Provides the satellite details for which a current associated detail will be stored or replaced by this instance.</param>
		public void SetDetails(SatelliteDetails svDetails)
		{
			// Null or invalid details are both rejected, and both cases throw
			// ArgumentNullException.
			if (null == svDetails || !svDetails.IsValid)
				throw new ArgumentNullException("svDetails");

			// Keyed by satellite ID, so setting the same satellite again replaces its earlier
			// entry.
			_dict[svDetails.ID] = svDetails;
		}
		/// <summary>
		/// Provides an interface that can determine whether or not an instance of this class contains an associated detail for the provided satellite identifier.
		/// </summary>
		/// <param name="svID">Provides the identifier associated with the satellite for which we are trying to determine whether or not td is currently contained within this instance.</param>
		/// <returns>Returns true if this instance contains a detail associated with the provided satellite identifier. False otherwise.</returns>
		public bool ContainsKey(SVID svID)
		{
			return (null == _dict ? false : _dict.ContainsKey(svID));
		}
		/// <summary>
		/// Provides an interface for retrieving the satellite details associated with a provided satellite identifier.
		/// </summary>
		/// <param name="svID">Provides the satellite identifier for which the satellite details are being requested.</param>
		/// <returns>Provides the satellite details that are associated with the provided satellite identifier if satellite identifier is contained.</returns>
		public SatelliteDetails GetDetails(SVID svID)
		{
			if (null == _dict)
				throw new ArgumentNullException("_dict");
			// An ID that is not present makes the dictionary indexer throw KeyNotFoundException;
			// check ContainsKey first.
			return (_dict[svID]);
		}

		global::System.Collections.IEnumerator global::System.Collections.IEnumerable.GetEnumerator()
		{
			foreach (var pair in _dict.Values)
				yield return pair;
		}
		/// <summary>
		/// Standard interface for enumerating objects of this type.
		/// </summary>
		public global::System.Collections.Generic.IEnumerator<SatelliteDetails> GetEnumerator()
		{
			foreach (var pair in _dict.Values)
				yield return pair;
		}

		/// <summary>
		/// Provides an interface for cloning instances of this type.
		/// </summary>
		public object Clone()
		{
			return(new TrackingState(this));
		}
		/// <summary>
		/// The copy holds a new dictionary but shares the same SatelliteDetails instances with the
		/// source.
		/// </summary>
		private TrackingState(TrackingState other)
		{
			if (null == other)
				throw new ArgumentNullException("other");

			if (null != other._dict)
				_dict = new global::System.Collections.Generic.Dictionary<SVID, SatelliteDetails>(dictionary: other._dict);
			else
				throw new ArgumentNullException("other");
		}
		#endregion
	}

	/// <summary>
	/// This class provides the contents and functionality of a GPS week and time object.
	/// </summary>
	public class WeekTime : ICloneable, IWeekTime
	{
		#region Member variables
		private GPSDateTime _weekTime = null;
		#endregion

		#region Member Properties
		/// <summary>
		/// Provides the interface for retrieving and setting the GPS week and associated time of week associated with this instance.
		/// </summary>
		public GPSDateTime DateTime
		{
			get { return _weekTime; }
			set { _weekTime = value; }
		}
		#endregion

		#region Construction and Cloning
		/// <summary>
		/// Standard constructor for class.
		/// </summary>
		/// <param name="weekTime">Provides the GPS week and associated time of week information that this instance is to contain.</param>
		public WeekTime(GPSDateTime weekTime)
		{
			if (null == weekTime)
				throw new ArgumentNullException("weekTime");
			DateTime = weekTime;
		}
		/// <summary>
		/// Provides an interface that allows the clonning of object that implement the ICloneable interface.
		/// </summary>
		public object Clone()
		{
			return (new WeekTime(this));
		}

		private WeekTime(WeekTime other)
		{
			if (null == other)
				throw new ArgumentNullException("other");
			if (null != other.DateTime)
				DateTime = new GPSDateTime(other.DateTime);
			else
				throw new ArgumentNullException("other");
		}
		#endregion
	}
}
