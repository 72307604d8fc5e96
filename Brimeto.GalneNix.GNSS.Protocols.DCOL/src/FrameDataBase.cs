/*
 * Holds the reply code that identifies a decoded record and, when built from a received frame,
 * checks that frame before any decoding. The frame constructor throws if the frame is invalid or
 * if its ID does not match the reply code. On success it moves the frame's read index to the start
 * of the payload, so derived classes read their fields from there.
 */
using System;
using Brimeto.GalneNix.Core;
using Brimeto.GalneNix.Core.Framing;
using Brimeto.GalneNix.Device.Framework.Basic;
using Brimeto.GalneNix.Device.Framework.Frame;
using Brimeto.GalneNix.Core.Connections;

/// <summary>
/// Base class for data decoded from a received frame.
/// </summary>
internal abstract class FrameDataBase : PublishableBase, IBasicData, IBasicDataSource, IBasicReceivedData<FrameParser>, IBasicReceivedData
{
	#region Fields
    private ReplyCode m_recordId;
	#endregion

	#region Construction
	#region .ctor
    public FrameDataBase() { }

    public FrameDataBase(ReplyCode recordId)
    {
        m_recordId = recordId;
    }

    public FrameDataBase(IFrameSource frame, ReplyCode recordId)
    {
        m_recordId = recordId;
        if (frame.IsValid)
        {
            // Both sides are compared as 16-bit values.
            if ((UInt16)frame.ID != (UInt16)m_recordId)
            {
                throw new Exception("Frame is not a DCOLFrame");
            }
            frame.Index = frame.PayloadStartIndex;
        }
        else
        {
            throw new Exception("Frame is not a valid frame");
        }
    }
    #endregion

    /// <summary>
    /// Copies only the reply code; any other state belongs to derived classes.
    /// </summary>
    protected FrameDataBase(FrameDataBase frame)
    {
        if (frame == null)
        {
            throw new ArgumentNullException("frame");
        }
        //copy contruction
        m_recordId = frame.m_recordId;
    }

	#endregion
    #region Properties

    public ReplyCode FrameInfo
    {
        get { return m_recordId; }
        protected set { m_recordId = value; }
    }

    #endregion

	#region Methods

    #region Protected Methods

    protected void SetTimestamp(ITimestamp timestamp)
    {
        Timestamp = timestamp;
    }

    #endregion

    #endregion

}
