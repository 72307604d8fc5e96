/*
 * Wraps a SerialPort as a stream connection, and turns URI parameters into such a connection. The
 * constructor closes the port if it is open, then fixes its buffers, timeouts, baud, parity, 8
 * data bits and one stop bit. Open applies the stored baud and parity, opens the port and hands
 * its BaseStream, with ownership, to the StreamConnection reading loop. The settings object is
 * held both here and in base.settings, so idle checks in the base class see the same values. The
 * factory turns a "portnumber" description into a concrete "port-name" by matching detected ports.
 */
using System;
using System.Collections.Generic;
using System.IO.Ports;
using System.Linq;

using Brimeto.GalneNix.Core;
using Brimeto.GalneNix.Core.Connections;
using Brimeto.GalneNix.Core.Connections.Schemes;

using Brimeto.GalneNix.Connections.Streams;

namespace Brimeto.GalneNix.Connections.Serial
{
    public class SerialConnection : StreamConnection
    {
        #region Protected Data
        /// <summary>
        /// Backing field for Settings; the constructor and SetSettings always assign it together
        /// with base.settings.
        /// </summary>
        protected SerialConnectionSettings _settings;
        #endregion

        #region Public Properties
        /// <summary>
        /// CloseInternal sets this to null, so a closed or disposed connection no longer holds the
        /// port.
        /// </summary>
        public SerialPort SerialPort
        {
            get;
            protected set;
        }
        /// <summary>
        /// Hides the base Settings; the setter goes through SetSettings so that an open port is
        /// reconfigured at once.
        /// </summary>
        public new SerialConnectionSettings Settings
        {
            get { return _settings; }
            set { SetSettings(value); }
        }
        #endregion

        #region constructor
        /// <summary>
        /// The port is closed first so that its buffer sizes can be set. The 5000 ms timeouts make
        /// a read throw TimeoutException, which StreamConnection.ReadData swallows, so the reading
        /// thread wakes regularly to check for interruption.
        /// </summary>
        public SerialConnection(SerialPort serialPort, SerialConnectionSettings settings)
        {
            // No constructor or thread.Start necessary because we are eventually Dispatcher derived.
            if (serialPort.IsOpen)
                serialPort.Close();
            SerialPort = serialPort;
            // Set the read and write buffer sizes in case they have not been already:
            SerialPort.ReadBufferSize = 1500;
            SerialPort.WriteBufferSize = 1500;

            // Must specify read and write timeouts in order to prevent infinite blocking!
            SerialPort.ReadTimeout = 5000;
            SerialPort.WriteTimeout = 5000;

            // Data bits and stop bits are fixed at 8 and one here and in SetSettings; only baud
            // and parity come from the settings.
            SerialPort.BaudRate = settings.BaudRate;
            SerialPort.Parity = settings.Parity;
            SerialPort.DataBits = 8;
            SerialPort.StopBits = StopBits.One;
            _settings = settings;
            // The base class reads IdleTimeout from base.settings in CheckIdle, so it must point
            // at the same object.
            base.settings = _settings;
        }
        #endregion

        #region Override methods
        public override bool Open()
        {
            // An already open port is not reconfigured here; SetSettings has already applied any
            // change directly to it.
            bool wasOpen = SerialPort.IsOpen;
            if (!wasOpen)
            {
                SerialPort sp = SerialPort;
                sp.BaudRate = _settings.BaudRate;
                sp.Parity = _settings.Parity;
                sp.Open();
            }
            if (!SerialPort.IsOpen)
                return false;
            // Ownership is passed as true, so StreamConnection disposes this BaseStream when it is
            // replaced or on Dispose.
            SetStream(SerialPort.BaseStream, true);
            // StreamConnection.Open also checks Stream.CanRead; if the stream cannot be read, it
            // calls Stop and throws InvalidOperationException.
            if (base.Open())
                return true;
            return false;
        }
        public override void Close()
        {
            // The base is closed first, then CloseInternal stops the thread and releases the port.
            base.Close();
            CloseInternal();
        }
        protected virtual void SetSettings(SerialConnectionSettings settings)
        {
            // Both loops make a single pass: the inner one ends by setting sp to null, and the
            // outer one ends at break.
            while (true)
            {
                SerialPort sp = SerialPort;
                while (sp != null)
                {
                    // A closed port is left untouched; Open applies the stored settings to the
                    // port before opening it.
                    if (sp.IsOpen)
                    {
                        sp.BaudRate = settings.BaudRate;
                        sp.Parity = settings.Parity;
                        sp.DataBits = 8;
                        sp.StopBits = StopBits.One;
                    }
                    sp = null;
                }
                _settings = settings;
                break;
            }
            // Keeps the base copy in step, so CheckIdle uses the new IdleTimeout.
            base.settings = settings;
        }

