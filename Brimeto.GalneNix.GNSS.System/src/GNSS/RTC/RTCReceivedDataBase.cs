/*
 * Abstract base for received RTC data objects; it holds no state of its own.
 */
using System;
using Brimeto.GalneNix.Core;
using Brimeto.GalneNix.GNSS.System.GNSS.RTC.ReceivedData;

namespace Brimeto.GalneNix.GNSS.System.GNSS.RTC
{
	public abstract class RTCReceivedDataBase : PublishableBase, IRTCReceivedData, IPublishable
	{
		protected RTCReceivedDataBase()
		{
		}

		/// <summary>
		/// Subclass copy constructors chain here, and it only rejects a null source.
		/// </summary>
		protected RTCReceivedDataBase(RTCReceivedDataBase other)
		{
			if (other != null)
			{
				return;
			}
			throw new ArgumentNullException("other");
		}
	}
}
