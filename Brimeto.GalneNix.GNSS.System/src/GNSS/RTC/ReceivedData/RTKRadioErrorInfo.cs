/*
 * Records one RTK radio error report: an error status, additional error information, a
 * bad-initialisation flag and the current initialisation count. The class adds no equality
 * members. It has only plain properties, a public constructor with starting values, and a Clone
 * that copies all four values through a private constructor after passing the source to the base
 * class.
 */
using System;
using Brimeto.GalneNix.Core;
using Brimeto.GalneNix.GNSS.System.GNSS.RTC.Types;

namespace Brimeto.GalneNix.GNSS.System.GNSS.RTC.ReceivedData
{
    public class RTKRadioErrorInfo : RTCReceivedDataBase, ICloneable, IRTCReceivedData, IPublishable, IRTKRadioErrorInfo
    {
        private RTKRadioErrorStatusType _errorStatus;

        private RTKRadioAdditionalErrorInfoType _addErrorInfo;

        private bool _badInit;

        private int _currentInitCount;

        public RTKRadioErrorStatusType ErrorStatus
        {
            get
            {
                return this._errorStatus;
            }
            set
            {
                this._errorStatus = value;
            }
        }

        public RTKRadioAdditionalErrorInfoType AdditionalErrorInfo
        {
            get
            {
                return this._addErrorInfo;
            }
            set
            {
                this._addErrorInfo = value;
            }
        }

        public bool BadInit
        {
            get
            {
                return this._badInit;
            }
            set
            {
                this._badInit = value;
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

        public RTKRadioErrorInfo()
        {
            // A new instance reports OK, with AdditionalErrorInfo set to NotSupported and BadInit
            // false.
            this.ErrorStatus = RTKRadioErrorStatusType.OK;
            this.AdditionalErrorInfo = RTKRadioAdditionalErrorInfoType.NotSupported;
            this.BadInit = false;
            // CurrentInitCount starts at -1, as in RTCStatusRTKRadio, which keeps an unset count
            // apart from a reported zero.
            this.CurrentInitCount = -1;
        }

        public object Clone()
        {
            return new RTKRadioErrorInfo(this);
        }

        private RTKRadioErrorInfo(RTKRadioErrorInfo other)
            : base(other)
        {
            if (other == null)
            {
                throw new ArgumentNullException(Resources._source);
            }
            // All four fields are value types, so the copy shares no state with the source.
            ErrorStatus = other.ErrorStatus;
            AdditionalErrorInfo = other.AdditionalErrorInfo;
            BadInit = other.BadInit;
            CurrentInitCount = other.CurrentInitCount;
        }
    }
}
