/*
 * Builds an IShareableWrapper by asking a set of IShareableWrapperFactory implementations in turn.
 * The first call finds every concrete implementing type in the interface's own assembly by
 * reflection, creates one instance of each, and caches them in _factories. Later calls reuse that
 * cache. The first factory that returns a non-null wrapper supplies the result; if no factory
 * does, null is returned.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;
using Brimeto.GalneNix.Core.Connections;
using Brimeto.GNSSDirect.Server.Policies;
using Brimeto.GalneNix.GNSS.System.GNSS.SendData;

namespace Brimeto.GNSSDirect.Server
{
    public static class ShareableWrapperFactory
    {
        /// <summary>
        /// Null means no scan has run yet. The first Create call fills it, and any non-null list,
        /// even an empty one, skips the scan.
        /// </summary>
        public static List<IShareableWrapperFactory> _factories = null;

        /// <summary>
        /// Creates and IShareableWrapper
        /// </summary>
        public static IShareableWrapper Create(IConnectionFactory connectionFactory, ILicensedGNSSEngineFactory gnssEngineFactory, bool sharingPermitted, IPolicy<IReceiverConfiguration> configurationPolicy, IPolicy<IReceiverOperation> operationPolicy)
        {
            IShareableWrapper retVal = null; 
            if(_factories == null)
            {
                // Find all the extensions that implement the IShareableWrapperFactory and create them
                _factories = new List<IShareableWrapperFactory>();
                // GetInterfaces also lists inherited interfaces, so subclasses of an implementing
                // class are found too; interfaces themselves are abstract and so are excluded.
                var types = typeof(IShareableWrapperFactory).Assembly.GetTypes().Where(atype => atype.GetInterfaces().Contains(typeof(IShareableWrapperFactory)) && !atype.IsAbstract);

                IShareableWrapperFactory factory = null;
                foreach (var xtype in types)
                {
                    // Each found type needs a public parameterless constructor, otherwise
                    // CreateInstance throws and the scan stops partway.
                    factory = Activator.CreateInstance(xtype) as IShareableWrapperFactory;
                    _factories.Add(factory);

                    // On the first call, all factories are created and cached, and they are tried
                    // in order until one returns a wrapper.
                    if (retVal == null)
                        retVal = factory.Create(connectionFactory, gnssEngineFactory, sharingPermitted, configurationPolicy, operationPolicy);
                }
            }
            else
            {
                // The order comes from GetTypes, so it matches the order used on the first call.
                foreach (var factory in _factories)
                {
                    retVal = factory.Create(connectionFactory, gnssEngineFactory, sharingPermitted, configurationPolicy, operationPolicy);
                    if (retVal != null)
                        break;
                }
            }

            return retVal;
        }
    }
}
