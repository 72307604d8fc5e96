using System;
using System.Collections.Generic;
using System.IO;
using System.Xml;

namespace Brimeto.GalneNix.Authorization.v1
{
    /// <summary>
    /// Description of Product features that are required to unlock it
    /// </summary>
    public class ProductConfig
    {
        string _productName;
        Guid? _productID;
        Dictionary<byte, string> _featuresByID;
        Dictionary<string, byte> _featuresByName;

        /// <summary>
        /// Default constructor
        /// </summary>
        public ProductConfig()
        {
            FeaturesByID = new Dictionary<byte, string>();
            FeaturesByName = new Dictionary<string, byte>();
        }

        /// <summary>The product name</summary>
        public string ProductName { get => _productName; set => _productName = value; }
        /// <summary>The product GUID</summary>
        public Guid? ProductID { get => _productID; set => _productID = value; }
        /// <summary>Lookup table of ID to Feature name</summary>
        public Dictionary<byte, string> FeaturesByID { get => _featuresByID; private set => _featuresByID = value; }
        /// <summary>Lookup table of Feature name to ID</summary>
        public Dictionary<string, byte> FeaturesByName { get => _featuresByName; private set => _featuresByName = value; }
    }

    /// <summary>
    /// Reads the product configuration file,
    /// which defines product and module names, guids, features and their IDs.
    /// </summary>
    public class ProductConfigReader
    {
        Stream _readStream;

        /// <summary>
        /// Initiate a product configuration reader from a stream, which points to the data location.
        /// </summary>
        /// <param name="stream">The stream ojbect for the product configuration.</param>
        public ProductConfigReader(Stream stream) { _readStream = stream; }
        /// <summary>
        /// Read the product configuration for the defined product or module. The read method may be called multiple
        /// times to read different products.
        /// </summary>
        /// <param name="productConfig">The product configuration object.</param>
        /// <returns>
        /// True if success (true to read again to read next scoped product, false if complete)
        /// </returns>
        public bool Read(out ProductConfig productConfig) { return Read(null, out productConfig); }

        /// <summary>
        /// Read an explicit product configuration from the configuration file.
        /// </summary>
        /// <param name="desiredProductName">The desired product to read</param>
        /// <param name="productConfig">The product configuration object.</param>
        /// <returns>True if success (true to read again to read next scoped product, false if complete)</returns>
        public bool Read(string desiredProductName, out ProductConfig productConfig)
        {
			productConfig = null;
			var xmlReader = new XmlTextReader(_readStream);
			xmlReader.XmlResolver = null;
			bool isOk = false;
			bool readMore = true;
			while (readMore)
			{
				readMore = xmlReader.Read();
				if (readMore && xmlReader.IsStartElement())
				{
					string elementName = xmlReader.Name.ToLower();
					switch (elementName)
					{
						case "productconfiguration":
							isOk = ProcessProductConfig(xmlReader.ReadSubtree(), desiredProductName, out productConfig);
							break;
					}
					if (!isOk) break;
				}
			}

            return isOk;
        }

        /// <summary>
        /// Releases the reader.
        /// </summary>
        public void Dispose()
        {
        }

		private bool ProcessProductConfig(XmlReader reader, string desiredProductName, out ProductConfig productConfig)
		{
			productConfig = null;

			if (!reader.Read()) return false;

			bool bResult = false;
			bool readMore = true;
			while (readMore)
			{
				readMore = reader.Read();
				if (readMore && reader.IsStartElement())
				{
					string elementName = reader.Name.ToLower();
					switch (elementName)
					{
						case "product":
							bResult = ProcessProduct(reader.ReadSubtree(), desiredProductName, out productConfig);
							reader.Skip();
							if (!string.IsNullOrEmpty(desiredProductName))
							{
								if (bResult) readMore = false; // found the desired product
								else bResult = true; // not this product, keep looking
							}
							break;
					}
					if (!bResult) break;
				}
			}
			return bResult && productConfig != null;
		}

        private bool ProcessProduct(XmlReader reader, string desiredProductName, out ProductConfig productConfig)
        {
            productConfig = null;
			while (true)
			{
				bool readMore = reader.Read();
				while (readMore)
				{
					bool bOk = reader.MoveToFirstAttribute();
					while (true)
					{
						if (!bOk) break;
						ProductConfig prodConfig = new ProductConfig();
						for (int i = 0; i < reader.AttributeCount; i++)
						{
							switch (reader.Name.ToLower())
							{
								case "name":
									prodConfig.ProductName = reader.Value;
									break;
								case "id":
									try { prodConfig.ProductID = new Guid(reader.Value); }
									catch (Exception) { return false; } // failed !
									break;
							}
							reader.MoveToNextAttribute();
						}

						// verify we read the right things :
						if (string.IsNullOrEmpty(prodConfig.ProductName)) return false;
						if (!prodConfig.ProductID.HasValue) return false;
						bool bFeaturesOk = true;
						while (readMore)
						{
							readMore = reader.Read();
							if (readMore && reader.IsStartElement())
							{
								switch (reader.Name.ToLower())
								{
									case "features":
										bFeaturesOk = ProcessFeatures(reader.ReadSubtree(), ref prodConfig);
										reader.Skip();
										break;
								}
								if (!bFeaturesOk) break;
							}
						}
						if (!bFeaturesOk) return false; // error !

						// does the product name match ?
						if (!string.IsNullOrEmpty(desiredProductName))
						{
							// no match so read on !
							if (desiredProductName.CompareTo(prodConfig.ProductName) != 0)
							{
								return false;
							}
						}
						productConfig = prodConfig;
						return true; // found a match, or we didn't care about product name so take the first one
					} // forever loop to read attributes.

					break; // out of while loop
				}

				break; // out of forever loop
			}

            return false;
        }

        private bool ProcessFeatures(XmlReader reader, ref ProductConfig prodConfig)
        {
			if (!reader.Read()) return false;
			if (!reader.MoveToFirstAttribute()) return false;

			string featureName = null;
			byte featureID = 0;
			for (int i = 0; i < reader.AttributeCount; i++)
			{
				switch (reader.Name.ToLower())
				{
					case "name":
						featureName = reader.Value;
						break;
					case "id":
						try { featureID = byte.Parse(reader.Value); }
						catch (Exception) { return false; } // failed !
						break;
				}
				reader.MoveToNextAttribute();
			}
			if (string.IsNullOrEmpty(featureName)) return false;

			prodConfig.FeaturesByID.Add(featureID, featureName);

			// also add the reverse lookup :
			prodConfig.FeaturesByName.Add(featureName, featureID);

			return true;
        }
    }


}
