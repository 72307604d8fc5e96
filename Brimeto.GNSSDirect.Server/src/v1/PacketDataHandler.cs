using System;
using System.Collections.ObjectModel;
using Brimeto.GalneNix.GNSS.Core;
using Brimeto.GalneNix.GNSS.Core.Data.Epoch;
using Brimeto.GalneNix.GNSS.Engine;
using Brimeto.GalneNix.GNSS.System.GNSS.ReceivedData.Status;
using Brimeto.GalneNix.GNSS.System.GNSS.RTC.ReceivedData;
using Brimeto.GalneNix.GNSS.System.GNSS.RTC.Types;
using Brimeto.GalneNix.Core;
using Brimeto.GalneNix.Core.Authorization;

namespace Brimeto.GNSSDirect.Server.v1
{
    /// <summary>
    /// Receives packets from the client.
    /// </summary>
    public class PacketDataHandler : IPacketDataHandler, IDisposable
    {
        #region Events

        /// <summary>
        /// Event to notify subscribers that a ping response has been received.
        /// </summary>
        public event ProtectedEventHandler PingResponseReceived;

        /// <summary>
        /// Event to notify subscribers that an authorized user has requested permission to use the GNSS engine.
        /// </summary>
        public event ProtectedEventHandler<Guid> UserPermissionRequired;

        /// <summary>
        /// Event to notify subscribers that the client has closed.
        /// </summary>
        public event ProtectedEventHandler ClientClosed;

        #endregion

        #region Fields

        /// <summary>
        /// The client connection.
        /// </summary>
        private IClientConnection mClientConnection;

        /// <summary>
        /// The GNSS engine manager.
        /// </summary>
        private GNSSEngineManager mGNSSEngineManager;

        /// <summary>
        /// The GNSS engine client.
        /// </summary>
        private GNSSEngineClient mGNSSEngineClient;

        /// <summary>
        /// System packet converter.
        /// </summary>
        private SystemPacketConverter mSystemPacketConverter;

        /// <summary>
        /// GNSS packet converter.
        /// </summary>
        private GNSSPacketConverter mGNSSPacketConverter;

        /// <summary>
        /// Indicates the unique ID of client.
        /// </summary>
        private int mConnectionID;

        #endregion

        #region Properties

        /// <summary>
        /// Indicates the unique ID of client.
        /// </summary>
        public int ConnectionID
        {
            get => mConnectionID;
            private set => mConnectionID = value;
        }

        #endregion

        #region Constructors

        /// <summary>
        /// Initializes a new instance of the <see cref="Brimeto.GNSSDirect.Server.v1.PacketDataHandler"/> class.
        /// </summary>
        public PacketDataHandler(IClientConnection clientConnection, GNSSEngineManager gnssEngineManager)
        {
            if (clientConnection == null || gnssEngineManager == null)
            {
                //  Throw exception.
                throw new NullReferenceException();
            }

            //  Initialize properies.
            mClientConnection = clientConnection;
            ConnectionID = mClientConnection.ConnectionID;
            mGNSSEngineManager = gnssEngineManager;

            //  Create system packet converter.
            mSystemPacketConverter = new SystemPacketConverter();
        }

        #endregion

        #region Methods

        #region Public Methods

        /// <summary>
        /// Handles the packet data the client received from the client.
        /// </summary>
        /// <param name="packetID">Packet I.D.</param>
        /// <param name="packetVersion">Packet version.</param>
        /// <param name="packetData">Packet data.</param>
        public void HandlePacketData(ushort packetID, byte packetVersion, byte[] packetData)
        {
            try
            {
                switch ((SystemPacketID) packetID)
                {
                    case SystemPacketID.Ping:
                    {
                        //  Handle ping.
                        HandlePing(packetData);
                    }
                        break;

                    case SystemPacketID.PingResponse:
                    {
                        //  Handle ping response.
                        HandlePingResponse(packetData);
                    }
                        break;

                    case SystemPacketID.RequestAuthorization:
                    {
                        //  Handle authorization.
                        HandleAuthorizationRequest(mSystemPacketConverter.ToAuthorizationRequest(packetData));
                    }
                        break;

                    case SystemPacketID.RequestClientClose:
                    {
                        //  Handle client close.
                        HandleSystemMessageID(SystemPacketID.RequestClientClose);
                    }
                        break;

                    case SystemPacketID.None:
                        break;

                    default:
                    {
                        HandleGNSSPacketData((GNSSPacketID) packetID, packetData);
                    }
                        break;
                }
            }
            catch (Exception ex)
            {
                //  Log error.
                Log.Instance<PacketDataHandler>(this).ErrorFormat("GNSS Direct Server Error: Connection ID = {0}, Exception = {1}" + ex.Message, ConnectionID, ex);
            }
        }

