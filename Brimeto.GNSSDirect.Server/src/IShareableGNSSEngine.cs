/*
 * Describes a receiver operation by its kind and by whether it is an extension, and defines a
 * shareable engine that adds connecting by URI and disconnecting on top of the combined core,
 * engine and status-event interfaces.
 */
using System;
using Brimeto.GalneNix.Core;
using Brimeto.GalneNix.GNSS.Engine;

using Brimeto.GalneNix.GNSS.System.GNSS.Data;
using Brimeto.GalneNix.GNSS.System.GNSS.ReceivedData.Epoch;
using Brimeto.GalneNix.GNSS.System.GNSS.ReceivedData.Status;
using Brimeto.GalneNix.GNSS.System.GNSS.RTC.ReceivedData;

using Brimeto.GalneNix.GNSS.System.GNSS.SendData;

namespace Brimeto.GNSSDirect.Server
{
	public enum ReceiverOperationType
	{
		/// <summary>
		/// None is the zero value, so an operation whose type was never set reads as None.
		/// </summary>
		None,
		NMEAOutputApplied,
		InstallOption,
		Reset,
		PowerDown,
		SurveyPointLastChanged,
		UpdateFirmware,
		InitializingServices,
	}

    public interface IReceiverOperation
    {
		ReceiverOperationType Operation { get; set; }

		bool IsExtension { get; set; }

		bool Affects(ReceiverPort receiverPort);
    }

	public interface IShareableGNSSEngine : IDisposable,
		IShareableGNSSEngineCore, IGNSSEngine, IReceiverStatusEvents, IEpochDataEvents, IRealtimeStatusEvents, IBrimetoRealtimeStatusEvents
	{
		void Connect(Uri connectionUri);

		void Disconnect();

		/// <summary>
		/// Redeclares the get-only Configuration from IShareableGNSSEngineCore with a setter, so
		/// holders of this interface can also assign it.
		/// </summary>
		IReceiverConfiguration Configuration { get; set; }
	}
}
