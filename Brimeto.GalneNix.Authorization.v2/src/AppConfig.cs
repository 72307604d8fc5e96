using System;
using Brimeto.GalneNix.Data.XBO;

namespace Brimeto.GalneNix.Authorization.v2
{
    /// <summary>
    /// Class that encapsulates an application setup
    /// </summary>
    public class AppConfig
    {
        /// <summary>
        /// Values may be null when the two-argument constructor is used.
        /// </summary>
        private string m_name;
        private Guid m_id;
        private XBODataSet m_values;

        /// <summary>
        /// Name of application
        /// </summary>
        public string Name
        {
            get { return m_name; }
            private set { m_name = value; }
        }

        /// <summary>
        /// ID of application
        /// </summary>
        public Guid ID
        {
            get { return m_id; }
            private set { m_id = value; }
        }

        /// <summary>
        /// Values for this application
        /// </summary>
        public XBODataSet Values
        {
            get { return m_values; }
            private set { m_values = value; }
        }

        /// <summary>
        /// Ctor
        /// </summary>
        /// <param name="name"></param>
        /// <param name="id"></param>
        public AppConfig(string name, Guid id)
            : this(name, id, null)
        {
        }

        /// <summary>
        /// Ctor
        /// </summary>
        /// <param name="name"></param>
        /// <param name="id"></param>
        /// <param name="values"></param>
        public AppConfig(string name, Guid id, XBODataSet values)
        {
            Name = name;
            ID = id;
            Values = values;
        }
    }
}