        /// <summary>
        /// Handles the GNSS packet.
        /// </summary>
        /// <param name="packetID">Packet I.D.</param>
        /// <param name="packetData">Packet data.</param>
        public void HandleGNSSPacketData(GNSSPacketID packetID, byte[] packetData)
        {
            //  Cache GNSS Engine client.
            GNSSEngineClient gnssEngineClient = mGNSSEngineClient;

            try
            {
                switch (packetID)
                {
                    case GNSSPacketID.GetOptions:
                    {
                        //  Handle getting receiver information.
                        gnssEngineClient.HandleRequest(packetID);
                    }
                        break;

                    case GNSSPacketID.InstallOptionRequest:
                    {
                        //  Handle getting receiver information.
                        gnssEngineClient.HandleRequest(mGNSSPacketConverter.ToInstallOptionRequest(packetData));
                    }
                        break;

                    case GNSSPacketID.ConnectRequest:
                    {
                        //  Handle connect.
                        try
                        {
                            gnssEngineClient.HandleRequest(mGNSSPacketConverter.ToConnectRequest(packetData));
                        }
                        catch (UriFormatException uriFormatException)
                        {
                            //  Log warning.
                            Log.Instance<PacketDataHandler>(this).WarnFormat("GNSS Direct Server: Connection ID = {0}, User provided connect URI is null, or the URI format is incorrect.  Exception = {1}", ConnectionID, uriFormatException);

                            //  Fail connect.
                            gnssEngineClient.HandleConnectFailed(UriConnectFailedReason.Unknown);
                        }
                    }
                        break;

                    case GNSSPacketID.DisconnectRequest:
                    {
                        //  Handle disconnect.
                        gnssEngineClient.HandleRequest(GNSSPacketID.DisconnectRequest);
                    }
                        break;

                    case GNSSPacketID.ResetRequest:
                    case GNSSPacketID.PowerDownRequest:
                    {
                        //  Handle reset and power down.
                        gnssEngineClient.HandleRequest(packetID);
                    }
                        break;

                    case GNSSPacketID.GetReceiverConfiguration:
                    {
                        //  Handle receiver configuration.
                        gnssEngineClient.HandleRequest(packetID);
                    }
                        break;

                    case GNSSPacketID.ConfigurationChangeRequest:
                    {
                        //  Handle receiver configuration.
                        try
                        {
                            var configuration = mGNSSPacketConverter.ToReceiverConfiguration(packetData);
                            gnssEngineClient.HandleConfigurationRequest(configuration);
                        }
                        catch (Exception exception)
                        {
                            //  Log error.
                            Log.Instance<PacketDataHandler>(this).WarnFormat("GNSS Direct Server: Connection ID = {0}, ArgumentNullException = {1}", ConnectionID, exception);

                            //Deny request.
                            if (mClientConnection != null)
                            {
                                mClientConnection.Send(mGNSSPacketConverter.ToPacket(GNSSPacketID.ConfigurationChangeDenied));
                            }

                            //  Reraise exception.
                            throw;
                        }
                    }
                        break;

                    case GNSSPacketID.ConfigurationChangingReceivedAck:
                    {
                        //  Handle request to terminate receiver configuration.
                        gnssEngineClient.HandleAcknowledgement(packetID);
                    }
                        break;

                    case GNSSPacketID.OperationOccurringAck:
                    {
                        //  Handle request to terminate receiver operations.
                        gnssEngineClient.HandleAcknowledgement(packetID);
                    }
                        break;

                    default:
                    {
                        //  Unauthorized access; user has no rights to engine.
                        SendUnauthorizedAccessResponse();
                    }
                        break;
                }
            }
            catch (Exception ex)
            {
                //  Log error.
                Log.Instance<PacketDataHandler>(this).ErrorFormat("GNSS Direct Server Error: Connection ID = {0}, Exception = {1}" + ex.Message, ConnectionID, ex);
            }
        }

