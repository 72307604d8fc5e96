using System;
using System.Linq;
using Brimeto.GalneNix.GNSS.Core;
using Brimeto.GalneNix.Core;
using System.Runtime.InteropServices;
using System.IO;
using Brimeto.GalneNix.Authorization.v2;
using Brimeto.GalneNix.Core.Authorization;

namespace Brimeto.GNSSDirect.Server.v1
{
    /// <summary>
    /// Converter for System category packets.
    /// </summary>
    public class SystemPacketConverter : PacketConverterBase
    {
        #region properties

        /// <summary>
        /// Gets the category number for system packets.
        /// </summary>
        private static byte CATEGORY { get { return (byte)PacketCategory.System; } }
        #endregion

        /// <summary>
        /// Initializes a new instance of the <see cref="SystemPacketConverter"/> class.
        /// </summary>
        public SystemPacketConverter() : base(CATEGORY) { }

        #region data object methods
        /// <summary>
        /// Converts the byte array into an <see cref="AuthorizationRequest"/> object.
        /// </summary>
        /// <param name="data">Byte data.</param>
        /// <returns>AuthorizationRequest object instance</returns>
        /// <exception cref="PacketConversionException">When the conversion has failed.</exception>
        public virtual AuthorizationRequest ToAuthorizationRequest(byte[] data)
        {
            CheckArgument(data);

            try
            {
                // Parsing begins at offset 1, so the first byte is skipped; each accessor advances
                // start past what it read, so the guid, then the description, then the client id
                // must be read in this order.
                int start = 1;
                Guid ownerGuid = ByteAccessor.GetGuid(data, ref start);
                // Both strings carry a two-byte length prefix; too short or malformed data throws
                // inside the try and is logged before being rethrown.
                string description = ByteAccessor.GetStringTwoByteCount(data, ref start);
                string clientId = ByteAccessor.GetStringTwoByteCount(data, ref start);

                return new AuthorizationRequest(new AuthorizationInfo(ownerGuid, description, clientId));
            }
            catch (Exception ex)
            {
                // The exception is logged and then rethrown unchanged, so callers still see the
                // original failure.
                Log.Instance(typeof(SystemPacketConverter)).Error(ex.Message, ex);
                throw;
            }
        }
        #endregion

        #region packet conversion methods
        /// <summary>
        /// Packets received to a packet of unknown data with an appropriate ID.
        /// </summary>
        /// <param name="id">The packet ID.</param>
        /// <returns>A byte array packet.</returns>
        public virtual byte[] ToPacket(SystemPacketID id)
        {
            try
            {
                // This packet carries only the ID and the API version, with no data.
                return PacketFramer.CreatePacket((ushort)id, _apiVersion);
            }
            catch (Exception ex)
            {

                Log.Instance(typeof(SystemPacketConverter)).Error(ex.Message, ex);
                throw;
            }
        }

        /// <summary>
        /// Packets received to a packet of unknown data with an appropriate ID.
        /// </summary>
        /// <param name="id">The packet ID.</param>
        /// <returns>A byte array packet.</returns>
        public virtual byte[] ToPacket(SystemPacketID id, byte[] data)
        {

            // The ID is widened to ushort for the base framer; the data is passed through as
            // given.
            return base.ToPacket((ushort)id, data);
        }

        /// <summary>
        /// Convert the object to a byte[]
        /// </summary>
        public virtual byte[] ToPacket(AuthorizationResponse dataObject)
        {
            CheckArgument(dataObject);

            try
            {
                using (MemoryStream ms = new MemoryStream())
                {
                    // The reply body is a single byte holding the response value, so the response
                    // value must fit in a byte.
                    StreamAccessor.Write(ms, (byte)dataObject.Response);

                    return ToPacket(SystemPacketID.AuthorizationResponse, ms.ToArray());
                }
            }
            catch (Exception ex)
            {
                Log.Instance(typeof(SystemPacketConverter)).Error(ex.Message, ex);
                throw;
            }
        }
        #endregion
    }
}
