/*
 * Abstract base for views that hold a ReceiveSettings and a ReceiverBase, exposed as Content and
 * Label; nothing here calls Enter or Initialize, so the caller sets their order.
 */
using Brimeto.GalneNix.Core;
using Brimeto.GalneNix.Device.Framework;
using Brimeto.GalneNix.GNSS.Core;
using Brimeto.GalneNix.GNSS.Corrections;
using Brimeto.GalneNix.GNSS.System;

namespace Brimeto.GalneNix.GNSS.Protocols.DCOL
{
#pragma warning disable

    /// <summary>
    /// Subclasses must implement Enter and may override Initialize, whose base version does
    /// nothing.
    /// </summary>
    internal abstract class ViewBase
    {
        private ReceiveSettings settings;

        /// <summary>
        /// Stays null until Label is set, because neither constructor assigns it.
        /// </summary>
        private ReceiverBase receiver;

        public abstract void Enter();

        public ReceiveSettings Content
        {
            get { return settings; }
            set { settings = value; }
        }

        public ReceiverBase Label
        {
            get { return receiver; }
            set { receiver = value; }
        }

        public ViewBase()
        {
        }

        /// <summary>
        /// Stores d through the Content setter; a null d leaves Content null, the same as the
        /// parameterless constructor.
        /// </summary>
        public ViewBase(ReceiveSettings d)
        {
            Content = d;
        }

        public virtual void Initialize()
        {
        }
    }
#pragma warning restore
}
