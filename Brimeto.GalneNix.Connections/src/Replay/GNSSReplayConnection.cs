/*
 * Replays recorded GNSS connection data from a stream, one record per ReadData call, paced by
 * timestamps stored in the recording. Each record is a 2-byte length, a 4-byte timestamp in
 * milliseconds and then the payload. The timestamp is measured against a stopwatch that starts at
 * the first read after Open or after end-of-stream handling, because both of these clear it. Read
 * failures do not throw to the caller: they null the data, signal EndOfConnectionEvent and return
 * false.
 */
using System;
using System.IO;
using System.Threading;
using Brimeto.GalneNix.Core;
using Brimeto.GalneNix.Core.Connections;

namespace Brimeto.GalneNix.Connections.Replay
{
	public class GNSSReplayConnection : ReplayConnection
	{
		/// <summary>
		/// Null until the first ReadData after Open or HandleEOS. Each record's timestamp is
		/// compared with its elapsed milliseconds.
		/// </summary>
		private System.Diagnostics.Stopwatch _replayTime;

		public GNSSReplayConnection(Stream stream) : base(stream, false)
		{
		}

		public GNSSReplayConnection(Stream stream, bool transferOwnership) : base(stream, transferOwnership)
		{
		}

		public override bool Open()
		{
			// Clearing the clock makes pacing restart from the first record read after reopening.
			_replayTime = null;
			return base.Open();
		}

		protected override bool ReadData(ref byte[] connectionData)
		{
		    ushort length;
		    uint timestamp;
		    if (Stream == null)
		    {
		        return false;
		    }

		    try
		    {
		        // Started lazily, so time spent between Open and the first read does not count
		        // against the recorded timestamps.
		        if (_replayTime == null)
		        {
		            _replayTime = new System.Diagnostics.Stopwatch();
		            _replayTime.Start();
		        }

		        var preamble = new byte[2];
		        var header = new byte[4];
		        int bytesRead = Stream.Read(preamble, 0, 2);
		        if (bytesRead == 0)
		        {
		            throw new EndOfStreamException("End of stream reached while reading the replay preamble.");
		        }
		        if (bytesRead < 1)
		        {
		            throw new IOException("Failed to read the replay preamble.");
		        }
		        bytesRead = Stream.Read(header, 0, 4);
		        if (bytesRead == 0)
		        {
		            throw new EndOfStreamException("End of stream reached while reading the replay data header.");
		        }
		        if (bytesRead < 1)
		        {
		            throw new IOException("Failed to read the replay data header.");
		        }
		        length =
		            ByteOrdering.Convert(BitConverter.ToUInt16(preamble, 0),
		                ByteOrderType.LittleEndian);
		        timestamp = ByteOrdering.Convert(BitConverter.ToUInt32(header, 0),
		            ByteOrderType.LittleEndian);
		        connectionData = new byte[length];
		        bytesRead = Stream.Read(connectionData, 0, length);
		        if (bytesRead == 0)
		        {
		            throw new EndOfStreamException("End of stream reached while reading the replay data.");
		        }
		        if (bytesRead < 1)
		        {
		            throw new IOException("Failed to read the replay data.");
		        }
		        // A short read keeps only the bytes received. For example, a length of 100 with 60
		        // bytes read leaves a 60-byte array.
		        if (length != bytesRead)
		        {
		            Array.Resize<byte>(ref connectionData, bytesRead);
		        }
		        long elapsed = _replayTime.ElapsedMilliseconds;
		        // Unless FastReplay is set, this waits until the stopwatch catches up with the
		        // record. A timestamp of 1500 at 1200 ms elapsed waits 300 ms, and a record
		        // already due is returned at once.
		        if (!Settings.FastReplay && elapsed < timestamp)
		        {
		            EventWaitHandle manualResetEvent = new ManualResetEvent(false);
		            manualResetEvent.WaitOne((int) (timestamp - elapsed), false);
		            manualResetEvent.Close();
		            manualResetEvent = null;
		        }
		    }
		    catch (EndOfStreamException endOfStreamException)
		    {
		        // EndOfStreamException derives from IOException, so this handler must come before
		        // the next one. Reaching the end signals EndOfConnectionEvent without setting an
		        // error status.
		        Log.Instance<GNSSReplayConnection>(this).Error(endOfStreamException.Message, endOfStreamException);
		        EndOfConnectionEvent.Set();
		        connectionData = null;
		        return false;
		    }
		    catch (IOException inputOutputException)
		    {
		        Log.Instance<GNSSReplayConnection>(this).Error(inputOutputException.Message, inputOutputException);
		        // Other I/O failures also mark the connection with ErrorIO and publish that status
		        // before signalling the end.
		        ConnectionStatus.ErrorStatus = ErrorStatus.ErrorIO;
		        this.PublishStatus(ConnectionStatus);
		        EndOfConnectionEvent.Set();
		        connectionData = null;
		        return false;
		    }
		    return true;
		}

		protected override bool HandleEOS()
		{
			// Clears the clock so that, if reading continues after the base handling, pacing
			// restarts from the next record.
			_replayTime = null;
			return base.HandleEOS();
		}
	}
}
