/*
 * Dispatches packets from one client connection and sends replies back over it, in front of a GNSS
 * engine. HandlePacketData answers ping and authorization system packets itself and passes every
 * other ID to HandleGNSSPacketData, which decodes it with a converter and hands it to a
 * GNSSEngineClient. That client and the GNSS converter are created only by a successful
 * authorization request, so a peer must authorize before its GNSS requests can take effect. The
 * Send overloads are called from outside, including by the GNSSEngineClient that receives this
 * handler, to encode engine status and replies as packets. Close, permission and ping-response
 * notifications leave as events, and Dispose detaches and disposes the engine client.
 */
using System;
using System.Collections.ObjectModel;
using Brimeto.GalneNix.Core;
using Brimeto.GalneNix.Core.Authorization;
using Brimeto.GalneNix.GNSS.Core.Data.Epoch;
using Brimeto.GalneNix.GNSS.Engine;
using Brimeto.GalneNix.GNSS.System.GNSS.ReceivedData.Status;
using Brimeto.GalneNix.GNSS.System.GNSS.RTC;
using Brimeto.GalneNix.GNSS.System.GNSS.RTC.ReceivedData;
using Brimeto.GalneNix.GNSS.System.GNSS.RTC.Types;
using UserPermissionRequest = Brimeto.GNSSDirect.Server.v1.UserPermissionRequest;

namespace Brimeto.GNSSDirect.Server.v2
{
  /// <summary>
  /// Processes the messages sent over the wire to control the GNSS engine in response to messages from third party applications.
  /// </summary>
  public class PacketDataHandler : IPacketDataHandler, IDisposable
  {
    #region Private Fields

    /// <summary>
    /// Connection this handler reads from and writes to; set only in the constructor and not
    /// disposed by this class.
    /// </summary>
    private IClientConnection m_clientConnection;
    /// <summary>
    /// Passed to each GNSSEngineClient created in AuthorizeClient and not used directly otherwise.
    /// </summary>
    private GNSSEngineManager m_gnssEngineManager;
    /// <summary>
    /// Null until AuthorizeClient succeeds and again after Dispose; while it is set the connection
    /// counts as authorized and GNSS packets are routed to it.
    /// </summary>
    private GNSSEngineClient m_gnssEngineClient;
    /// <summary>
    /// Encodes and decodes system packets such as ping and authorization; the only converter that
    /// exists before authorization.
    /// </summary>
    private SystemPacketConverter m_systemPacketConverter;
    /// <summary>
    /// Chosen in AuthorizeClient: a RestrictedPacketConverter when the restricted API is enabled,
    /// otherwise a plain GNSSPacketConverter; null before then.
    /// </summary>
    private GNSSPacketConverter m_gnssPacketConverter;
    /// <summary>
    /// Set only when the restricted API is enabled, and then the same object as
    /// m_gnssPacketConverter; read only behind the RestrictedAPIEnabled check.
    /// </summary>
    private RestrictedPacketConverter m_restrictedPacketConverter;

    #endregion

    #region Events

    /// <summary>
    /// Raised when the peer answers a ping sent by SendPing.
    /// </summary>
    public event ProtectedEventHandler PingResponseReceived;
    /// <summary>
    /// Forwards the engine client's permission request, carrying the operation's ID.
    /// </summary>
    public event ProtectedEventHandler<Guid> UserPermissionRequired;
    /// <summary>
    /// Raised both when an authorized peer sends RequestClientClose and when the engine client
    /// reports that it closed.
    /// </summary>
    public event ProtectedEventHandler ClientClosed;
    #endregion

    #region Properties

    /// <summary>
    /// Copied from the connection once at construction and used as the tag in every log line.
    /// </summary>
    public int ConnectionID { get; private set; }

    #endregion

    #region Constructors

