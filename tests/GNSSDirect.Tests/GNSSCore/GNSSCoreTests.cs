using System;
using System.Linq;
using Brimeto.GalneNix.GNSS.Core.Algorithms;
using Brimeto.GalneNix.GNSS.Core.Data;
using Brimeto.GalneNix.GNSS.Core.Data.Epoch;
using Xunit;

namespace GNSSDirect.Tests.GNSSCore
{
    public class GNSSCoreTests
    {
        [Fact]
        public void UtcGoesToGpsWeekTimeAcrossTheLeapSecondsAndBack()
        {
            // 18 leap seconds move this UTC Saturday evening into the next GPS week.
            var utc = new DateTime(2020, 1, 4, 23, 59, 50, DateTimeKind.Utc);
            var gps = GPSDateTime.FromUTC(utc);
            Assert.Equal(2087, gps.Week);
            Assert.Equal(8000u, gps.TimeOfWeekMS);
            Assert.Equal(18, gps.UTCOffsetSecs);

            var back = gps.ToUTC();
            Assert.Equal(utc, back);
            Assert.Equal(DateTimeKind.Utc, back.Kind);

            // ToUTC removes the offset the instance carries, not the current one.
            Assert.Equal(utc.AddSeconds(1), new GPSDateTime(2087, 8000, 17).ToUTC());
            Assert.InRange((GPSDateTime.FromSystemUTC().ToUTC() - DateTime.UtcNow).TotalSeconds, -2.0, 0.5);
        }

        [Fact]
        public void GpsDateTimeRefusesLocalTimesAndNullCopies()
        {
            Assert.Throws<ArgumentNullException>(() => GPSDateTime.FromUTC(new DateTime(2020, 1, 4, 0, 0, 0, DateTimeKind.Local)));
            Assert.Throws<ArgumentNullException>(() => new GPSDateTime((GPSDateTime)null));
        }

        [Fact]
        public void PositionSolutionIsWrittenAsNmeaInUtcOnlyWithAFix()
        {
            var solution = new PositionSolution
            {
                WeekTime = new GPSDateTime(2087, 8000, 18),
                SolutionMode = PositionSolutionModeType.Position3D,
                Position = new Position3D(-0.5, 2.0, 12.5, true),
                DOPInfo = new DOPInfo { HDOP = 1.25 },
                Augmentation = new Augmentation(Augmentation.SolutionType.CodeCorrected, Augmentation.EngineType.SBAS, Augmentation.SourceType.SBAS,
                    Augmentation.OccupationType.Unknown, Augmentation.FrequencyType.L1, Augmentation.NetworkType.None, Augmentation.RTXType.None),
                Satellites = Enumerable.Range(1, 5).Select(prn => new SVID((byte)prn, GNSSType.GPS)).ToArray()
            };
            Assert.Equal("$PTNL,GGK,235950.0,010420,28,38.873385,S,114,35.493542,E,2,5,1.25,12.5,M*3C", PositionSolution.ToNMEA(solution));

            solution.SolutionMode = PositionSolutionModeType.NoPosition;
            Assert.Null(PositionSolution.ToNMEA(solution));
        }

        [Fact]
        public void ACopiedSolutionKeepsItsSmoothedCeaBesideTheQualityInfo()
        {
            var solution = new PositionSolution { QAQCInfo = new Axis3D(2, 2, 3) };
            solution.CEA = new Axis2D(0.5, 0.7);
            var copy = (PositionSolution)solution.Clone();
            Assert.Equal(0.5, copy.CEA.Horizontal);
            Assert.Equal(solution.RawCEA.Horizontal, copy.RawCEA.Horizontal);
            Assert.Equal(3, copy.QAQCInfo.Up);
        }

