using System;
using System.Diagnostics;
using System.IO;
using Brimeto.GalneNix.Core;

namespace Brimeto.GalneNix.GNSS.System.GNSS
{
    #region Class Methods:  GNSSReplayFileWriter
    /// <summary>
    /// Class to write GNSS data from a run to disk for Replay later.
    /// </summary>
    public sealed class GNSSReplayFileWriter : IDisposable
    {
        #region Properties and Methods

        /// <summary>
        /// The BaseStream, typically the file stream opened.
        /// </summary>
        public Stream BaseStream { get; private set; }

        #endregion

        #region Construction

        /// <summary>
        /// Construct the class w/ a file path to open.
        /// </summary>
        /// <param name="path">Path to the file to open.</param>
        public GNSSReplayFileWriter(string path)
        {
            // FileMode.Create truncates any existing file at this path.
            BaseStream = new FileStream(path, FileMode.Create, FileAccess.Write);
            m_start_stopwatch = null;
        }

        /// <summary>
        /// Alternate constructor to write to a stream provided from somewhere else, 
        /// such as a socket stream.
        /// </summary>
        /// <param name="stream">The source stream to write to.</param>
        public GNSSReplayFileWriter(Stream stream)
        {
            BaseStream = stream;
            m_start_stopwatch = null;
        }
        #endregion

        #region Write and Close
        /// <summary>
        /// Telemetry data format:  Size, Timestamp (milliseconds), and buffer of bytes read from the GNSS device.
        /// </summary>
        /// <param name="data">The data to write.</param>
        public void Write(byte[] data)
        {
            // elapsed f/ the first write, or 0 for the first
            long elapsed_ms = 0;

            // The first write, create the stopwatch
            if (m_start_stopwatch == null)
            {
                // The stopwatch starts on the first write, so that record's timestamp is 0 and
                // later stamps count from it.
                m_start_stopwatch = new Stopwatch();
                m_start_stopwatch.Start();
            }
            else
            {
                // elapsed milliseconds since start   
                elapsed_ms = m_start_stopwatch.ElapsedMilliseconds;
            }

            //  * Write next segment size (2 bytes) to disk
            
            {
                // write the next segment bytes
                ushort packet_size = ByteOrdering.Convert((ushort)data.Length, ByteOrderType.LittleEndian);
                // The elapsed time is cast to 32 bits, which wraps after about 49.7 days of
                // recording.
                uint time_stamp = ByteOrdering.Convert((uint)elapsed_ms, ByteOrderType.LittleEndian);
                // BitConverter uses the machine's byte order. Together with the conversion above,
                // this yields little-endian bytes on any host, as the replay reader expects. Each
                // record header is 2 bytes of size then 4 bytes of time, for 6 bytes in all.
                byte[] bytes = BitConverter.GetBytes(packet_size);
                BaseStream.Write(bytes, 0, bytes.Length);
                bytes = BitConverter.GetBytes(time_stamp);
                BaseStream.Write(bytes, 0, bytes.Length);
            }

            //  * Write next buffer in of bytes to disk
            BaseStream.Write(data, 0, (ushort)data.Length);
            // Flushed on every record, so data already written survives if the process ends early.
            BaseStream.Flush();
        }

        /// <summary>
        /// Close file and clean up.
        /// </summary>
        public void Close()
        {
            // Close does not null BaseStream; Dispose does. Calling Write after either one fails.
            BaseStream.Close();
        }

        #endregion

        #region IDisposable

        /// <summary>
        /// Standard Dispose member; cleans up base stream.
        /// </summary>
        public void Dispose()
        {
            Dispose(true);
            GC.SuppressFinalize(this);
        }

        private void Dispose(bool disposing)
        {
            if (disposing)
            {
                if (BaseStream != null)
                {
                    BaseStream.Dispose();
                    BaseStream = null;
                }
            }
        }
        #endregion

        #region Private Members

        /// <summary>
        /// Stopwatch for time stamp on data.
        /// </summary>
        private Stopwatch m_start_stopwatch;

        #endregion
    }
    #endregion
}