    public PacketDataHandler( IClientConnection clientConnection, GNSSEngineManager gnssEngineManager )
    {
      // Either argument being null throws before any field is set, so a constructed handler always
      // has a connection and an engine manager.
      if ( clientConnection == null || gnssEngineManager == null )
      {
        throw new NullReferenceException();
      }

      m_clientConnection = clientConnection;
      ConnectionID = m_clientConnection.ConnectionID;
      m_gnssEngineManager = gnssEngineManager;
      // Only the system converter is built here; the GNSS converters wait for authorization.
      m_systemPacketConverter = new SystemPacketConverter();
    }

    #endregion

    #region Public Methods

    /// <summary>
    /// Entry point for each received packet. The ID is first read as a SystemPacketID; any
    /// exception from decoding or handling is logged and never reaches the caller.
    /// </summary>
    public void HandlePacketData( ushort packetID, byte packetVersion, byte[] packetData )
    {
      try
      {
        // The cast accepts any ushort, so an ID with no named system case still reaches the
        // default branch.
        var systemPacketID = (SystemPacketID)packetID;
        switch ( systemPacketID )
        {
          case SystemPacketID.Ping:
            OnPingReceived( packetData );
            break;
          case SystemPacketID.PingResponse:
            OnPingResponse( packetData );
            break;
          case SystemPacketID.RequestAuthorization:
            OnAuthorizationRequest( m_systemPacketConverter.ToAuthorizationRequest( packetData ) );
            break;
          case SystemPacketID.RequestClientClose:
            OnPacketReceived( systemPacketID );
            break;
          // None is dropped without a reply or log entry.
          case SystemPacketID.None:
            break;
          default:
            // System and GNSS IDs share one numbering: each ID not handled above is cast to
            // GNSSPacketID and handled as a GNSS request.
            HandleGNSSPacketData( (GNSSPacketID)systemPacketID, packetData );
            break;
        }
      }
      catch ( Exception e )
      {
        Log.Instance( this ).ErrorFormat( "[{0}]:Error handling packet: {1}" + e.Message, ConnectionID, e );
      }
    }