        /// <summary>
        /// Formats and sends ping request to the client.
        /// </summary>
        public void SendPing()
        {
            try
            {
                //  Log trace.
                Log.Instance<PacketDataHandler>(this).TraceFormat("GNSS Direct Server - Send Ping Request. Connection ID = {0}", ConnectionID);

                //  Format and send ping request to the client.
                if (mClientConnection != null)
                {
                    mClientConnection.Send(mSystemPacketConverter.ToPacket(SystemPacketID.Ping));
                }
            }
            catch (Exception ex)
            {
                //  Log error.
                Log.Instance<PacketDataHandler>(this).ErrorFormat("GNSS Direct Server Error: Connection ID = {0}, Exception = {1}" + ex.Message, ConnectionID, ex);
            }
        }

        /// <summary>
        /// Formats and sends unauthorized access response to the client.
        /// </summary>
        public void SendUnauthorizedAccessResponse()
        {
            try
            {
                //  Log trace.
                Log.Instance<PacketDataHandler>(this).TraceFormat("GNSS Direct Server - Send Unauthorized Access Response. Connection ID = {0}", ConnectionID);

                //  Format and send unauthorized access response to the client.
                if (mClientConnection != null)
                {
                    mClientConnection.Send(mSystemPacketConverter.ToPacket(SystemPacketID.UnauthorizedAccessResponse));
                }
            }
            catch (Exception ex)
            {
                //  Log error.
                Log.Instance<PacketDataHandler>(this).ErrorFormat("GNSS Direct Server Error: Connection ID = {0}, Exception = {1}" + ex.Message, ConnectionID, ex);
            }
        }

        /// <summary>
        /// Formats and sends authorization response to the client.
        /// </summary>
        /// <param name="response"></param>
        public void Send(AuthorizationResponse response)
        {
            try
            {
                //  Log trace.
                Log.Instance<PacketDataHandler>(this).TraceFormat("GNSS Direct Server - Authorization response. Connection ID = {0}", ConnectionID);

                //  Format and send authorization response to the client.
                if (mClientConnection != null)
                {
                    mClientConnection.Send(mSystemPacketConverter.ToPacket(response), true);
                }
            }
            catch (Exception ex)
            {
                //  Log error.
                Log.Instance<PacketDataHandler>(this).ErrorFormat("GNSS Direct Server Error: Connection ID = {0}, Exception = {1}" + ex.Message, ConnectionID, ex);
            }
        }

        /// <summary>
        /// Formats and sends permission wait notice to the client.
        /// </summary>
        public void Send(UserPermissionRequest request)
        {
            try
            {
                //  Log trace.
                Log.Instance<PacketDataHandler>(this).TraceFormat("GNSS Direct Server - Permission wait notice. Connection ID = {0}", ConnectionID);

                //  Format and send permission wait notice to the client.
                if (mClientConnection != null)
                {
                    mClientConnection.Send(mGNSSPacketConverter.ToPacket(request));
                }
            }
            catch (Exception ex)
            {
                //  Log error.
                Log.Instance<PacketDataHandler>(this).ErrorFormat("GNSS Direct Server Error: Connection ID = {0}, Exception = {1}" + ex.Message, ConnectionID, ex);
            }
        }

        /// <summary>
        /// Formats and sends connected response to the client.
        /// </summary>
        public void Send(ConnectedResponse response)
        {
            try
            {
                //  Log trace.
                Log.Instance<PacketDataHandler>(this).TraceFormat("GNSS Direct Server - Response connected. Connection ID = {0}", ConnectionID);

                //  Format and send response connected to the client.
                if (mClientConnection != null)
                {
                    mClientConnection.Send(mGNSSPacketConverter.ToPacket(response));
                }
            }
            catch (Exception ex)
            {
                //  Log error.
                Log.Instance<PacketDataHandler>(this).ErrorFormat("GNSS Direct Server Error: Connection ID = {0}, Exception = {1}" + ex.Message, ConnectionID, ex);
            }
        }

        /// <summary>
        /// Formats and sends disconnect notice to client.
        /// </summary>
        public void Send(DisconnectedReason reason)
        {
            try
            {
                //  Log trace.
                Log.Instance<PacketDataHandler>(this).TraceFormat("GNSS Direct Server - Disconnect notice. Connection ID = {0}", ConnectionID);

                //  Format and send disconnect notice to client.
                if (mClientConnection != null)
                {
                    mClientConnection.Send(mGNSSPacketConverter.ToPacket(reason), true);
                }
            }
            catch (Exception ex)
            {
                //  Log error.
                Log.Instance<PacketDataHandler>(this).ErrorFormat("GNSS Direct Server Error: Connection ID = {0}, Exception = {1}" + ex.Message, ConnectionID, ex);
            }
        }

