using System;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;
using System.Reflection;
using Brimeto.GalneNix.Connections.Schemes;
using Brimeto.GalneNix.Core.Connections;
using TinyIoC;


namespace Brimeto.GalneNix.GNSS.Engine
{
    /// <summary>
    /// Core of all scheme mapper
    /// NOTE: NEVER USE THIS CLASS DIRECTLY!
    /// </summary>
    public class SchemeFactoryMapperBase
    {
        /// <summary>
        /// Scheme entry interface. To maintain ConnectionFactoryType and GNSSEngineFactoryType only
        /// </summary>
        protected interface ISchemeEntry
        {
            Type ConnectionFactoryType { get; }
            Type GNSSEngineFactoryType { get; }
        }

        /// <summary>
        /// Scheme mapping. Map connection uri type to some factories
        /// </summary>
        protected Dictionary<ConnectionScheme, ISchemeEntry> _schemeFactoryMap;
        /// <summary>
        /// Container. Provide the dependency container to resolve
        /// </summary>
        protected TinyIoCContainer Container { get; private set; }


        /// <summary>
        /// Constructor
        /// </summary>
        protected SchemeFactoryMapperBase(TinyIoCContainer container)
        {
            if (container == null)
                throw new ArgumentNullException("container");

            var allConnectionFactoryTypes = new List<Type>();
            var allGnssEngineFactoryTypes = new List<Type>();

            // Only assemblies already loaded into the AppDomain when this constructor runs are
            // scanned; factory types in assemblies loaded later are not registered.
            Assembly[] assemblies = AppDomain.CurrentDomain.GetAssemblies();
            foreach(var assemb in assemblies)
            {
                // Interfaces count as abstract, so the interface itself and abstract bases are
                // excluded and only concrete factory classes are kept.
                var connectionFactoryTypes = assemb
                                        .GetTypes()
                                        .Where(p => ((typeof(IConnectionFactory).IsAssignableFrom(p)) && (p.IsAbstract != true)));
                if (connectionFactoryTypes != null)
                    allConnectionFactoryTypes.AddRange(connectionFactoryTypes);

                var gnssEngineFactoryTypes = assemb
                                         .GetTypes()
                                         .Where(p => ((typeof(IGNSSEngineFactory).IsAssignableFrom(p)) && (p.IsAbstract != true)));
                if (gnssEngineFactoryTypes != null)
                    allGnssEngineFactoryTypes.AddRange(gnssEngineFactoryTypes);
            }

            // Each found factory type is registered as one shared instance, so every lookup hands
            // out the same factory object rather than a new one per call.
            container.RegisterMultiple<IConnectionFactory>(allConnectionFactoryTypes).AsSingleton();
            container.RegisterMultiple<IGNSSEngineFactory>(allGnssEngineFactoryTypes).AsSingleton();

            // Container is assigned only after both registrations succeed, so a mapper whose
            // constructor returned always has a container.
            Container = container;
        }

        /// <summary>
        /// Add a scheme
        /// </summary>
        protected void AddScheme(ConnectionScheme scheme, ISchemeEntry schemeEntry)
        {
            // The map is created by the first AddScheme call. Until a scheme is added, lookups
            // have no map to search, so at least one scheme must be added before any Get.
            if (_schemeFactoryMap == null)
                _schemeFactoryMap = new Dictionary<ConnectionScheme, ISchemeEntry>();
            // Dictionary.Add throws ArgumentException when the same scheme is added twice; a
            // mapping is never silently replaced.
            _schemeFactoryMap.Add(scheme, schemeEntry);
        }

        /// <summary>
        /// Get factory pair. Return ISchemeEntry only. NEVER Use this function outside
        /// </summary>
        protected void Get(Uri connectionUri, out ISchemeEntry schemeEntry)
        {
            if (Container == null)
            {
                schemeEntry = null;
                throw new ArgumentNullException("container");
            }
            ISchemeEntry entry;
            // The scheme is lowercased with the invariant culture before lookup, so "TCP" and
            // "tcp" give the same key regardless of the machine's culture settings.
            if (!_schemeFactoryMap.TryGetValue(new ConnectionScheme(connectionUri.Scheme.ToLower(CultureInfo.InvariantCulture)), out entry))
                throw new global::System.UriFormatException(String.Format("Connection Scheme {0} is not supported.", connectionUri.Scheme));
            schemeEntry = entry;
        }
    }

    /// <summary>
    /// Scheme Entry Mapper, no extra data
    /// </summary>
    public class SchemeFactoryMapper : SchemeFactoryMapperBase
    {
        /// <summary>
        /// Holds only the two factory types; the instances come from the container at lookup time.
        /// </summary>
        private class SchemeEntry : ISchemeEntry
        {
            /// <summary>
            /// Connection Factory
            /// </summary>
            public Type ConnectionFactoryType { get; private set; }
            /// <summary>
            /// GNSSEngine Factory
            /// </summary>
            public Type GNSSEngineFactoryType { get; private set; }

            public SchemeEntry(Type connFactory, Type gnssEngFactory)
            {
                this.ConnectionFactoryType = connFactory;
                this.GNSSEngineFactoryType = gnssEngFactory;
            }
        }

        /// <summary>
        /// constructor
        /// </summary>
        public SchemeFactoryMapper(TinyIoCContainer container)
            : base(container)
        {
        }

        /// <summary>
        /// Add a scheme. The factory is presented by type. Factory will be resolved from container. So these two factories should be presented in container.
        /// </summary>
        public void AddScheme(ConnectionScheme scheme, Type connectionFactory, Type gnssEngineFactory)
        {
            // The types are stored as given, without checking them; a type the container cannot
            // resolve shows up only when Get is called.
            AddScheme(scheme, new SchemeEntry(connectionFactory, gnssEngineFactory));
        }