        [Fact]
        public void ReceiverPrnNumbersMapToSystemsAndOutOfRangeIdsAreRefused()
        {
            Assert.Equal(new SVID(6, GNSSType.BeiDou), SVID.GetFromUBXPRN(33));
            Assert.Equal(new SVID(1, GNSSType.BeiDou), SVID.GetFromUBXPRN(159));
            Assert.Equal(new SVID(1, GNSSType.Galileo), SVID.GetFromUBXPRN(211));
            Assert.Equal(new SVID(32, GNSSType.GLONASS), SVID.GetFromUBXPRN(255));
            Assert.Equal(new SVID(120, GNSSType.SBAS), SVID.GetFromNMEAPRN(33));
            Assert.Equal(new SVID(1, GNSSType.BeiDou), SVID.GetFromNMEAPRN(201));
            Assert.False(SVID.GetFromUBXPRN(0).IsValid);
            Assert.False(SVID.GetFromGNSSPRN(100).IsValid);

            // GLONASS slot numbers 65-73 are normalised; out-of-range ids throw.
            Assert.Equal(1, new SVID(65, GNSSType.GLONASS).PRN);
            Assert.Throws<NotSupportedException>(() => new SVID(33, GNSSType.GPS));
            Assert.Equal(new SVID(5, GNSSType.GPS), new SVID(5));
            Assert.Throws<NotSupportedException>(() => new SVID(100));

            var id = new SVID(140, GNSSType.SBAS);
            Assert.Equal(id, SVID.GetFromHashCode(id.GetHashCode()));
        }

        [Fact]
        public void SbasPrnsFindTheirServiceAndDisplayRulesHold()
        {
            Assert.Equal(SBASType.WAAS, SVID.GetSBASSystem(new SVID(131, GNSSType.SBAS)));
            Assert.Equal(SBASType.EGNOS, SVID.GetSBASSystem(new SVID(120, GNSSType.SBAS)));
            Assert.Equal(SBASType.QZSS, SVID.GetSBASSystem(new SVID(193, GNSSType.QZSS)));
            Assert.Equal(SBASType.Unknown, SVID.GetSBASSystem(new SVID(150, GNSSType.SBAS)));
            Assert.Equal(SBASType.Unknown, SVID.GetSBASSystem(new SVID(3, GNSSType.GPS)));

            Assert.Equal(2, SVID.GetDisplayPRN(new SVID(195, GNSSType.QZSS)));
            Assert.Throws<NotSupportedException>(() => SVID.GetDisplayPRN(new SVID(3, GNSSType.OmniSTAR)));
            Assert.Equal(11u, SVID.GetBitmap(new SVID(131, GNSSType.SBAS)));
            Assert.Throws<NotSupportedException>(() => SVID.GetBitmap(new SVID()));
            Assert.Equal("R", SVID.GetPrefix(GNSSType.GLONASS));
        }

        [Fact]
        public void TrackingStateHoldsOneDetailPerSatelliteWithItsBands()
        {
            var gps5 = new SatelliteDetails(new SVID(5, GNSSType.GPS));
            gps5.SetBand(SVBandType.L2, new SVBandDetails(30.0, false, false));
            Assert.False(gps5.IsTracked);
            gps5.SetBand(SVBandType.L1, new SVBandDetails(42.0, true, false));
            Assert.True(gps5.IsTracked);

            var state = new TrackingState();
            state.SetDetails(gps5);
            state.SetDetails(new SatelliteDetails(new SVID(5, GNSSType.GPS)));
            state.SetDetails(new SatelliteDetails(new SVID(7, GNSSType.Galileo)));
            Assert.Equal(2, state.Count);
            Assert.Null(state.GetDetails(new SVID(5, GNSSType.GPS)).Bands);

            ITrackingState copy = (ITrackingState)state.Clone();
            state.SetDetails(new SatelliteDetails(new SVID(9, GNSSType.BeiDou)));
            Assert.Equal(new[] { GNSSType.GPS, GNSSType.Galileo }, copy.Select(d => d.ID.System).OrderBy(s => s).ToArray());
            Assert.Equal(3, ((global::System.Collections.IEnumerable)state).Cast<object>().Count());

            Assert.Throws<ArgumentNullException>(() => state.SetDetails(null));
            Assert.Throws<ArgumentNullException>(() => new SatelliteDetails(new SVID()));
        }