    /// <summary>
    /// Routes a GNSS request to the engine client, decoding packetData with the GNSS converter when
    /// the request carries data. Before authorization the client and converter are null, so any
    /// handled request ends in the outer catch and is only logged.
    /// </summary>
    public void HandleGNSSPacketData( GNSSPacketID packetID, byte[] packetData )
    {
      // The field is read once here, and most branches call this copy rather than the field.
      GNSSEngineClient client = m_gnssEngineClient;

      try
      {
        switch ( packetID )
        {
          case GNSSPacketID.ReceiverInfoRequest:
            client.HandleRequest( GNSSPacketID.ReceiverInfoRequest );
            break;
          case GNSSPacketID.ReceiverInfoResponse:
            client.HandleRequest( GNSSPacketID.ReceiverInfoResponse );
            break;
          case GNSSPacketID.InstallOptionRequest:
            client.HandleRequest( m_gnssPacketConverter.ToInstallOptionRequest( packetData ) );
            break;
          // Decoding the address can throw UriFormatException, which is handled here instead of in
          // the outer catch.
          case GNSSPacketID.ConnectRequest:
            try
            {
              client.HandleRequest( m_gnssPacketConverter.ToConnectRequest( packetData ) );
            }
            catch ( UriFormatException e )
            {
              Log.Instance( this ).WarnFormat( "[{0}]:Error creating restricted uri: {1}", ConnectionID, e );
              // A malformed connect address is answered as a connect failure with reason Unknown.
              // This gives the client a definite reply rather than just a logged packet error.
              client.HandleConnectFailed( UriConnectFailedReason.Unknown );
            }
            break;
          case GNSSPacketID.DisconnectRequest:
            client.HandleRequest( GNSSPacketID.DisconnectRequest );
            break;
          case GNSSPacketID.ResetRequest:
          // Reset and power-down carry no data, so both share one branch that passes the ID
          // through.
          case GNSSPacketID.PowerDownRequest:
            client.HandleRequest( packetID );
            break;
          // Decoding or applying the configuration may fail with any exception type, all caught
          // below.
          case GNSSPacketID.ConfigurationChangeRequest:
            try
            {
              client.HandleConfigurationRequest( m_gnssPacketConverter.ToReceiverConfiguration( packetData ) );
            }
            catch ( Exception e )
            {
              Log.Instance( this ).WarnFormat( "[{0}]:Error configuring GNSS engine: {1}", ConnectionID, e );
              //send a generic failure and do not go to back to the non-responsive
              if ( m_clientConnection != null )
              {
                m_clientConnection.Send( m_gnssPacketConverter.ToPacket( GNSSPacketID.ConfigurationChangeDenied ) );
              }
              // Rethrown after the denial is sent, so the outer catch logs the same failure again
              // at error level.
              throw;
            }
            break;
          case GNSSPacketID.ConfigurationChangingReceivedAck:
            // Acknowledgements go to a separate engine-client method from requests.
            client.HandleAcknowledgement( GNSSPacketID.ConfigurationChangingReceivedAck );
            break;
          case GNSSPacketID.OperationOccurringAck:
            client.HandleAcknowledgement( GNSSPacketID.OperationOccurringAck );
            break;
          case GNSSPacketID.RequestSatelliteLimit:
            client.HandleRequest( GNSSPacketID.RequestSatelliteLimit );
            break;
          // A restricted ID cast into the GNSS ID type; the compiler requires its value to differ
          // from every other case label in this switch.
          case (GNSSPacketID)RestrictedPacketID.ApplyNMEAOutputSettingsRequest:     //Restricted API: RestrictedAPIEnabled
            // Checked on the field, not the local copy. When enabled, AuthorizeClient has set
            // m_restrictedPacketConverter; when not, the peer gets an UnauthorizedAccessResponse
            // instead of a silent drop.
            if ( m_gnssEngineClient.RestrictedAPIEnabled )
            {
              client.HandleRequest( m_restrictedPacketConverter.ToApplyNMEAOutputSettingsRequest( packetData ) );
            }
            else
            {
              SendUnauthorizedAccessResponse();
            }
            break;
          default:
            // Any other ID, including values passed on by HandlePacketData that match no GNSS
            // case, is ignored.
            break;
        }
      }
      catch ( Exception e )
      {
        Log.Instance( this ).ErrorFormat( "[{0}]:Error handling packet: {1}" + e.Message, ConnectionID, e );
      }
    }
    #region Async Sends         -         Public Methods to send messages packaged for network protocol

    /// <summary>
    /// Starts a round trip: the peer's PingResponse returns through HandlePacketData and raises
    /// PingResponseReceived.
    /// </summary>
    public void SendPing()
    {
      try
      {
        Log.Instance( this ).TraceFormat( "[{0}]:Sending ping.", ConnectionID );
        if ( m_clientConnection != null )
        {
          m_clientConnection.Send( m_systemPacketConverter.ToPacket( SystemPacketID.Ping ) );
        }
      }
      catch ( Exception e )
      {
        Log.Instance( this ).ErrorFormat( "[{0}]:Error handling packet: {1}" + e.Message, ConnectionID, e );
      }
    }

    /// <summary>
    /// Sent when a restricted request arrives on a connection whose client lacks the restricted
    /// API.
    /// </summary>
    public void SendUnauthorizedAccessResponse()
    {
      try
      {
        Log.Instance( this ).TraceFormat( "[{0}]:Sending unauthorized access response.", ConnectionID );
        if ( m_clientConnection != null )
        {
          m_clientConnection.Send( m_systemPacketConverter.ToPacket( SystemPacketID.UnauthorizedAccessResponse ) );
        }
      }
      catch ( Exception e )
      {
        Log.Instance( this ).ErrorFormat( "[{0}]:Error handling packet: {1}" + e.Message, ConnectionID, e );
      }
    }