        /// <summary>
        /// Formats and sends failed to connect response to client.
        /// </summary>
        /// <param name="reason"></param>
        public void Send(UriConnectFailedReason reason)
        {
            try
            {
                //  Log trace.
                Log.Instance<PacketDataHandler>(this).TraceFormat("GNSS Direct Server - Failed to connect response. Connection ID = {0}", ConnectionID);

                //  Format and send failed to connect response to client.
                if (mClientConnection != null)
                {
                    mClientConnection.Send(mGNSSPacketConverter.ToPacket(reason), true);
                }
            }
            catch (Exception ex)
            {
                //  Log error.
                Log.Instance<PacketDataHandler>(this).ErrorFormat("GNSS Direct Server Error: Connection ID = {0}, Exception = {1}" + ex.Message, ConnectionID, ex);
            }
        }

        /// <summary>
        /// Formats and sends hardware status to the client.
        /// </summary>
        public void Send(IHardwareStatus status)
        {
            try
            {
                //  Log trace.
                Log.Instance<PacketDataHandler>(this).TraceFormat("GNSS Direct Server - Hardware Status Received. Connection ID = {0}", ConnectionID);

                //  Format and send hardware status to the client.
                if (mClientConnection != null)
                {
                    mClientConnection.Send(mGNSSPacketConverter.ToPacket(status));
                }
            }
            catch (Exception ex)
            {
                //  Log error.
                Log.Instance<PacketDataHandler>(this).ErrorFormat("GNSS Direct Server Error: Connection ID = {0}, Exception = {1}" + ex.Message, ConnectionID, ex);
            }
        }

        /// <summary>
        /// Formats and sends week time to the client.
        /// </summary>
        public void Send(IWeekTime status)
        {
            try
            {
                //  Log trace.
                Log.Instance<PacketDataHandler>(this).TraceFormat("GNSS Direct Server - Week Time Received. Connection ID = {0}", ConnectionID);

                //  Format and send week time to the client.
                if (mClientConnection != null)
                {
                    mClientConnection.Send(mGNSSPacketConverter.ToPacket(status));
                }
            }
            catch (Exception ex)
            {
                //  Log error.
                Log.Instance<PacketDataHandler>(this).ErrorFormat("GNSS Direct Server Error: Connection ID = {0}, Exception = {1}" + ex.Message, ConnectionID, ex);
            }
        }

        /// <summary>
        /// Formats and sends tracking state to the client.
        /// </summary>
        public void Send(ITrackingState status)
        {
            try
            {
                //  Log trace.
                Log.Instance<PacketDataHandler>(this).TraceFormat("GNSS Direct Server - Tracking State Received. Connection ID = {0}", ConnectionID);

                //  Format and send tracking state to the client.
                if (mClientConnection != null)
                {
                    mClientConnection.Send(mGNSSPacketConverter.ToPacket(status));
                }
            }
            catch (Exception ex)
            {
                //  Log error.
                Log.Instance<PacketDataHandler>(this).ErrorFormat("GNSS Direct Server Error: Connection ID = {0}, Exception = {1}" + ex.Message, ConnectionID, ex);
            }
        }

        /// <summary>
        /// Formats and sends position to the client.
        /// </summary>
        public void Send(IPositionSolution status)
        {
            try
            {
                //  Log trace.
                Log.Instance<PacketDataHandler>(this).TraceFormat("GNSS Direct Server - Position Received. Connection ID = {0}", ConnectionID);

                //  Format and send position to the client.
                if (mClientConnection != null)
                {
                    mClientConnection.Send(mGNSSPacketConverter.ToPacket(status));
                }
            }
            catch (Exception ex)
            {
                //  Log error.
                Log.Instance<PacketDataHandler>(this).ErrorFormat("GNSS Direct Server Error: Connection ID = {0}, Exception = {1}" + ex.Message, ConnectionID, ex);
            }
        }

        /// <summary>
        /// Formats and sends RTC status to client.
        /// </summary>
        public void Send(IRTCStatus status)
        {
            try
            {
                //  Log trace.
                Log.Instance<PacketDataHandler>(this).TraceFormat("GNSS Direct Server - RTC Status Received. Connection ID = {0}", ConnectionID);

                //  Format and send RTC state to the client.
                if (mClientConnection != null)
                {
                    mClientConnection.Send(mGNSSPacketConverter.ToPacket(status));
                }
            }
            catch (Exception ex)
            {
                //  Log error.
                Log.Instance<PacketDataHandler>(this).ErrorFormat("GNSS Direct Server Error: Connection ID = {0}, Exception = {1}" + ex.Message, ConnectionID, ex);
            }
        }

