/*
 * Contract for a device that exchanges frames over an IConnection: Open and Close govern IsOpen,
 * and traffic surfaces as events for received and sent frames, unknown data, timeouts and
 * transaction outcomes, with input converters installed separately.
 */
using Brimeto.GalneNix.Core;
using Brimeto.GalneNix.Core.Connections;
using System;

namespace Brimeto.GalneNix.Device.Framework.Frame
{
	public interface IFrameDevice : IDisposable
	{
		event ProtectedEventHandler Opened;

		bool IsOpen{get;}

		event ProtectedEventHandler Closed;

		event ProtectedEventHandler TimeoutOccurred;

		event ProtectedEventHandler<IFrameReceivedData> FrameDataReceived;
		event ProtectedEventHandler<IFrameSendData> FrameDataSent;

		event ProtectedEventHandler<int> UnknownDataReceived;
		event ProtectedEventHandler<int> TransactionCompleted;
		event ProtectedEventHandler<int> TransactionFailed;

		IConnection Connection { get; }

		WorkQueue WorkQueue { get; }

		void Open(IConnection connection);
		void Close();

		void InstallInputConverter(IFrameInputConverter converter);
	}
}