    /// <summary>
    /// Uses the system converter, so it works before the GNSS converter exists. It passes false as
    /// a second argument to Send, as do the disconnected and URI-failure replies; the other sends
    /// use the one-argument call.
    /// </summary>
    public void Send( AuthorizationResponse response )
    {
      try
      {
        Log.Instance( this ).TraceFormat( "[{0}]:Sending authorize response." , ConnectionID );
        if ( m_clientConnection != null )
        {
          m_clientConnection.Send( m_systemPacketConverter.ToPacket( response ), false );
        }
      }
      catch ( Exception e )
      {
        Log.Instance( this ).ErrorFormat( "[{0}]:Error handling packet: {1}" + e.Message, ConnectionID, e );
      }
    }

    /// <summary>
    /// This and each send below use the GNSS converter, which exists only after a successful
    /// authorization; before that the call throws inside the try and is only logged.
    /// </summary>
    public void Send( UserPermissionRequest request )
    {
      try
      {
        Log.Instance( this ).TraceFormat( "[{0}]:Sending user permission request." , ConnectionID );
        if ( m_clientConnection != null )
        {
          m_clientConnection.Send( m_gnssPacketConverter.ToPacket( request ) );
        }
      }
      catch ( Exception e )
      {
        Log.Instance( this ).ErrorFormat( "[{0}]:Error handling packet: {1}" + e.Message, ConnectionID, e );
      }
    }

    public void Send( ConnectedResponse response )
    {
      try
      {
        Log.Instance( this ).TraceFormat( "[{0}]:Sending connected response." , ConnectionID );
        if ( m_clientConnection != null )
        {
          m_clientConnection.Send( m_gnssPacketConverter.ToPacket( response ) );
        }
      }
      catch ( Exception e )
      {
        Log.Instance( this ).ErrorFormat( "[{0}]:Error handling packet: {1}" + e.Message, ConnectionID, e );
      }
    }

    /// <summary>
    /// Packs the reason for an engine disconnect into a packet and sends it with the two-argument
    /// Send.
    /// </summary>
    public void Send( DisconnectedReason reason )
    {
      try
      {
        Log.Instance( this ).TraceFormat( "[{0}]:Sending disconnected response." , ConnectionID );
        if ( m_clientConnection != null )
        {
          m_clientConnection.Send( m_gnssPacketConverter.ToPacket( reason ), false );
        }
      }
      catch ( Exception e )
      {
        Log.Instance( this ).ErrorFormat( "[{0}]:Error handling packet: {1}" + e.Message, ConnectionID, e );
      }
    }

    /// <summary>
    /// Reports why a connect request failed; the HandleConnectFailed call for a malformed address
    /// passes Unknown.
    /// </summary>
    public void Send( UriConnectFailedReason reason )
    {
      try
      {
        Log.Instance( this ).TraceFormat( "[{0}]:Sending uri failed response." , ConnectionID );
        if ( m_clientConnection != null )
        {
          m_clientConnection.Send( m_gnssPacketConverter.ToPacket( reason ), false );
        }
      }
      catch ( Exception e )
      {
        Log.Instance( this ).ErrorFormat( "[{0}]:Error handling packet: {1}" + e.Message, ConnectionID, e );
      }
    }

    /// <summary>
    /// Each status overload from here to the RTX one wraps one engine status object in a packet
    /// through the matching GNSS converter overload; errors are logged, not thrown.
    /// </summary>
    public void Send( IHardwareStatus status )
    {
      try
      {
        Log.Instance( this ).TraceFormat( "[{0}]:Sending hardware status." , ConnectionID );
        if ( m_clientConnection != null )
        {
          m_clientConnection.Send( m_gnssPacketConverter.ToPacket( status ) );
        }
      }
      catch ( Exception e )
      {
        Log.Instance( this ).ErrorFormat( "[{0}]:Error handling packet: {1}" + e.Message, ConnectionID, e );
      }
    }

    public void Send( IWeekTime status )
    {
      try
      {
        Log.Instance( this ).TraceFormat( "[{0}]:Sending week time." , ConnectionID );
        if ( m_clientConnection != null )
        {
          m_clientConnection.Send( m_gnssPacketConverter.ToPacket( status ) );
        }
      }
      catch ( Exception e )
      {
        Log.Instance( this ).ErrorFormat( "[{0}]:Error handling packet: {1}" + e.Message, ConnectionID, e );
      }
    }