        protected override void OnThreadEntry()
        {
            // Runs the StreamConnection read loop unchanged.
            base.OnThreadEntry();
        }

        protected override void Dispose(bool disposing)
        {
            // The reading thread must end before the base disposes the wait handles and the stream
            // it uses.
            Stop(); // Shut Down the thread.
            // Chains to StreamConnection and WorkDispatcher
            base.Dispose(disposing);
            // The port is released only on explicit disposal, not from a finalizer path.
            if (disposing)
                CloseInternal();
        }
        #endregion

        private void CloseInternal()
        {
            // Calling Stop again does nothing once the thread is gone, because
            // StreamConnection.Stop only acts while _thread is set.
            Stop();
            SerialPort sp = SerialPort;
            // The property is cleared before the close, so a second call finds null and skips the
            // close and dispose.
            SerialPort = null;
            if (sp != null)
            {
                if (sp.IsOpen)
                    sp.Close();
                sp.Dispose();
                sp = null;
            }
        }
    } // end class SerialConnection
    
    
    
    
    /// <summary>
    /// A factory for creating and detecting serial IConnections.
    /// </summary>
	public class SerialConnectionFactory : IConnectionFactory, IConnectionScheme
	{
        #region private static
        /// <summary>
        /// One static scheme, accepting "com" and "dockcom", is shared by every factory instance
        /// and by the static Scheme property.
        /// </summary>
        private static Brimeto.GalneNix.Connections.Schemes.ConnectionScheme _scheme =
            new Brimeto.GalneNix.Connections.Schemes.ConnectionScheme(new[] { "com", "dockcom" });
        #endregion

        public SerialConnectionFactory() { }

        #region IConnectionFactory Members
        /// <summary>
        /// Creates a serial <see cref="IConnection"/> from a Uri.
        /// </summary>
        /// <param name="connectionUri">Must contain the port name.</param>
        /// <exception cref="System.UriFormatException">If required parameters are missing.</exception>
        /// <returns></returns>
        public IConnection Create(Uri connectionUri)
        {
            // After this first resolution a "portnumber" entry has already become "port-name", so
            // the second resolution inside Create returns the dictionary unchanged.
            IDictionary<string, string> uriParameters = UriParameters.Parse(connectionUri);
            uriParameters = conn_ValidatedEx(uriParameters);
            return Create(uriParameters);
        }
        /// <summary>
        /// Creates a serial <see cref="IConnection"/> from the supplied parameters.  
        /// Connection specific parameters are given below.  Default parameters are assumed when their absence are allowable.
        /// </summary>
        /// <param name="uriParameters">Name/Value parameter list</param>
        /// <exception cref="System.UriFormatException">If specific required parameters have been omitted.</exception>
        /// <returns></returns>
        /// <para>Specific parameters for this <see cref="IConnection"/> are:</para>
        /// <list type="table">
        /// <listheader><description>Key</description><description>Value</description></listheader>
        /// <item><description>port</description><description>The serial port name.</description></item>
        /// </list>
        /// <para>Default parameters are:</para>
        /// <list type="table">
        /// <listheader><description>Parameter</description><description>Default Value</description></listheader>
        /// <item><description>baud</description><description>9600</description></item>
        /// <item><description>parity</description><description>n (none)</description></item>
        /// </list>
        public Brimeto.GalneNix.Core.Connections.IConnection Create(System.Collections.Generic.IDictionary<string, string> uriParameters)
        {
            uriParameters = conn_ValidatedEx(uriParameters);

            // "port-name" takes precedence over "port"; if neither is present, a
            // UriFormatException is thrown.
            string portName = null;
            if(uriParameters.ContainsKey("port-name"))
                portName = uriParameters["port-name"];
            else if (uriParameters.ContainsKey("port"))
                portName =uriParameters["port"];
            else
                throw new UriFormatException("Does not fall to the level of a UriFormatException which is the defined exception for this procedure.s");
            // A missing or unparsable baud falls back to 9600; for example "baud=abc" gives 9600.
            int baud;
            if (!uriParameters.ContainsKey("baud") || !int.TryParse(uriParameters["baud"], out baud))
                baud = 9600;
            // Only the first letter counts, in any case: "Even" or "e" gives Even, while "n" or
            // any other letter keeps None.
            Parity parity = Parity.None;
            string parityText;
            if (uriParameters.TryGetValue("parity", out parityText) && !string.IsNullOrEmpty(parityText))
            {
                switch (char.ToLowerInvariant(parityText[0]))
                {
                    case 'e': parity = Parity.Even; break;
                    case 'o': parity = Parity.Odd; break;
                    case 'm': parity = Parity.Mark; break;
                    case 's': parity = Parity.Space; break;
                }
            }
            // The SerialConnection constructor then sets the timeouts, buffers and framing on this
            // port.
            SerialPort sp = new SerialPort(portName, baud);
            // Baud and parity come from the parameters, defaulting to 9600 and no parity; the idle
            // timeout of 0 disables idle reporting.
            SerialConnectionSettings scs = new SerialConnectionSettings(baud, parity, 0);
            return new SerialConnection(sp, scs);
        }
        #endregion