        /// <summary>
        /// Formats and sends RTC internet status to client.
        /// </summary>
        public void Send(IRTCStatusInternet status)
        {
            try
            {
                //  Log trace.
                Log.Instance<PacketDataHandler>(this).TraceFormat("GNSS Direct Server - RTC Internet Status Received. Connection ID = {0}", ConnectionID);

                //  Format and send RTC internet status to the client.
                if (mClientConnection != null)
                {
                    mClientConnection.Send(mGNSSPacketConverter.ToPacket(status));
                }
            }
            catch (Exception ex)
            {
                //  Log error.
                Log.Instance<PacketDataHandler>(this).ErrorFormat("GNSS Direct Server Error: Connection ID = {0}, Exception = {1}" + ex.Message, ConnectionID, ex);
            }
        }

        /// <summary>
        /// Formats and sends RTC SBAS status to the client.
        /// </summary>
        public void Send(IRTCStatusSBAS status)
        {
            try
            {
                //  Log trace.
                Log.Instance<PacketDataHandler>(this).TraceFormat("GNSS Direct Server - RTC SBAS Status Received. Connection ID = {0}", ConnectionID);

                //  Format and sends RTC SBAS status to the client.
                if (mClientConnection != null)
                {
                    mClientConnection.Send(mGNSSPacketConverter.ToPacket(status));
                }
            }
            catch (Exception ex)
            {
                //  Log error.
                Log.Instance<PacketDataHandler>(this).ErrorFormat("GNSS Direct Server Error: Connection ID = {0}, Exception = {1}" + ex.Message, ConnectionID, ex);
            }
        }

        /// <summary>
        /// Formats and sends RTC OmniSTAR status to the client.
        /// </summary>
        public void Send(IRTCStatusOmniSTAR status)
        {
            try
            {
                //  Log trace.
                Log.Instance<PacketDataHandler>(this).TraceFormat("GNSS Direct Server - RTC OmniSTAR Status Received. Connection ID = {0}", ConnectionID);

                //  Format sends RTC OmniSTAR status to the client.
                if (mClientConnection != null)
                {
                    mClientConnection.Send(mGNSSPacketConverter.ToPacket(status));
                }
            }
            catch (Exception ex)
            {
                //  Log error.
                Log.Instance<PacketDataHandler>(this).ErrorFormat("GNSS Direct Server Error: Connection ID = {0}, Exception = {1}" + ex.Message, ConnectionID, ex);
            }
        }

        /// <summary>
        /// Formats and sends RTC reference frame status.
        /// </summary>
        public void Send(IRTCStatusITRFEpoch status)
        {
            try
            {
                //  Log trace.
                Log.Instance<PacketDataHandler>(this).TraceFormat("GNSS Direct Server - RTC ITRF Epoch Status Received. Connection ID = {0}", ConnectionID);

                //  Format and sends RTC reference frame status to the client.
                if (mClientConnection != null)
                {
                    mClientConnection.Send(mGNSSPacketConverter.ToPacket(status));
                }
            }
            catch (Exception ex)
            {
                //  Log error.
                Log.Instance<PacketDataHandler>(this).ErrorFormat("GNSS Direct Server Error: Connection ID = {0}, Exception = {1}" + ex.Message, ConnectionID, ex);
            }
        }

        /// <summary>
        /// Formats and sends RTC RTX subscription status to the client.
        /// </summary>
        public void Send(ReadOnlyDictionary<RTXSubscriptionType, IRTCStatusRTXSubscription> status)
        {
            try
            {
                //  Log trace.
                Log.Instance<PacketDataHandler>(this).TraceFormat("GNSS Direct Server - RTC RTX Subscription Status Received. Connection ID = {0}", ConnectionID);

                //  Format and sends RTC RTX subscription status to the client.
                if (mClientConnection != null)
                {
                    mClientConnection.Send(mGNSSPacketConverter.ToPacket(status));
                }
            }
            catch (Exception ex)
            {
                //  Log error.
                Log.Instance<PacketDataHandler>(this).ErrorFormat("GNSS Direct Server Error: Connection ID = {0}, Exception = {1}" + ex.Message, ConnectionID, ex);
            }
        }

