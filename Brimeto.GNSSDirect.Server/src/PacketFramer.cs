/*
 * Builds and parses binary packets laid out as A0 AF, a version byte, a two-byte payload length, a
 * two-byte ID, the payload, then E0 EF. The static methods write such a packet into a
 * MemoryStream. ReadPacket is a state machine that takes one received byte per call and keeps its
 * state, length, ID and payload buffer in fields between calls. It returns true only on the call
 * that supplies the closing byte.
 */
using System;
using System.IO;
using System.Linq;
using Brimeto.GalneNix.Core;

namespace Brimeto.GNSSDirect.Server
{
    public class PacketFramer : IDisposable
    {
        #region Types

        /// <summary>
        /// Each state names the byte expected on the next call to ReadPacket, in the same order as
        /// the fields on the wire.
        /// </summary>
        private enum ParseState
        {
            STX1,
            STX2,
            Version,
            Length1,
            Length2,
            ID1,
            ID2,
            Payload,
            ETX1,
            ETX2
        }

        #endregion

        #region Constants

        private const int STX1_INDEX = 0;
        private const int VER_INDEX = 2;
        private const int LEN1_INDEX = 3;
        private const int ID1_INDEX = 5;
        private const int PAYLOAD_INDEX = 7;

        private const byte STX1 = 0xA0;
        private const byte STX2 = 0xAF;

        private const byte ETX1 = 0xE0;
        private const byte ETX2 = 0xEF;

        #endregion

        #region Fields

        private readonly byte[] _bytes = new byte[2];
        private MemoryStream _data = new MemoryStream();
        private ParseState _currentState;
        /// <summary>
        /// Zero means no version has been seen yet. The first version byte received is kept, and
        /// every later packet must carry the same one.
        /// </summary>
        private byte _packetVersion;
        private ushort _payloadLength;
        private ushort _receivedPacketId;

        #endregion

        #region Properties

        public ushort PacketID
        {
            get { return _receivedPacketId; }
        }

        public byte PacketVersion => _packetVersion;

        #endregion

        #region Methods

        /// <summary>
        /// Feeds one byte into the framer. The loop body runs once per call, because each case
        /// breaks out of the switch and the loop then breaks. The ref arguments are written only
        /// when true is returned, so a caller can pass the same variables on every call.
        /// </summary>
        public bool ReadPacket(byte data, ref ushort packetID, ref byte packetVersion, ref byte[] packetData)
        {
            var retValue = false;
            while(true) {
                switch(_currentState) {
                    case ParseState.STX1 :
                        _data.SetLength(0); // Reset the payload buffer.

                        if(STX1 == data) {
                            _currentState = ParseState.STX2;
                        }

                        else {
                            _currentState = ParseState.STX1;
                        }

                        break;

                    case ParseState.STX2 :
                        if(STX2 == data) {
                            _currentState = ParseState.Version;
                        }

                        else {
                            _currentState = ParseState.STX1;
                            // A byte other than 0xAF after 0xA0 restarts the search, and that byte
                            // is not itself tested as a new 0xA0.
                            Log.Instance(typeof(ParseState)).Debug("Invalid STX2");
                        }

                        break;

                    case ParseState.Version :
                        // Latches the version on the first packet. Because the latched value is
                        // compared next, that first packet always passes this check.
                        if(_packetVersion == 0) {
                            _packetVersion = data;
                        }

                        if(_packetVersion == data) {
                            _currentState = ParseState.Length1;
                        }

                        else {
                            _data.SetLength(0);
                            _currentState = ParseState.STX1;
                            Log.Instance(typeof(ParseState)).Debug("Invalid Version");
                        }

                        break;

                    case ParseState.Length1 :
                        _bytes[0] = data;
                        _currentState = ParseState.Length2;

                        break;

                    case ParseState.Length2 :
                        _bytes[1] = data;
                        // BitConverter joins the two bytes in the platform's byte order. On a
                        // little-endian machine the first byte is the low byte, so 0x05 then 0x00
                        // gives a length of 5.
                        _payloadLength = BitConverter.ToUInt16(_bytes, 0);
                        _currentState = ParseState.ID1;

                        break;

                    case ParseState.ID1 :
                        _bytes[0] = data;
                        _currentState = ParseState.ID2;

                        break;

                    case ParseState.ID2 :
                        _bytes[1] = data;
                        _receivedPacketId = BitConverter.ToUInt16(_bytes, 0);

                        // A zero length skips the Payload state, so ETX1 is expected right after
                        // the ID.
                        if(_payloadLength > 0) {
                            _data.SetLength(0);
                            _currentState = ParseState.Payload;
                        }

                        else {
                            _currentState = ParseState.ETX1;
                        }

                        break;

                    case ParseState.Payload :
                        _data.WriteByte(data);

                        // Payload bytes are stored without inspection, so they may contain the
                        // marker values. With a length of 3, the third payload byte moves the
                        // machine to ETX1.
                        if(_data.Length == _payloadLength) {
                            _currentState = ParseState.ETX1;
                        }

                        break;

                    case ParseState.ETX1 :
                        if(ETX1 == data) {
                            _currentState = ParseState.ETX2;
                        }

                        else {
                            _data.SetLength(0);
                            _currentState = ParseState.STX1;
                            Log.Instance(typeof(ParseState)).Debug("Invalid ETX1");
                        }

                        break;

                    case ParseState.ETX2 :
                        if(ETX2 == data) {
                            // ToArray copies the buffer, so the returned array is unaffected when
                            // the next packet resets the stream.
                            packetData = _data !=null ? _data.ToArray() : null;
                            packetID = PacketID;
                            packetVersion = _packetVersion;
                            retValue = true;
                            _currentState = ParseState.STX1;
                        }

                        else {
                            _data.SetLength(0);
                            _currentState = ParseState.STX1;
                            Log.Instance(typeof(ParseState)).Debug("PacketFramer.ReadPacket exiting");
                        }

                        break;
                }

                break;
            }

            return retValue;
        }

