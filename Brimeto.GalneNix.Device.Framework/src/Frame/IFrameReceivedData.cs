/*
 * Build takes a received frame one byte at a time and reports a FrameReceivedState;
 * PayloadStartIndex and PayloadLength locate the payload.
 */
using Brimeto.GalneNix.Core;
using Brimeto.GalneNix.Core.Framing;

namespace Brimeto.GalneNix.Device.Framework.Frame
{
	/// <summary>
	/// Represents received data.
	/// </summary>
	public interface IFrameReceivedData : IFrameData, IPublishable
	{
		int ID { get; }
		int PayloadLength { get; }
		int PayloadStartIndex { get; }

		FrameReceivedState Build(byte data);
	}
}