        /// <summary>
        /// Formats and sends the changing receiver configuration to the client.
        /// </summary>
        /// <param name="configuration">The configuration the receiver is changing.</param>
        public void SendConfigurationChanging(ConfigurationChanging configuration)
        {
            try
            {
                //  Log trace.
                Log.Instance<PacketDataHandler>(this).TraceFormat("GNSS Direct Server - Receiver Configuration is Changing. Connection ID = {0}", ConnectionID);

                //  Format and sends the changing receiver configuration to the client.
                if (mClientConnection != null)
                {
                    mClientConnection.Send(mGNSSPacketConverter.ToPacket(configuration));
                }
            }
            catch (Exception ex)
            {
                //  Log error.
                Log.Instance<PacketDataHandler>(this).ErrorFormat("GNSS Direct Server Error: Connection ID = {0}, Exception = {1}" + ex.Message, ConnectionID, ex);
            }
        }

        /// <summary>
        /// Formats and sends the changing receiver configuration to the client.
        /// </summary>
        /// <param name="configuration">The configuration the receiver is changing.</param>
        public void Send(ConfigurationChanging configuration)
        {
            try
            {
                //  Log trace.
                Log.Instance<PacketDataHandler>(this).TraceFormat("GNSS Direct Server - Receiver Configuration is Changing. Connection ID = {0}", ConnectionID);

                //  Format and sends the changing receiver configuration to the client.
                if (mClientConnection != null)
                {
                    mClientConnection.Send(mGNSSPacketConverter.ToPacket(configuration));
                }
            }
            catch (Exception ex)
            {
                //  Log error.
                Log.Instance<PacketDataHandler>(this).ErrorFormat("GNSS Direct Server Error: Connection ID = {0}, Exception = {1}" + ex.Message, ConnectionID, ex);
            }
        }

        /// <summary>
        /// Formats and sends the configuration changed notice to the client.
        /// </summary>
        public void SendConfigurationChanged()
        {
            try
            {
                //  Log trace.
                Log.Instance<PacketDataHandler>(this).TraceFormat("GNSS Direct Server - Receiver Configuration Changed. Connection ID = {0}", ConnectionID);

                //  Format and sends the configuration changed notice to the client.
                if (mClientConnection != null)
                {
                    mClientConnection.Send(mGNSSPacketConverter.ToPacket(GNSSPacketID.ConfigurationChanged));
                }
            }
            catch (Exception ex)
            {
                //  Log error.
                Log.Instance<PacketDataHandler>(this).ErrorFormat("GNSS Direct Server Error: Connection ID = {0}, Exception = {1}" + ex.Message, ConnectionID, ex);
            }
        }

        /// <summary>
        /// Formats and sends the configuration change denied notice to the client.
        /// </summary>
        public void SendConfigurationChangeDenied()
        {
            try
            {
                //  Log trace.
                Log.Instance<PacketDataHandler>(this).TraceFormat("GNSS Direct Server - Receiver Configuration Change Denied. Connection ID = {0}", ConnectionID);

                //  Format and sends the configuration change denied notice to the client.
                if (mClientConnection != null)
                {
                    mClientConnection.Send(mGNSSPacketConverter.ToPacket(GNSSPacketID.ConfigurationChangeDenied));
                }
            }
            catch (Exception ex)
            {
                //  Log error.
                Log.Instance<PacketDataHandler>(this).ErrorFormat("GNSS Direct Server Error: Connection ID = {0}, Exception = {1}" + ex.Message, ConnectionID, ex);
            }
        }

        /// <summary>
        /// Formats and sends the occurring receiver operation to the client.
        /// </summary>
        /// <param name="operation">The operation the receiver is conduction.</param>
        public void Send(OperationOccurring operation)
        {
            try
            {
                //  Log trace.
                Log.Instance<PacketDataHandler>(this).TraceFormat("GNSS Direct Server - Receiver Operation Occurring. Connection ID = {0}", ConnectionID);

                //  Format and sends the occurring receiver operation to the client.
                if (mClientConnection != null)
                {
                    mClientConnection.Send(mGNSSPacketConverter.ToPacket(operation));
                }
            }
            catch (Exception ex)
            {
                //  Log error.
                Log.Instance<PacketDataHandler>(this).ErrorFormat("GNSS Direct Server Error: Connection ID = {0}, Exception = {1}" + ex.Message, ConnectionID, ex);
            }
        }