    public void Send( ITrackingState status )
    {
      try
      {
        Log.Instance( this ).TraceFormat( "[{0}]:Sending tracking state." , ConnectionID );
        if ( m_clientConnection != null )
        {
          m_clientConnection.Send( m_gnssPacketConverter.ToPacket( status ) );
        }
      }
      catch ( Exception e )
      {
        Log.Instance( this ).ErrorFormat( "[{0}]:Error handling packet: {1}" + e.Message, ConnectionID, e );
      }
    }

    public void Send( IPositionSolution status )
    {
      try
      {
        Log.Instance( this ).TraceFormat( "[{0}]:Sending position solution." , ConnectionID );
        if ( m_clientConnection != null )
        {
          m_clientConnection.Send( m_gnssPacketConverter.ToPacket( status ) );
        }
      }
      catch ( Exception e )
      {
        Log.Instance( this ).ErrorFormat( "[{0}]:Error handling packet: {1}" + e.Message, ConnectionID, e );
      }
    }

    public void Send( IRTCStatus status )
    {
      try
      {
        Log.Instance( this ).TraceFormat( "[{0}]:Sending RTC status." , ConnectionID );
        if ( m_clientConnection != null )
        {
          m_clientConnection.Send( m_gnssPacketConverter.ToPacket( status ) );
        }
      }
      catch ( Exception e )
      {
        Log.Instance( this ).ErrorFormat( "[{0}]:Error handling packet: {1}" + e.Message, ConnectionID, e );
      }
    }

    public void Send( IRTCStatusInternet status )
    {
      try
      {
        Log.Instance( this ).TraceFormat( "[{0}]:Sending RTC Internet status." , ConnectionID );
        if ( m_clientConnection != null )
        {
          m_clientConnection.Send( m_gnssPacketConverter.ToPacket( status ) );
        }
      }
      catch ( Exception e )
      {
        Log.Instance( this ).ErrorFormat( "[{0}]:Error handling packet: {1}" + e.Message, ConnectionID, e );
      }
    }

    public void Send( IRTCStatusSBAS status )
    {
      try
      {
        Log.Instance( this ).TraceFormat( "[{0}]:Sending RTC SBAS status." , ConnectionID );
        if ( m_clientConnection != null )
        {
          m_clientConnection.Send( m_gnssPacketConverter.ToPacket( status ) );
        }
      }
      catch ( Exception e )
      {
        Log.Instance( this ).ErrorFormat( "[{0}]:Error handling packet: {1}" + e.Message, ConnectionID, e );
      }
    }

    public void Send( IRTCStatusOmniSTAR status )
    {
      try
      {
        Log.Instance( this ).TraceFormat( "[{0}]:Sending RTC OmniSTAR status." , ConnectionID );
        if ( m_clientConnection != null )
        {
          m_clientConnection.Send( m_gnssPacketConverter.ToPacket( status ) );
        }
      }
      catch ( Exception e )
      {
        Log.Instance( this ).ErrorFormat( "[{0}]:Error handling packet: {1}" + e.Message, ConnectionID, e );
      }
    }

    public void Send( IRTCStatusITRFEpoch status )
    {
      try
      {
        Log.Instance( this ).TraceFormat( "[{0}]:Sending RTC ITRF Epoch status." , ConnectionID );
        if ( m_clientConnection != null )
        {
          m_clientConnection.Send( m_gnssPacketConverter.ToPacket( status ) );
        }
      }
      catch ( Exception e )
      {
        Log.Instance( this ).ErrorFormat( "[{0}]:Error handling packet: {1}" + e.Message, ConnectionID, e );
      }
    }

