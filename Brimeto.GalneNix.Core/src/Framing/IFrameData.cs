using System;
using System.Linq;

namespace Brimeto.GalneNix.Core.Framing
{
    /// <summary>
    ///  Interface describing a ChunkFrame. A chunk frame is design to accumulate "chunks" of data. Each chunk can be one or N bytes in size, depending upon the type of the data being accumulated.
    /// </summary>
    public interface IFrameData
    {
        /// <summary>
        /// This index of the next chunk to be received.
        /// </summary>
        int Index { get; set; }
        /// <summary>
        /// The number of chunks that have been received.
        /// </summary>
        int Count { get; }
        /// <summary>
        /// 'true' if the accumulated frame data is considered to be "complete".
        /// </summary>
        bool IsComplete { get; }
        /// <summary>
        /// 'true' if this frame was considered incomplete and has been closed off by a stream rewind event.
        /// </summary>
        bool IsEOF { get; }
        /// <summary>
        /// The byte order (Byte Alpha or Byte Beta) that the bytes were received in. Some frame formats require information about what byte order the frame data was received in.
        /// </summary>
        ByteOrderType ByteOrder { get; }
        /// <summary>
        /// Test method only. Return the internal buffer. Subject to removal.
        /// </summary>
        byte[] Store { get; }
        /// <summary>
        /// Returns the first byte (byte 0) from the chunkframe if it is present, otherwise return the null 0 value;
        /// </summary>
        /// <returns>the bytes value or 0; </returns>
        byte GetValue();

        /// <summary>
        /// Appends one received byte as the next chunk.
        /// </summary>
        void Add(byte newval);
        /// <summary>
        /// Appends count bytes from dataBuffer, beginning at startIndex, as received chunks.
        /// </summary>
        void Add(byte[] dataBuffer, int startIndex, int count);
        /// <summary>
        /// Grows the internal store by length bytes so later Add calls have room.
        /// </summary>
        void AddStorage(int length);
        /// <summary>
        /// Clears the accumulated chunks so the frame can take a new sentence; IsComplete and IsEOF
        /// should read false afterwards.
        /// </summary>
        void Reset();
    }
}
