using Brimeto.GalneNix.Core;
using Brimeto.GalneNix.Core.Framing;

namespace Brimeto.GalneNix.Device.Framework.Frame
{
	public interface IFrameSendData : IFrameData, IPublishable
	{
		/// <summary>
		/// Adds data to the end of the frame data.
		/// </summary>
		void Add(byte[] data, short length);

		/// <summary>
		/// Appends the given number of bytes from data; reverse selects whether they are added in
		/// reverse order.
		/// </summary>
		void Add(byte[] data, short length, bool reverse);
	}
}
