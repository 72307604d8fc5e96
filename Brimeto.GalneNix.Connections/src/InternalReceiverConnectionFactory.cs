namespace Brimeto.GalneNix.Connections
{
	using System;
	using System.Collections.Generic;
	using System.IO.Ports;
	using System.Linq;

	using Brimeto.GalneNix.Core.Connections;
	using Brimeto.GalneNix.Core.Connections.Schemes;

	using Serial;
	using ConnectionScheme = Brimeto.GalneNix.Connections.Schemes.ConnectionScheme;

	/// <summary>
	/// Represents a factory for creating <see cref="SerialConnection"/> to the detected internal receiver.
	/// </summary>
	public class InternalReceiverConnectionFactory : IConnectionFactory, IConnectionScheme
	{
		public static ConnectionScheme Scheme { get; } = new ConnectionScheme(new[]
		{
			"ir",
			"internal_receiver"
		});

		/// <summary>
		/// Create a connection to the detected internal receiver.
		/// </summary>
		/// <param name="connectionUri">Uri representation of the connection to create.</param>
		/// <returns>A connection to the detected internal receiver port.</returns>
		public IConnection Create(Uri connectionUri)
		{
			// The Uri is ignored; the port always comes from detection.
			return Create(CreateDefaultParams());
		}

		/// <summary>
		/// Create a connection to the detected internal receiver.
		/// </summary>
		/// <param name="uriParameters">Collection of string based connection parameters.</param>
		/// <returns>A connection to the detected internal receiver port.</returns>
		public IConnection Create(IDictionary<string, string> uriParameters)
		{
			// The supplied parameters are ignored in favour of detected ones, which always hold
			// "port", so the check below never fails.
			var parameters = CreateDefaultParams();
			if (!parameters.ContainsKey("port"))
			{
				throw new UriFormatException("Missing port parameter");
			}
			// Both the port and the connection settings use 115200 baud, 8 data bits, no parity.
			return new SerialConnection(
				new SerialPort(parameters["port"], 115200),
				new SerialConnectionSettings(115200, Parity.None, 8)
				);
		}

		/// <summary>
		/// Converts the connection Uri to an addressible Uri
		/// </summary>
		/// <param name="connectionUri">The target connection Uri</param>
		/// <returns>An addressible Uri for the device.</returns>
		public Uri ToIdentifier(Uri connectionUri)
		{
			if (!Scheme.IsValid(connectionUri))
			{
				throw new UriFormatException("Invalid connection scheme");
			}
			return ToIdentifier(UriParameters.Parse(connectionUri));
		}

		/// <summary>
		/// Gets an addressible Uri for the detected internal receiver port
		/// </summary>
		/// <param name="uriParameters">The target connection parameters collection</param>
		/// <returns>An addressible Uri for the device.</returns>
		public Uri ToIdentifier(IDictionary<string, string> uriParameters)
		{
			var parameters = CreateDefaultParams();
			return new Uri("serial://" + parameters["port"]);
		}

		/// <summary>
		/// Get a friendly name for the detected internal receiver port
		/// </summary>
		/// <param name="uriParameters">The target connection parameters collection</param>
		/// <returns>A friendly string representation of the device.</returns>
		public string FriendlyName(IDictionary<string, string> uriParameters)
		{
			var parameters = CreateDefaultParams();
			// For example, port "COM3" gives "/dev/internal_receiverCOM3 (ir)".
			return $"/dev/internal_receiver{parameters["port"]} (ir)";
		}

		/// <inheritdoc />
		public IEnumerable<string> SupportedSchemes => Scheme.SupportedSchemes;

		/// <inheritdoc />
		public string DefaultScheme => Scheme.DefaultScheme;

		/// <summary>
		/// Detection runs anew on every call, so Create, ToIdentifier and FriendlyName can each
		/// resolve to a different port if devices change between calls. Filters are tried in order
		/// and the first that matches any port wins; ties go to the lowest key.
		/// </summary>
		private IDictionary<string, string> CreateDefaultParams()
		{
			var availablePorts = SerialPortDetector.DetectPorts();
			var filter = "Silicon Labs";
			// FirstOrDefault on an empty match yields a default pair whose Value is null, which is
			// what the following null checks rely on.
			var port = availablePorts
				.Where(x => x.Value.Description.ToLowerInvariant().IndexOf(filter.ToLowerInvariant()) != -1)
				.OrderBy(x => x.Key)
				.FirstOrDefault()
				.Value;
			if (port == null)
			{
				filter = "bluetooth";
				port = availablePorts
					.Where(x => x.Value.Description.ToLowerInvariant().IndexOf(filter.ToLowerInvariant()) != -1)
					.OrderBy(x => x.Key)
					.FirstOrDefault()
					.Value;
			}
			if (port == null)
			{
				filter = "bthserial";
				port = availablePorts
					.Where(x => x.Value.Description.ToLowerInvariant().IndexOf(filter.ToLowerInvariant()) != -1)
					.OrderBy(x => x.Key)
					.FirstOrDefault()
					.Value;
			}
			if (port == null)
			{
				// Thrown when none of the three filters matches, including when no ports are
				// detected at all.
				throw new InvalidOperationException("No serial ports detected");
			}
			return new Dictionary<string, string>
			{
				{ "port", port.Name }
			};
		}
	}
}
