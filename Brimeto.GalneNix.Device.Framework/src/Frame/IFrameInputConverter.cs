using System.Collections.Generic;
using Brimeto.GalneNix.Core;

namespace Brimeto.GalneNix.Device.Framework.Frame
{
	/// <summary>
	/// Builds incoming frames one byte at a time and raises FrameDataReceived when a frame is
	/// built.
	/// </summary>
	public interface IFrameInputConverter
	{
		event ProtectedEventHandler<IFrameReceivedData>	FrameDataReceived;

		/// <summary>
		/// Pair of integers identifying this converter.
		/// </summary>
		KeyValuePair<int, int>	ConverterKey { get; }

		/// <summary>
		/// Builds the input data.
		/// </summary>
		FrameBuildState Process(byte data);

		/// <summary>
		/// Resets the input converters for a new message.
		/// </summary>
		void Reset();
		/// <summary>
		/// Resets the input converters completely.
		/// </summary>
		void FullReset();
	}
}