        public static void AddHeader(Stream stream)
        {
            StreamAccessor.Write(stream, STX1);
            StreamAccessor.Write(stream, STX2);
        }

        public static void AddFooter(Stream stream)
        {
            StreamAccessor.Write(stream, ETX1);
            StreamAccessor.Write(stream, ETX2);
        }

        /// <summary>
        /// Writes header, version, length, ID, payload and footer in that order. With id 5, version
        /// 1 and a two-byte payload the packet is 2+1+2+2+2+2 = 11 bytes, or 9 bytes with no
        /// payload. A zero version would clash with ReadPacket, where zero means none seen. That
        /// check throws before the try block, so it reaches the caller. Any exception while writing
        /// is logged and gives a null result.
        /// </summary>
        public static byte[] CreatePacket(ushort id, byte packetVersion, byte[] payload)
        {
            if(packetVersion == 0) {
                throw new ArgumentException("packetVersion cannot be zero");
            }

            byte[] retValue = null;

            try {
                using(var stream = new MemoryStream()) {
                    AddHeader(stream);
                    StreamAccessor.Write(stream, packetVersion);
                    // The cast keeps only the low 16 bits, so a payload longer than 65535 bytes
                    // gets a wrong length field.
                    StreamAccessor.Write(stream, (ushort)(payload != null ? payload.Length : 0));
                    StreamAccessor.Write(stream, id);

                    if((payload != null) && (payload.Length > 0)) {
                        StreamAccessor.Write(stream, payload);
                    }

                    AddFooter(stream);
                    retValue = stream.ToArray();
                }
            }

            catch(Exception e) {
                Log.Instance(typeof(PacketFramer)).Error(e.Message, e);
            }

            return retValue;
        }

        public static byte[] CreatePacket(ushort id, byte packetVersion)
        {
            return CreatePacket(id, packetVersion, null);
        }

        #region IDisposable implementation

        public void Dispose()
        {
            Dispose(true);
        }

        /// <summary>
        /// Frees the payload stream and sets the field to null, so a second call does nothing.
        /// </summary>
        protected virtual void Dispose(bool disposing)
        {
            if(!disposing) { return; }

            if(_data != null) {
                _data.Dispose();
                _data = null;
            }
        }

        #endregion

        #endregion
    }
}