    /// <summary>
    /// All RTX subscription states go out together in one packet, keyed by subscription type.
    /// </summary>
    public void Send( ReadOnlyDictionary<RTXSubscriptionType, IRTCStatusRTXSubscription> status )
    {
      try
      {
        Log.Instance( this ).TraceFormat( "[{0}]:Sending RTC RTX subscription status." , ConnectionID );
        if ( m_clientConnection != null )
        {
          m_clientConnection.Send( m_gnssPacketConverter.ToPacket( status ) );
        }
      }
      catch ( Exception e )
      {
        Log.Instance( this ).ErrorFormat( "[{0}]:Error handling packet: {1}" + e.Message, ConnectionID, e );
      }
    }

    /// <summary>
    /// Encodes the same packet through the same converter call as Send(ConfigurationChanging)
    /// below.
    /// </summary>
    public void SendConfigurationChanging( ConfigurationChanging configuration )
    {
      try
      {
        Log.Instance( this ).TraceFormat( "[{0}]:Sending configuration changing" , ConnectionID );
        if ( m_clientConnection != null )
        {
          m_clientConnection.Send( m_gnssPacketConverter.ToPacket( configuration ) );
        }
      }
      catch ( Exception e )
      {
        Log.Instance( this ).ErrorFormat( "[{0}]:Error handling packet: {1}" + e.Message, ConnectionID, e );
      }
    }

    public void Send( ConfigurationChanging configuration )
    {
      try
      {
        Log.Instance( this ).TraceFormat( "[{0}]:Sending configuration changing" , ConnectionID );
        if ( m_clientConnection != null )
        {
          m_clientConnection.Send( m_gnssPacketConverter.ToPacket( configuration ) );
        }
      }
      catch ( Exception e )
      {
        Log.Instance( this ).ErrorFormat( "[{0}]:Error handling packet: {1}" + e.Message, ConnectionID, e );
      }
    }

    /// <summary>
    /// Carries no data; the packet ID alone signals that the configuration change finished.
    /// </summary>
    public void SendConfigurationChanged()
    {
      try
      {
        Log.Instance( this ).TraceFormat( "[{0}]:Sending configuration changed" , ConnectionID );
        if ( m_clientConnection != null )
        {
          m_clientConnection.Send( m_gnssPacketConverter.ToPacket( GNSSPacketID.ConfigurationChanged ) );
        }
      }
      catch ( Exception e )
      {
        Log.Instance( this ).ErrorFormat( "[{0}]:Error handling packet: {1}" + e.Message, ConnectionID, e );
      }
    }

    /// <summary>
    /// Sends the same packet that the ConfigurationChangeRequest branch sends when decoding or
    /// applying a configuration fails.
    /// </summary>
    public void SendConfigurationChangeDenied()
    {
      try
      {
        Log.Instance( this ).TraceFormat( "[{0}]:Sending configuration failure" , ConnectionID );
        if ( m_clientConnection != null )
        {
          m_clientConnection.Send( m_gnssPacketConverter.ToPacket( GNSSPacketID.ConfigurationChangeDenied ) );
        }
      }
      catch ( Exception e )
      {
        Log.Instance( this ).ErrorFormat( "[{0}]:Error handling packet: {1}" + e.Message, ConnectionID, e );
      }
    }

    /// <summary>
    /// An OperationOccurringAck from the peer is routed to HandleAcknowledgement in
    /// HandleGNSSPacketData.
    /// </summary>
    public void Send( OperationOccurring operation )
    {
      try
      {
        Log.Instance( this ).TraceFormat( "[{0}]:Sending Operation Occurring" , ConnectionID );
        if ( m_clientConnection != null )
        {
          m_clientConnection.Send( m_gnssPacketConverter.ToPacket( operation ) );
        }
      }
      catch ( Exception e )
      {
        Log.Instance( this ).ErrorFormat( "[{0}]:Error handling packet: {1}" + e.Message, ConnectionID, e );
      }
    }