        [Fact]
        public void DitheringRaisesReportedSigmasToTheGoalAndMovesThePositionLittle()
        {
            var dithering = new PositionDithering(5, 5);
            double lat = 0.8, lon = 0.2, alt = 100, sdE = 1, sdN = 1, sdU = 1;
            Assert.True(dithering.Dither(2087, 8000, ref lat, ref lon, ref alt, ref sdE, ref sdN, ref sdU));
            Assert.Equal(25.0, sdE * sdE + sdN * sdN, 6);
            Assert.Equal(5.0, sdU, 6);
            // The first epoch keeps the small start offsets, a few centimetres at most.
            Assert.InRange((lat - 0.8) * 6378137, -0.05, 0.05);
            Assert.InRange(alt - 100, -0.05, 0.05);

            // Later epochs move the offsets on but stay within the goal's scale.
            for (uint t = 9000; t < 60000; t += 1000)
            {
                lat = 0.8; alt = 100; sdE = 1; sdN = 1; sdU = 1;
                Assert.True(dithering.Dither(2087, t, ref lat, ref lon, ref alt, ref sdE, ref sdN, ref sdU));
                Assert.InRange((lat - 0.8) * 6378137, -60, 60);
            }
        }

        [Fact]
        public void DitheringLeavesAPositionAloneWhenItIsAlreadyWorseThanTheGoal()
        {
            double lat = 0.8, lon = 0.2, alt = 100, sdE = 4, sdN = 4, sdU = 6;
            Assert.False(new PositionDithering(5, 5).Dither(2087, 8000, ref lat, ref lon, ref alt, ref sdE, ref sdN, ref sdU));
            Assert.Equal(new[] { 0.8, 0.2, 100, 4, 4, 6 }, new[] { lat, lon, alt, sdE, sdN, sdU });

            sdE = 1; sdN = 1; sdU = 1;
            Assert.False(new PositionDithering(0, 0).Dither(2087, 8000, ref lat, ref lon, ref alt, ref sdE, ref sdN, ref sdU));
            Assert.Equal(1, sdE);
        }

        [Fact]
        public void DistanceBetweenPositionsGivenInDegreesIsFoundInKilometres()
        {
            Assert.Equal(111.195, DistanceConverter.FromPositionKM(0, 0, 1 * DistanceConverter.Deg2Rad, 0), 3);
            Assert.Equal(20015.087, DistanceConverter.FromPositionKM(0, 0, 0, 180 * DistanceConverter.Deg2Rad), 3);
            Assert.Equal(0.0, DistanceConverter.FromPositionKM(0.7, 0.1, 0.7, 0.1));
            Assert.True(double.IsNaN(DistanceConverter.FromPositionKM(double.NaN, 0, 0, 0)));
        }

        [Fact]
        public void HeadingHeldNearTwoPiFollowsATurnJustPastNorth()
        {
            // From 6.2 rad to 0.1 rad is a turn of 0.18 rad, not a sudden one.
            Assert.Equal(0.1, GNSSAlgorithms.LockHeading(10, 0.1, new Heading(6.2, 3.0)));
        }

        [Fact]
        public void GlonassDayGivesThatDayOfTheYearWithTheOffset()
        {
            var day = new DateTime(2021, 3, 1);
            var gps = new GPSDateTime(day.AddHours(5));
            var fromDay = GPSDateTime.FromGLONASSDay(gps.Week, gps.TimeOfWeekMS, 18, 60);
            Assert.Equal(day, fromDay.ToDateTime());
            Assert.Equal(18, fromDay.UTCOffsetSecs);
        }
    }
}