        /// <summary>
        /// Formats and sends the occurred receiver operation to the client.
        /// </summary>
        /// <param name="operation">The operation the receiver has conducted.</param>
        public void Send(OperationOccurred operation)
        {
            try
            {
                //  Log trace.
                Log.Instance<PacketDataHandler>(this).TraceFormat("GNSS Direct Server - Receiver Operation Occurred. Connection ID = {0}", ConnectionID);

                //  Format and sends the occurred receiver operation to the client.
                if (mClientConnection != null)
                {
                    mClientConnection.Send(mGNSSPacketConverter.ToPacket(operation));
                }
            }
            catch (Exception ex)
            {
                //  Log error.
                Log.Instance<PacketDataHandler>(this).ErrorFormat("GNSS Direct Server Error: Connection ID = {0}, Exception = {1}" + ex.Message, ConnectionID, ex);
            }
        }

        /// <summary>
        /// Formats and sends the operation denied to the client.
        /// </summary>
        public void SendOperationRequestDenied()
        {
            try
            {
                //  Log trace.
                Log.Instance<PacketDataHandler>(this).TraceFormat("GNSS Direct Server - Operation Request Denied. Connection ID = {0}", ConnectionID);

                //  Format and sends the operation denied to the client.
                if (mClientConnection != null)
                {
                    mClientConnection.Send(mGNSSPacketConverter.ToPacket(GNSSPacketID.OperationRequestDenied));
                }
            }
            catch (Exception ex)
            {
                //  Log error.
                Log.Instance<PacketDataHandler>(this).ErrorFormat("GNSS Direct Server Error: Connection ID = {0}, Exception = {1}" + ex.Message, ConnectionID, ex);
            }
        }

        #endregion

        #region IDispose Methods

        /// <summary>
        /// Disposes this instance.
        /// </summary>
        public void Dispose()
        {
            //  Log trace.
            Log.Instance<PacketDataHandler>(this).TraceFormat("GNSS Direct Server - Packet Dtat Handler Disposing. Connection ID = {0}", ConnectionID);

            //  Dispose.
            Dispose(true);

            //  Suppress finalize.
            GC.SuppressFinalize(this);
        }

        #endregion

        #region Private Methods

        /// <summary>
        /// Handle ping.
        /// </summary>
        private void HandlePing(byte[] packetData)
        {
            //  Request handled.
            try
            {
                //  Log debug.
                Log.Instance<PacketDataHandler>(this).DebugFormat("GNSS Direct Server - Ping Handled. Connection ID = {0}", ConnectionID);

                //  Send back ping response.
                if (mClientConnection != null)
                {
                    mClientConnection.Send(mSystemPacketConverter.ToPacket(SystemPacketID.PingResponse));
                }
            }
            catch (Exception ex)
            {
                //  Log error.
                Log.Instance<PacketDataHandler>(this).ErrorFormat("GNSS Direct Server Error: Connection ID = {0}, Exception = {1}" + ex.Message, ConnectionID, ex);
            }
        }

        /// <summary>
        /// Handle ping response.
        /// </summary>
        private void HandlePingResponse(byte[] packetData)
        {
            //  Request handled.
            try
            {
                //  Log trace.
                Log.Instance<PacketDataHandler>(this).TraceFormat("GNSS Direct Server - Ping Response Handled. Connection ID = {0}", ConnectionID);

                //  Log debug.
                Log.Instance<PacketDataHandler>(this).DebugFormat("GNSS Direct Server - Ping Response NOT Handled. Connection ID = {0}", ConnectionID);

                //  Raise ping response event.
                PingResponseReceived.Publish();
            }
            catch (Exception ex)
            {
                //  Log error.
                Log.Instance<PacketDataHandler>(this).ErrorFormat("GNSS Direct Server Error: Connection ID = {0}, Exception = {1}" + ex.Message, ConnectionID, ex);
            }
        }

        /// <summary>
        /// Handle authorization request.
        /// </summary>
        /// <param name="request">Request.</param>
        private void HandleAuthorizationRequest(AuthorizationRequest request)
        {
            try
            {
                //  Log debug.
                Log.Instance<PacketDataHandler>(this).DebugFormat("GNSS Direct Server - Authorization Request Handled.  Connection ID = {0}, App Name = {1}", ConnectionID, request.AuthorizationInfo.AppName);

                //  Handle authorization.
                HandleAuthorization(request.AuthorizationInfo);
            }
            catch (Exception ex)
            {
                //  Log error.
                Log.Instance<PacketDataHandler>(this).ErrorFormat("GNSS Direct Server Error: Connection ID = {0}, Exception = {1}" + ex.Message, ConnectionID, ex);
            }
        }

