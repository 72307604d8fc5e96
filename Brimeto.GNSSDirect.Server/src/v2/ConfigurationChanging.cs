/*
 * Wraps a receiver configuration that must not be null. The constructor sets it once, and the
 * private setter stops callers outside the class from replacing it later.
 */
using System;
using Brimeto.GalneNix.GNSS.System.GNSS.SendData;

namespace Brimeto.GNSSDirect.Server.v2
{
    public class ConfigurationChanging
    {
        private IReceiverConfiguration configuration;
        public IReceiverConfiguration Configuration
        {
            get
            {
                return configuration;
            }
            private set
            {
                this.configuration = value;
            }
        }
        public ConfigurationChanging(IReceiverConfiguration configuration)
        {
            if (configuration == null)
            {
                throw new ArgumentNullException("configuration");
            }

            Configuration = configuration;
        }
    }
}
