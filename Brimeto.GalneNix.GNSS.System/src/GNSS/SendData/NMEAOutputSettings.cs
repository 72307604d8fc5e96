#region Using directives

using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using Brimeto.GalneNix.GNSS.System.GNSS.Data;

#endregion

namespace Brimeto.GalneNix.GNSS.System.GNSS.SendData
{
    /// <summary>
    /// NMEA Output Control object for interfacing with the GNSS Data Layer.
    /// </summary>
    public sealed class NMEAOutputSettings : GNSSSendDataBase, INMEAOutputSettings
    {
        private ReceiverPort m_port;
        /// <summary>
        /// Null means no item list has been set; the parameterless and port-only constructors both
        /// leave it null.
        /// </summary>
        private ReadOnlyCollection<NMEAOutputSettingsItem> m_items;

        /// <summary>
        /// Gets or sets the port to enable sending NMEA.
        /// </summary>
        public ReceiverPort Port
        {
            get { return m_port; }
            set { m_port = value; }
        }

        /// <summary>
        /// Gets or sets the NMEA items to send on the port.
        /// </summary>
        public ReadOnlyCollection<NMEAOutputSettingsItem> Items
        {
            get { return m_items; }
            private set { m_items = value; }
        }

        /// <summary>
        /// Initializes a new instance of the NMEAOutputSettings class. 
        /// </summary>
        public NMEAOutputSettings()
            : base()
        {
        }

        /// <summary>
        /// Initializes a new instance of the NMEAOutputSettings class.
        /// </summary>
        /// <param name="port">The ReceiverPort NMEA output is to use.</param>
        public NMEAOutputSettings(ReceiverPort port)
        {
            Port = port;
            Items = null;
        }

        /// <summary>
        /// Initializes a new instance of the NMEAOutputSettings class.
        /// </summary>
        /// <param name="port">The ReceiverPort NMEA output is to use.</param>
        /// <param name="items">
        /// The NMEA items to send. 
        /// </param>
        public NMEAOutputSettings(ReceiverPort port, List<NMEAOutputSettingsItem> items)
        {
            Port = port;
            Items = null;
            // A null list keeps Items null instead of raising an error.
            if (items != null)
            {
                // The read-only wrapper holds the caller's list itself, so later changes to that
                // list show through Items.
                Items = new ReadOnlyCollection<NMEAOutputSettingsItem>(items);
            }
        }

        /// <summary>
        /// Sets NMEA items to send.
        /// </summary>
        /// <param name="items">A list of NMEA items to send on the port.</param>
        public void SetItems(List<NMEAOutputSettingsItem> items)
        {
            // Unlike the constructor, a null list is not tolerated here; ReadOnlyCollection
            // rejects a null argument.
            Items = new ReadOnlyCollection<NMEAOutputSettingsItem>(items);
        }

        /// <summary>
        /// Keeps a deep copy of the object.
        /// </summary>
        /// <returns>The deep copy.</returns>
        public object Clone()
        {
            return new NMEAOutputSettings(this);
        }

        private NMEAOutputSettings(NMEAOutputSettings other)
            : base(other)
        {
            if (other == null)
            {
                throw new ArgumentNullException("The specified instance of NMEAOutputSettings is NULL.");
            }
            Port = other.Port;
            // The copy shares the same read-only collection and the items in it with the source.
            Items = other.Items;
        }

    }
}