        /// <summary>
        /// Handle authorization.
        /// </summary>
        /// <param name="authInfo">Authorization information.</param>
        private void HandleAuthorization(IAuthorizationInfo authInfo)
        {
            try
            {
                //  Log trace.
                Log.Instance<PacketDataHandler>(this).TraceFormat("GNSS Direct Server - Handle Authorization Called More Than Once. Connection ID = {0}", ConnectionID);

                //  Check if already initialized.
                if (mGNSSEngineClient != null)
                {
                    //  No need to process.
                    return;
                }

                //  Create new GNSS Engine Client.
                mGNSSEngineClient = new GNSSEngineClient(authInfo, mGNSSEngineManager, this);
                mGNSSEngineClient.UserPermissionRequired += OnUserPermissionRequired;
                mGNSSEngineClient.ClientClosed += OnClientClosed;

                //  Log trace.
                Log.Instance<PacketDataHandler>(this).TraceFormat("GNSS Direct Server - Authorized. Connection ID = {0}", ConnectionID);

                //  Create GNSS packet converter.
                mGNSSPacketConverter = new GNSSPacketConverter();

                //  Send authorized response to client.
                Send(new AuthorizationResponse(AuthorizationResponse.ResponseType.Authorised));
            }
            catch (UnauthorizedAccessException ex)
            {
                //  Log error.
                Log.Instance<PacketDataHandler>(this).ErrorFormat("GNSS Direct Server Error: Connection ID = {0}, Exception = {1}" + ex.Message, ConnectionID, ex);

                //  Send unauthorized access response to client.
                Send(new AuthorizationResponse(AuthorizationResponse.ResponseType.NotAuthorised));
            }
        }

        /// <summary>
        /// Handle system packet ID.
        /// </summary>
        /// <param name="packetID">Packet I.D.</param>
        private void HandleSystemMessageID(SystemPacketID packetID)
        {
            //  Request handled.
            try
            {
                switch (packetID)
                {
                    case SystemPacketID.RequestClientClose:
                    {
                        if (mGNSSEngineClient != null)
                        {
                            //  Log debug.
                            Log.Instance<PacketDataHandler>(this).DebugFormat("GNSS Direct Server - System Message Block Client Handled. Connection ID = {0}", ConnectionID);

                            //  Handle closed.
                            HandleClosed();
                        }
                    }
                        break;
                }
            }
            catch (Exception ex)
            {
                //  Log error.
                Log.Instance<PacketDataHandler>(this).ErrorFormat("GNSS Direct Server Error: Connection ID = {0}, Exception = {1}" + ex.Message, ConnectionID, ex);
            }
        }

        /// <summary>
        /// Dispose. If disposing is false, this is being finalized.
        /// </summary>
        /// <param name="disposing">If set to <c>true</c> disposing.</param>
        protected virtual void Dispose(bool disposing)
        {
            try
            {
                //  Log trace.
                Log.Instance<PacketDataHandler>(this).TraceFormat("GNSS Direct Server - Disposing. Connection ID = {0}", ConnectionID);

                //  Disposing managed objects?
                if (disposing == true)
                {
                    //  Dispose and nullify client.
                    var gnssEngineClient = mGNSSEngineClient;
                    mGNSSEngineClient = null;
                    if (gnssEngineClient != null)
                    {
                        //  Remove event subscriptions.
                        gnssEngineClient.ClientClosed -= OnClientClosed;
                        gnssEngineClient.UserPermissionRequired -= OnUserPermissionRequired;

                        //  Dispose GNSS Engine Client.
                        gnssEngineClient.Dispose();
                        gnssEngineClient = null;
                    }
                }
            }
            catch (Exception ex)
            {
                //  Log error.
                Log.Instance<PacketDataHandler>(this).ErrorFormat("GNSS Direct Server Error: Connection ID = {0}, Exception = {1}" + ex.Message, ConnectionID, ex);
            }
        }

        /// <summary>
        /// Handle closed.
        /// </summary>
        private void HandleClosed()
        {
            //  Raise closed event. Object raising this event will dispose object.
            ClientClosed.Publish();
        }

        /// <summary>
        /// Event to notify subscribers that an authorized user has requested permission to use the GNSS engine.
        /// </summary>
        private void OnUserPermissionRequired(Guid id)
        {
            UserPermissionRequired.Publish(id);
        }

        /// <summary>
        /// Event to notify subscribers that the client has closed.
        /// </summary>
        private void OnClientClosed()
        {
            HandleClosed();
        }

        #endregion

        #endregion
    }
}
