// Stand-in for the TinyIoC dependency container, which no package registry serves. It holds only
// the members that the engine's SchemeFactoryMapper and the program's start call, written from those
// callers: registered instances, types registered under an interface (shared when marked
// AsSingleton), and resolution of a concrete type through its constructor's dependencies.
using System;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;

namespace TinyIoC
{
    public sealed class TinyIoCContainer
    {
        private readonly object _lock = new object();
        private readonly Dictionary<Type, object> _instances = new Dictionary<Type, object>();
        private readonly Dictionary<Type, MultiRegisterOptions> _registrations = new Dictionary<Type, MultiRegisterOptions>();

        /// <summary>
        /// Registers an instance that is handed out for its type.
        /// </summary>
        public void Register<RegisterType>(RegisterType instance) where RegisterType : class
        {
            if (instance == null)
                throw new ArgumentNullException("instance");
            lock (_lock)
                _instances[typeof(RegisterType)] = instance;
        }

        /// <summary>
        /// Registers implementation types of an interface; each must implement it and be registered once.
        /// </summary>
        public MultiRegisterOptions RegisterMultiple<RegisterType>(IEnumerable<Type> implementationTypes)
        {
            if (implementationTypes == null)
                throw new ArgumentNullException("implementationTypes");
            var options = new MultiRegisterOptions();
            lock (_lock)
            {
                foreach (var type in implementationTypes)
                {
                    if (!typeof(RegisterType).IsAssignableFrom(type))
                        throw new ArgumentException(type.FullName + " does not implement " + typeof(RegisterType).FullName);
                    if (_registrations.ContainsKey(type))
                        throw new ArgumentException(type.FullName + " is already registered");
                    _registrations.Add(type, options);
                }
            }
            return options;
        }

        /// <summary>
        /// Resolves a type: a registered instance, the shared instance of a singleton registration,
        /// or a new object built with the constructor whose parameters all resolve.
        /// </summary>
        public object Resolve(Type resolveType)
        {
            lock (_lock)
            {
                object instance;
                if (!TryResolve(resolveType, new HashSet<Type>(), out instance))
                    throw new InvalidOperationException("Unable to resolve type " + resolveType.FullName);
                return instance;
            }
        }

        private bool TryResolve(Type type, HashSet<Type> building, out object instance)
        {
            if (_instances.TryGetValue(type, out instance))
                return true;

            MultiRegisterOptions options;
            _registrations.TryGetValue(type, out options);
            if (options != null && options.Singleton && options.Instances.TryGetValue(type, out instance))
                return true;

            instance = null;
            if (type.IsAbstract || type.IsInterface || !building.Add(type))
                return false;
            try
            {
                foreach (var constructor in type.GetConstructors().OrderByDescending(c => c.GetParameters().Length))
                {
                    var parameters = constructor.GetParameters();
                    var arguments = new object[parameters.Length];
                    bool resolved = true;
                    for (int i = 0; i < parameters.Length && resolved; i++)
                        resolved = TryResolve(parameters[i].ParameterType, building, out arguments[i]);
                    if (!resolved)
                        continue;

                    try
                    {
                        instance = constructor.Invoke(arguments);
                    }
                    catch (TargetInvocationException e)
                    {
                        throw new InvalidOperationException("Unable to build type " + type.FullName, e.InnerException);
                    }
                    if (options != null && options.Singleton)
                        options.Instances[type] = instance;
                    return true;
                }
                return false;
            }
            finally
            {
                building.Remove(type);
            }
        }
    }

    public sealed class MultiRegisterOptions
    {
        internal bool Singleton { get; private set; }
        internal Dictionary<Type, object> Instances { get; private set; }

        internal MultiRegisterOptions()
        {
            Instances = new Dictionary<Type, object>();
        }

        /// <summary>
        /// Each registered type is built once and that instance handed out after.
        /// </summary>
        public MultiRegisterOptions AsSingleton()
        {
            Singleton = true;
            return this;
        }
    }
}
