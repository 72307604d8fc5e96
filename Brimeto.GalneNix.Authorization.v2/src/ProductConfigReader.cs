using System;
using System.IO;
using Brimeto.GalneNix.Core;
using Brimeto.GalneNix.Data.XBO;

namespace Brimeto.GalneNix.Authorization.v2
{
    /// <summary>
    /// Utility class for reading the ProductConfig
    /// </summary>
    public static class ProductConfigReader
    {
        /// <summary>
        /// Read a base64 string of the product config binary file
        /// </summary>
        /// <param name="productConfigBase64"></param>
        /// <param name="productConfig"></param>
        /// <returns></returns>
        public static bool Read(string productConfigBase64, out ProductConfig productConfig)
        {
            if (string.IsNullOrEmpty(productConfigBase64))
            {
                throw new InvalidDataException();
            }

            try
            {
                // The out parameter must be assigned before any exception can escape the try
                // block.
                productConfig = null;

                // Invalid base64 throws FormatException, which is logged and rethrown.
                using (var ms = new MemoryStream(Convert.FromBase64String(productConfigBase64)))
                {
                    return Read(ms, out productConfig);
                }
            }
            catch (Exception ex)
            {
                Log.Instance(typeof(ProductConfigReader)).Error(ex.Message, ex);

                throw;
            }
        }

        /// <summary>
        /// Return types of a read
        /// </summary>
        public enum ResultType : int
        {
            Success = 0
        }

        /// <summary>
        /// Read from a stream
        /// </summary>
        /// <param name="stream"></param>
        /// <param name="productConfig"></param>
        /// <returns></returns>
        public static bool Read(Stream stream, out ProductConfig productConfig)
        {
            productConfig = null;

            string name;

            if (!StreamAccessor.GetOneByteCount(stream, out name))
            {
                return false;
            }

            Guid id;

            if (!StreamAccessor.Get(stream, out id))
            {
                return false;
            }

            XBOSchemaReader schemaReader = new XBOSchemaReader();
            XBOSchema schema = null;

            if (schemaReader.Read(stream, out schema))
            {
                // Only built once every field has been read, so productConfig stays null whenever
                // false is returned.
                productConfig = new ProductConfig(name, id, schema);

                return true;
            }

            return false;
        }
    }
}
