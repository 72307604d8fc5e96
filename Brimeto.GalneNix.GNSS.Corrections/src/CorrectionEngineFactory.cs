/*
 * Builds internet-based correction engines, handing each one the network connection factory
 * supplied at construction.
 */
namespace Brimeto.GalneNix.GNSS.Corrections
{
    using Brimeto.GalneNix.Core.Connections;
    using Brimeto.GalneNix.GNSS.Core.CorrectionEngine;

    public class CorrectionEngineFactory : ICorrectionEngineFactory
    {
        #region Constructors
        public CorrectionEngineFactory(INetworkConnectionFactory connectionFactory)
        {
            // Stored without a null check, so a null factory is passed on unchanged to every
            // engine created.
            this.ConnectionFactory = connectionFactory;
        }
        #endregion Constructors
        #region Properties
        public INetworkConnectionFactory ConnectionFactory
        {
            get;
            private set;
        }
        #endregion Properties
        #region Methods
        public ICorrectionEngine Create()
        {
            // Each call returns a new engine, but all of them share this one connection factory.
            return new InternetCorrectionEngine(this.ConnectionFactory);
        }
        #endregion Methods
    }
}
