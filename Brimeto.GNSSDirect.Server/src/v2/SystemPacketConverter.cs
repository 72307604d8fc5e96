/*
 * Converts between raw packets and system objects under the DirectServerV2 API version. It parses
 * an authorization request from a packet's data section, and it builds outgoing packets from a
 * packet ID, with or without a payload. Each method that catches exceptions logs them and
 * rethrows.
 */
using System;
using System.Linq;
using Brimeto.GalneNix;
using Brimeto.GalneNix.Core;
using Brimeto.GalneNix.Core.Authorization;

namespace Brimeto.GNSSDirect.Server.v2
{
    public class SystemPacketConverter : PacketConverterBase
    {
        /// <summary>
        /// This version byte is passed to the base converter and is also stamped directly on
        /// header-only packets.
        /// </summary>
        private static byte _apiVersion
        {
            get { return (byte)APIVersion.DirectServerV2; }
        }
        public SystemPacketConverter()
            : base(_apiVersion) { }

        public virtual AuthorizationRequest ToAuthorizationRequest(byte[] data)
        {
            CheckArgument(data);
            try
            {
                // Parsing starts at the data section. The offset advances by ref, so the GUID,
                // application and assembly name must arrive in this order, and each string carries
                // a two-byte count.
                int offset = (int)PacketOffset.DATA;
                Guid guid = ByteAccessor.GetGuid(data, ref offset);
                string application = ByteAccessor.GetStringTwoByteCount(data, ref offset);
                string assemblyName = ByteAccessor.GetStringTwoByteCount(data, ref offset);
                return new AuthorizationRequest(new AuthorizationInfo(guid, application, assemblyName));
            }
            catch (Exception ex)
            {
                Log.Instance(typeof(SystemPacketConverter)).Error(ex.Message, ex);
                // A bare throw keeps the original stack trace after logging.
                throw;
            }
        }

        /// <summary>
        /// Builds a header-only packet straight through PacketFramer, without the base ToPacket.
        /// </summary>
        public virtual byte[] ToPacket(SystemPacketID id)
        {
            try
            {
                return PacketFramer.CreatePacket((UInt16)id, _apiVersion);
            }
            catch (Exception ex)
            {
                Log.Instance(typeof(SystemPacketConverter)).Error(ex.Message, ex);
                throw;
            }
        }

        public virtual byte[] ToPacket(SystemPacketID id, byte[] data)
        {
            return base.ToPacket((UInt16)id, data);
        }

        public virtual byte[] ToPacket(AuthorizationResponse dataObject)
        {
            CheckArgument(dataObject);
            try
            {
                using (System.IO.MemoryStream memoryStream = new System.IO.MemoryStream())
                {
                    // The payload is a single byte holding the Response value cast to byte.
                    StreamAccessor.Write(memoryStream, (byte)dataObject.Response);
                    return ToPacket(SystemPacketID.AuthorizationResponse, memoryStream.ToArray());
                }
            }
            catch (Exception ex)
            {
                Log.Instance(typeof(SystemPacketConverter)).Error(ex.Message, ex);
                throw;
            }
        }
    }
}
