/*
 * Wraps a receiver configuration that can't be null at construction and can't be replaced
 * afterward, because the setter is private.
 */
using System;
using Brimeto.GalneNix.GNSS.System.GNSS.SendData;

namespace Brimeto.GNSSDirect.Server.v1
{
    public class ConfigurationChanging
    {
        public IReceiverConfiguration Configuration { get; private set; }

        public ConfigurationChanging(IReceiverConfiguration configuration)
        {
            if (configuration == null)
                throw new ArgumentNullException("configuration cannot be null");

            Configuration = configuration;
        }
    }
}
