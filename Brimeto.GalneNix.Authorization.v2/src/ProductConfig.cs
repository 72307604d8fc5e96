using System;
using Brimeto.GalneNix.Data.XBO;

namespace Brimeto.GalneNix.Authorization.v2
{
    /// <summary>
    /// Class that encapsulates the initial "product" setup
    /// </summary>
    public class ProductConfig
    {
        /// <summary>
        /// Immutable after construction; all setters are private.
        /// </summary>
        private string m_name;
        private Guid m_id;
        private XBOSchema m_schema;

        /// <summary>
        /// Name of product
        /// </summary>
        public string Name
        {
            get { return m_name; }
            private set { m_name = value; }
        }

        /// <summary>
        /// ID of product
        /// </summary>
        public Guid ID
        {
            get { return m_id; }
            private set { m_id = value; }
        }

        /// <summary>
        /// Schema of data for this product
        /// </summary>
        public XBOSchema Schema
        {
            get { return m_schema; }
            private set { m_schema = value; }
        }

        /// <summary>
        /// Ctor
        /// </summary>
        /// <param name="name"></param>
        /// <param name="id"></param>
        /// <param name="schema"></param>
        public ProductConfig(string name, Guid id, XBOSchema schema)
        {
            Name = name;
            ID = id;
            Schema = schema;
        }
    }
}