    public void Send( OperationOccurred operation )
    {
      try
      {
        Log.Instance( this ).TraceFormat( "[{0}]:Sending Operation Occurred" , ConnectionID );
        if ( m_clientConnection != null )
        {
          m_clientConnection.Send( m_gnssPacketConverter.ToPacket( operation ) );
        }
      }
      catch ( Exception e )
      {
        Log.Instance( this ).ErrorFormat( "[{0}]:Error handling packet: {1}" + e.Message, ConnectionID, e );
      }
    }

    /// <summary>
    /// Carries no data; the packet ID alone tells the peer its operation request was refused.
    /// </summary>
    public void SendOperationRequestDenied()
    {
      try
      {
        Log.Instance( this ).TraceFormat( "[{0}]:Sending operation request denied" , ConnectionID );
        if ( m_clientConnection != null )
        {
          m_clientConnection.Send( m_gnssPacketConverter.ToPacket( GNSSPacketID.OperationRequestDenied ) );
        }
      }
      catch ( Exception e )
      {
        Log.Instance( this ).ErrorFormat( "[{0}]:Error handling packet: {1}" + e.Message, ConnectionID, e );
      }
    }

    #endregion Sends

    #endregion

    #region Protected Methods and IDisposable

    /// <summary>
    /// Releases the engine client through Dispose(true); the connection is left to whoever supplied
    /// it.
    /// </summary>
    public void Dispose()
    {
      Log.Instance( this ).TraceFormat( "[{0}]:Disposing PacketDataHandler object." , ConnectionID );
      Dispose( true );
      GC.SuppressFinalize( this );

    }

    #endregion

    #region Private Methods

    /// <summary>
    /// Answers a peer's ping at once with a PingResponse; the payload is not read.
    /// </summary>
    private void OnPingReceived( byte[] packetData )
    {
      try
      {
        Log.Instance( this ).DebugFormat( "[{0}]:Answering ping.", ConnectionID );
        if ( m_clientConnection != null )
        {
          m_clientConnection.Send( m_systemPacketConverter.ToPacket( SystemPacketID.PingResponse ) );
        }
      }
      catch ( Exception e )
      {
        Log.Instance( this ).ErrorFormat( "[{0}]:Error handling packet: {1}" + e.Message, ConnectionID, e );
      }

    }

    /// <summary>
    /// Only raises PingResponseReceived; nothing here times the reply or matches it to a sent ping.
    /// </summary>
    private void OnPingResponse( byte[] packetData )
    {
      try
      {
        Log.Instance(this).TraceFormat("[{0}]:Handling ping response.", ConnectionID);
        Log.Instance(this).DebugFormat("[{0}]:Ping response received.", ConnectionID);
        PingResponseReceived.Publish();
      }
      catch ( Exception e )
      {
        Log.Instance( this ).ErrorFormat( "[{0}]:Error handling packet: {1}" + e.Message, ConnectionID, e );
      }
    }

    /// <summary>
    /// Logs the requesting application's name, then passes its authorization info to
    /// AuthorizeClient.
    /// </summary>
    private void OnAuthorizationRequest( AuthorizationRequest request )
    {
      try
      {
        Log.Instance( this ).DebugFormat( "[{0}]:Received authorization request from {1}.", ConnectionID, request.AuthorizationInfo.AppName );
        AuthorizeClient( request.AuthorizationInfo );
      }
      catch ( Exception e )
      {
        Log.Instance( this ).ErrorFormat( "[{0}]:Error handling packet: {1}" + e.Message, ConnectionID, e );
      }
    }

