/*
 * Pairs an output type from the nested enumeration with a byte interval; the constructor writes
 * both through private setters, and callers can only read them afterward.
 */
using System;

namespace Brimeto.GalneNix.GNSS.System.GNSS.SendData
{
    /// <summary>
    /// One NMEA sentence type with its output interval; both values are fixed at construction.
    /// </summary>
    public class NMEAOutputSettingsItem
    {
        /// <summary>
        /// Explicit values run from 0 to 25 without gaps, and None at 0 is what a
        /// default-initialized field of this type holds.
        /// </summary>
        public enum NMEAOutputType
        {
            None = 0,
            GSA = 1,
            GSV = 2,
            GGA = 3,
            VTG = 4,
            RMC = 5,
            ZDA = 6,
            GST = 7,
            GNS = 8,
            GGK = 9,
            GLL = 10,
            DTM = 11,
            GBQ = 12,
            GNQ = 13,
            VLW = 14,
            Positionllh = 15,
            PositionECEF = 16,
            PositionENU = 17,
            PositionUTM = 18,
            Velocity = 19,
            DOPQAQCInfo = 20,
            PPS = 21,
            RTCMRawData = 22,
            RawPosition = 23,
            RTCMStatus = 24,
            ReferencePosition = 25
        };

        private NMEAOutputType m_nmeaType;
        /// <summary>
        /// A byte, so the interval is limited to 0 through 255.
        /// </summary>
        private byte m_interval;

        public NMEAOutputType Type
        {
            get { return m_nmeaType; }
            private set { m_nmeaType = value; }
        }

        public byte Interval
        {
            get { return m_interval; }
            private set { m_interval = value; }
        }

        /// <summary>
        /// Neither argument is checked, so None, a cast value outside the enumeration, or an
        /// interval of 0 is stored unchanged.
        /// </summary>
        public NMEAOutputSettingsItem(NMEAOutputType nmeaType, byte interval)
        {
            Type = nmeaType;
            Interval = interval;
        }

    }
}
