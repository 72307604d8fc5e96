/*
 * Wraps a DefaultGNSSEngineFactory built from the given protocols and refuses to create engines
 * until an engine client has been set. SetGNSSEngineClient must be called with a non-null client
 * before Create, otherwise Create throws AuthorizationException. Create delegates to the inner
 * factory and then passes the same URI parameters to UpdateParameters, which also delegates to it.
 */
using System.Collections.Generic;
using Brimeto.GalneNix.Core.Authorization;
using Brimeto.GalneNix.GNSS.Engine;
using Brimeto.GalneNix.GNSS.System.Protocols;
namespace Brimeto.GNSSDirect.Server
{
    public class LicensedDefaultGNSSEngineFactory : ILicensedGNSSEngineFactory
    {
        private IGNSSEngineClient m_gnssEngineClient;
        private IGNSSEngineFactory m_gnssEngineFactory;
        private IGNSSEngineClient GnssEngineClient
        {
            get
            {
                return m_gnssEngineClient;
            }
            set
            {
                m_gnssEngineClient = value;
            }
        }
        private IGNSSEngineFactory GnssEngineFactory
        {
            get
            {
                return m_gnssEngineFactory;
            }
            set
            {
                m_gnssEngineFactory = value;
            }
        }
        public LicensedDefaultGNSSEngineFactory(GNSSProtocolCollection gnssProtocols)
        {
            GnssEngineFactory = new DefaultGNSSEngineFactory(gnssProtocols);
        }
        /// <summary>
        /// A null client is rejected with AuthorizationException, and any client set earlier stays
        /// in place.
        /// </summary>
        public void SetGNSSEngineClient(IGNSSEngineClient gnssEngineClient)
        {
            if (gnssEngineClient == null)
            {
                throw new AuthorizationException();
            }
            GnssEngineClient = gnssEngineClient;
        }
        public IGNSSEngine Create(IDictionary<string, string> uriParameters)
        {
            if (GnssEngineClient == null)
            {
                throw new AuthorizationException();
            }
            IGNSSEngine result = GnssEngineFactory.Create(uriParameters);
            UpdateParameters(result, uriParameters);
            return result;
        }
        public void UpdateParameters(IGNSSEngine gnssEngine, IDictionary<string, string> uriParameters)
        {
            GnssEngineFactory.UpdateParameters(gnssEngine, uriParameters);
        }
    }
}
