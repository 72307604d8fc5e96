/*
 * Carries one RTK radio status snapshot: a state, two reason codes, three counters and an RMS
 * value, each a plain get/set over its own field. Unlike the ITRF, OmniSTAR, RTX and SBAS classes,
 * it declares no Equals, GetHashCode or equality operators, so comparisons use inherited
 * behaviour. Clone copies all seven values through a private copy constructor, which first passes
 * the source to the base class.
 */
using System;
using Brimeto.GalneNix.Core;
using Brimeto.GalneNix.GNSS.System.GNSS.RTC.Types;

namespace Brimeto.GalneNix.GNSS.System.GNSS.RTC.ReceivedData
{
    public class RTCStatusRTKRadio : RTCReceivedDataBase, ICloneable, IRTCReceivedData, IRTCStatusRTKRadio, IPublishable
    {
        private RTKRadioStateType _rtKStatus;

        private RTKRadioNoPositionReasonType _noPositionReason;

        private RTKRadioCannotSearchReasonType _cannotSearch;

        private int _searchCounter;

        private int _initCounter;

        private int _currentInitCount;

        private double _rms;

        public RTKRadioStateType RTKStatus
        {
            get
            {
                return this._rtKStatus;
            }
            set
            {
                this._rtKStatus = value;
            }
        }

        public RTKRadioNoPositionReasonType NoPositionReason
        {
            get
            {
                return this._noPositionReason;
            }
            set
            {
                this._noPositionReason = value;
            }
        }

        public RTKRadioCannotSearchReasonType CannotSearchReason
        {
            get
            {
                return this._cannotSearch;
            }
            set
            {
                this._cannotSearch = value;
            }
        }

        public int SearchCounter
        {
            get
            {
                return this._searchCounter;
            }
            set
            {
                this._searchCounter = value;
            }
        }

        public int InitCounter
        {
            get
            {
                return this._initCounter;
            }
            set
            {
                this._initCounter = value;
            }
        }

        public int CurrentInitCount
        {
            get
            {
                return this._currentInitCount;
            }
            set
            {
                this._currentInitCount = value;
            }
        }

        public double RMS
        {
            get
            {
                return this._rms;
            }
            set
            {
                this._rms = value;
            }
        }

        public RTCStatusRTKRadio()
        {
            // The state starts at InitializingWaitNextRound rather than a None value, so a new
            // instance already reports a state.
            this.RTKStatus = RTKRadioStateType.InitializingWaitNextRound;
            this.NoPositionReason = RTKRadioNoPositionReasonType.None;
            this.CannotSearchReason = RTKRadioCannotSearchReasonType.None;
            // All three counters start at -1, below any count of zero or more. An instance whose
            // counters were never set can therefore be told apart from one that reported zero.
            this.SearchCounter = -1;
            this.InitCounter = -1;
            this.CurrentInitCount = -1;
            this.RMS = 0.0;
        }

        /// <summary>
        /// The result is a new object. Because this class has no equality override, whether it
        /// compares equal to the original depends on the inherited Equals.
        /// </summary>
        public object Clone()
        {
            return new RTCStatusRTKRadio(this);
        }

        private RTCStatusRTKRadio(RTCStatusRTKRadio other)
            : base(other)
        {
            if (other == null)
            {
                throw new ArgumentNullException(Resources._source);
            }
            // RTKStatus is held in a local and assigned after SearchCounter. Each setter only
            // stores its field, so the order does not change the copy.
            RTKRadioStateType rTKStatus = other.RTKStatus;
            NoPositionReason = other.NoPositionReason;
            CannotSearchReason = other.CannotSearchReason;
            SearchCounter = other.SearchCounter;
            RTKStatus = rTKStatus;
            InitCounter = other.InitCounter;
            CurrentInitCount = other.CurrentInitCount;
            RMS = other.RMS;
        }
    }
}