        /// <summary>
        /// Get a connection object and a GNSSEngine from a uri
        /// </summary>
        /// <param name="connectionUri">Connection Uri</param>
        /// <param name="connection">Connection</param>
        /// <param name="gnssEngine">GNSSEngine</param>
        public void Get(Uri connectionUri, out IConnection connection, out IGNSSEngine gnssEngine)
        {
            if (this.Container == null)
            {
                connection = null;
                gnssEngine = null;
                throw new ArgumentNullException("container");
            }

            ISchemeEntry entry = null;
            if (!_schemeFactoryMap.TryGetValue(new ConnectionScheme(connectionUri.Scheme.ToLower(CultureInfo.InvariantCulture)), out entry))
            {
                connection = null;
                gnssEngine = null;
                throw new global::System.UriFormatException(String.Format("Connection Scheme {0} is not supported.", connectionUri.Scheme));
            }
            // With "as", a resolved object that does not implement the expected factory interface
            // becomes null instead of throwing here.
            var connection_factory = this.Container.Resolve(entry.ConnectionFactoryType) as IConnectionFactory;
            var gnssengine_factory = this.Container.Resolve(entry.GNSSEngineFactoryType) as IGNSSEngineFactory;
            // One parsed parameter dictionary is passed to both factories, so the connection and
            // the engine see the same URI parameters.
            IDictionary<string, string> p = UriParameters.Parse(connectionUri);
            // The connection is created before the engine; if the engine factory throws, the out
            // parameters are not handed back to the caller.
            connection = connection_factory.Create(p);
            gnssEngine = gnssengine_factory.Create(p);
        }

        /// <summary>
        /// Get the factories. Connection Factory and GNSS Engine Factory
        /// </summary>
        /// <param name="connectionUri"></param>
        /// <param name="connectionFactory">connection factory</param>
        /// <param name="gnssEngineFactory">gnssengine factory</param>
        public void Get(Uri connectionUri, out IConnectionFactory connectionFactory, out IGNSSEngineFactory gnssEngineFactory)
        {
            ISchemeEntry entry = null;
            Get(connectionUri, out entry);
            connectionFactory = this.Container.Resolve(entry.ConnectionFactoryType) as IConnectionFactory;
            gnssEngineFactory = this.Container.Resolve(entry.GNSSEngineFactoryType) as IGNSSEngineFactory;
        }
    }

    /// <summary>
    /// Scheme Entry Mapper, with extra data
    /// </summary>
    public class SchemeFactoryMapper<ConnectionFactoryType, GNSSEngineFactoryType, ExtraData>
        : SchemeFactoryMapperBase
        where ConnectionFactoryType : class
        where GNSSEngineFactoryType : class
    {
        /// <summary>
        /// Adds the caller's extra data to the two factory types; the entry type must match
        /// ExtraData for Get to read it back.
        /// </summary>
        private class GenericSchemeEntry<T3> : ISchemeEntry
        {
            /// <summary>
            /// Connection Factory Type
            /// </summary>
            public Type ConnectionFactoryType { get; private set; }
            /// <summary>
            /// GNSSEngine Factory Type
            /// </summary>
            public Type GNSSEngineFactoryType { get; private set; }

            public T3 Data { get; private set; }

            public GenericSchemeEntry(Type connFactory, Type gnssEngFactory, T3 data)
            {
                this.ConnectionFactoryType = connFactory;
                this.GNSSEngineFactoryType = gnssEngFactory;
                this.Data = data;
            }
        }

        /// <summary>
        /// constructor
        /// </summary>
        public SchemeFactoryMapper(TinyIoCContainer container)
            : base(container)
        {
        }

        /// <summary>
        /// Add a scheme. The factory is presented by type. Factory will be resolved from container. So these two factories should be presented in container.
        /// </summary>
        public void AddScheme(ConnectionScheme scheme, Type connectionFactory, Type gnssEngineFactory, ExtraData data)
        {
            AddScheme(scheme, new GenericSchemeEntry<ExtraData>(connectionFactory, gnssEngineFactory, data));
        }

        /// <summary>
        /// Get the factories. Connection Factory and GNSS Engine Factory
        /// </summary>
        /// <param name="connectionUri"></param>
        /// <param name="connectionFactory">connection factory</param>
        /// <param name="gnssEngineFactory">gnssengine factory</param>
        /// <param name="data"></param>
        public void Get(Uri connectionUri, out ConnectionFactoryType connectionFactory, out GNSSEngineFactoryType gnssEngineFactory, out ExtraData data)
        {
            ISchemeEntry schemeEntry = null;
            Get(connectionUri, out schemeEntry);
            // The "as" casts to the generic type parameters need the class constraints; a resolved
            // factory of another type gives null.
            connectionFactory = this.Container.Resolve(schemeEntry.ConnectionFactoryType) as ConnectionFactoryType;
            gnssEngineFactory = this.Container.Resolve(schemeEntry.GNSSEngineFactoryType) as GNSSEngineFactoryType;
            // Entries of any other type added through the base AddScheme fail this cast. The
            // factories are already resolved before this check, so a failing lookup has still run
            // both container resolutions.
            var entry = schemeEntry as GenericSchemeEntry<ExtraData>;
            if (entry == null)
                throw new InvalidOperationException("No scheme entry. Please register scheme first!");
            data = entry.Data;
        }
    }

}