        #region IConnectionScheme Members
        public IEnumerable<string> SupportedSchemes
        {
            get { return _scheme.SupportedSchemes; }
        }
        public string DefaultScheme
        {
            get { return _scheme.DefaultScheme; }
        }
        /// <summary>
        /// Tweaks a scheme/value pair list appropriately.
        /// </summary>
        /// <param name="connectionUri">A scheme/value pair list.</param>
        /// <exception cref="System.UriFormatException">If specific required parameters are not present.</exception>
        /// <returns></returns>
        public Uri ToIdentifier(Uri connectionUri)
        {
            // Rejects any URI whose scheme the shared ConnectionScheme does not accept.
            if (!_scheme.IsValid(connectionUri))
                throw new UriFormatException("Unsupported scheme.");
            return ToIdentifier(UriParameters.Parse(connectionUri));
        }
        /// <summary>
        /// Builds DefaultScheme, Delimiter, "/" and the port name. A "port-name" key is used as it
        /// is, and "portnumber" is resolved through port detection. A bare "port" key is not
        /// accepted here and throws UriFormatException.
        /// </summary>
        public Uri ToIdentifier(IDictionary<string, string> uriParameters)
        {
            if (uriParameters == null)
                throw new ArgumentNullException();
            string uri = DefaultScheme + UriParameters.Delimiter;
            if (uriParameters.ContainsKey("port-name"))
                uri += "/" + uriParameters["port-name"];
            else if (uriParameters.ContainsKey("portnumber"))
            {
                IDictionary<string, string> up = conn_ValidatedEx(uriParameters);
                uri += "/" + up["port-name"];
            }
            else
                throw new UriFormatException("Missing needed parameter.");
            return new Uri(uri);
        }
        /// <summary>
        /// Uses the same precedence as Create, but throws ArgumentException instead of
        /// UriFormatException when no port is given.
        /// </summary>
        public string FriendlyName(IDictionary<string, string> uriParameters)
        {
            if (uriParameters == null)
                throw new ArgumentNullException("");
            string port;
            if (uriParameters.ContainsKey("port-name"))
                port = uriParameters["port-name"];
            else if (uriParameters.ContainsKey("port"))
                port = uriParameters["port"];
            else 
                throw new ArgumentException("Uri missing port");
            return "Details for " + port + " (serial)";
        }
        #endregion

        #region IConnectProvider Members
        public static Brimeto.GalneNix.Connections.Schemes.ConnectionScheme Scheme
        {
            get { return _scheme; }
        }
        #endregion

        #region private methods
        /// <summary>
        /// Without a "portnumber" key, the same dictionary is returned untouched. With one, the
        /// detected ports whose Description contains that text (case-sensitive) are ordered by key,
        /// and one is chosen. For example, with matches at keys 3 and 5, "index=1" picks key 5 and
        /// no index picks key 3.
        /// </summary>
        private IDictionary<string, string> conn_ValidatedEx(IDictionary<string, string> uriParameters)
        {
            if (uriParameters == null)
                throw new ArgumentNullException();
            if (!uriParameters.ContainsKey("portnumber"))
            {
                return uriParameters;
            }
            Dictionary<int, SerialPortDetector.SerialPortEntry> detectedPorts = SerialPortDetector.DetectPorts();
            string descriptionFilter = uriParameters["portnumber"];
            var portEntries = detectedPorts
                .Where(entry => entry.Value.Description.IndexOf(descriptionFilter) != -1)
                .OrderBy(entry => entry.Key);
            SerialPortDetector.SerialPortEntry portEntry;
            if (uriParameters.ContainsKey("index"))
            {
                // A non-numeric index makes int.Parse throw FormatException, and an index past the
                // matches makes ElementAt throw ArgumentOutOfRangeException.
                int index = int.Parse(uriParameters["index"]);
                portEntry = portEntries.ElementAt(index).Value;
            }
            else
                portEntry = portEntries.FirstOrDefault().Value;
            // With no match, FirstOrDefault yields a default pair whose Value is null, which ends
            // up here.
            if (portEntry == null)
            {
                throw new UriFormatException(string.Format("No Com7 device found!", uriParameters["portnumber"]));
            }
            // The result holds only "port-name"; every other parameter of the input is left out.
            Dictionary<string, string> validated = new Dictionary<string, string>();
            validated.Add("port-name", portEntry.Name);
            return validated;
        }
        #endregion
    }
}