    /// <summary>
    /// Creates the engine client that all GNSS requests need. A second request on an already
    /// authorized connection returns early and gets no response.
    /// </summary>
    private void AuthorizeClient( IAuthorizationInfo AuthorizationInfo )
    {
      try
      {
        Log.Instance( this ).TraceFormat( "[{0}]:Handling authorization." , ConnectionID );

        if ( m_gnssEngineClient != null )
        {
          return;
        }

        // Construction is where access is decided. An UnauthorizedAccessException leads to a
        // NotAuthorised response. Any other exception escapes to OnAuthorizationRequest, where it is
        // logged and no response is sent.
        m_gnssEngineClient = new GNSSEngineClient( AuthorizationInfo, m_gnssEngineManager, this );
        // Both handlers are attached before the Authorised response is sent.
        m_gnssEngineClient.UserPermissionRequired += OnUserPermissionRequired;
        m_gnssEngineClient.ClientClosed += OnClientClosed;
        Log.Instance( this ).TraceFormat( "[{0}]:GNSSEngineClient successfully authorized." , ConnectionID );

        // The converter is chosen once, from the client's restricted-API flag; the restricted
        // converter is stored in both fields, so it serves ordinary and restricted packets alike.
        if ( m_gnssEngineClient.RestrictedAPIEnabled )
        {
          m_gnssPacketConverter = m_restrictedPacketConverter = new RestrictedPacketConverter();
        }
        else
        {
          m_gnssPacketConverter = new GNSSPacketConverter();
        }

        // Sent only after the client, its event handlers and the converter exist, so GNSS requests
        // that follow this reply can be handled.
        Send( new AuthorizationResponse( AuthorizationResponse.ResponseType.Authorised ) );
      }
      catch ( UnauthorizedAccessException e )
      {
        // m_gnssEngineClient stays null because the constructor threw before the assignment, so a
        // later authorization request can try again.
        Log.Instance( this ).ErrorFormat( "[{0}]:Error handling packet: {1}" + e.Message, ConnectionID, e );
        Send( new AuthorizationResponse( AuthorizationResponse.ResponseType.NotAuthorised ) );
      }
    }

    #region Event Handlers

    /// <summary>
    /// Handles system packets that carry no data. RequestClientClose from a peer that never
    /// authorized is ignored.
    /// </summary>
    private void OnPacketReceived( SystemPacketID packetID )
    {
      try
      {
        switch ( packetID )
        {
          case SystemPacketID.RequestClientClose:
            if ( m_gnssEngineClient != null )
            {
              Log.Instance( this ).DebugFormat( "[{0}]:Received Disable." , ConnectionID );
              RaiseClientClosedEvent();
            }
            break;
          default:
            break;
        }
      }
      catch ( Exception e )
      {
        Log.Instance( this ).ErrorFormat( "[{0}]:Error handling packet: {1}" + e.Message, ConnectionID, e );
      }
    }

    /// <summary>
    /// Only the disposing path does work; with false nothing is released. Handlers are removed
    /// before the client is disposed, and clearing the field lets a later authorization request
    /// create a new client.
    /// </summary>
    protected virtual void Dispose( bool disposing )
    {
      try
      {
        Log.Instance( this ).TraceFormat( "[{0}]:Disposing PacketDataHandler." , ConnectionID );
        if ( disposing )
        {
          if ( m_gnssEngineClient != null )
          {
            m_gnssEngineClient.ClientClosed -= OnClientClosed;
            m_gnssEngineClient.UserPermissionRequired -= OnUserPermissionRequired;
            m_gnssEngineClient.Dispose();
          }
          m_gnssEngineClient = null;

        }
      }
      catch ( Exception e )
      {
        Log.Instance( this ).ErrorFormat( "[{0}]:Error handling packet: {1}" + e.Message, ConnectionID, e );
      }
    }

    /// <summary>
    /// Shared by the peer's close request and the engine client's ClientClosed, so listeners see
    /// one event for either cause.
    /// </summary>
    private void RaiseClientClosedEvent()
    {
      ClientClosed.Publish();
    }

    /// <summary>
    /// Relays the engine client's event as this handler's own UserPermissionRequired, keeping the
    /// operation ID.
    /// </summary>
    private void OnUserPermissionRequired( Guid operationID )
    {
      UserPermissionRequired.Publish( operationID );
    }

    /// <summary>
    /// Subscribed in AuthorizeClient and removed in Dispose before the engine client is disposed.
    /// </summary>
    private void OnClientClosed()
    {
      RaiseClientClosedEvent();
    }
    #endregion
    #endregion
  }
}
