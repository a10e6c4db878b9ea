// Stand-in for MVVM Light's GalaSoft.MvvmLight.Ioc.SimpleIoc: a container that builds registered types through their
// constructors (injecting registered types), keeps one instance per type and serves as the CommonServiceLocator.
using System;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;
using System.Runtime.ExceptionServices;
using CommonServiceLocator;

namespace GalaSoft.MvvmLight.Ioc
{
    public class SimpleIoc : IServiceLocator
    {
        private readonly object _lock = new object();
        private readonly Dictionary<Type, Func<object>> _factories = new Dictionary<Type, Func<object>>();
        private readonly Dictionary<Type, object> _instances = new Dictionary<Type, object>();

        public static SimpleIoc Default { get; } = new SimpleIoc();

        public void Register<TClass>() where TClass : class => Register<TClass, TClass>();

        public void Register<TInterface, TClass>() where TClass : class, TInterface
        {
            Add(typeof(TInterface), () => Create(typeof(TClass)));
        }

        public void Register<TClass>(Func<TClass> factory) where TClass : class
        {
            Add(typeof(TClass), factory);
        }

        public bool ContainsCreated<TClass>()
        {
            lock (_lock)
            {
                return _instances.ContainsKey(typeof(TClass));
            }
        }

        public void Unregister<TClass>() where TClass : class
        {
            lock (_lock)
            {
                _factories.Remove(typeof(TClass));
                _instances.Remove(typeof(TClass));
            }
        }

        public TService GetInstance<TService>() => (TService)GetInstance(typeof(TService));

        public object GetInstance(Type serviceType)
        {
            lock (_lock)
            {
                if (_instances.TryGetValue(serviceType, out var instance))
                {
                    return instance;
                }

                if (!_factories.TryGetValue(serviceType, out var factory))
                {
                    throw new ActivationException("Type not registered: " + serviceType.FullName);
                }

                instance = factory();
                _instances[serviceType] = instance;
                return instance;
            }
        }

        /// <summary>
        /// Only the unkeyed instance exists in this stub, and any key throws ActivationException;
        /// MVVM Light's SimpleIoc keeps a separate instance for each key.
        /// </summary>
        public object GetInstance(Type serviceType, string key) =>
            key == null ? GetInstance(serviceType) : throw new ActivationException("Keyed instances are not supported: " + key);

        public TService GetInstance<TService>(string key) => (TService)GetInstance(typeof(TService), key);

        public IEnumerable<object> GetAllInstances(Type serviceType)
        {
            lock (_lock)
            {
                return _factories.ContainsKey(serviceType) ? new[] { GetInstance(serviceType) } : new object[0];
            }
        }

        public IEnumerable<TService> GetAllInstances<TService>() => GetAllInstances(typeof(TService)).Cast<TService>();

        public object GetService(Type serviceType)
        {
            lock (_lock)
            {
                return _factories.ContainsKey(serviceType) ? GetInstance(serviceType) : null;
            }
        }

        private void Add(Type serviceType, Func<object> factory)
        {
            lock (_lock)
            {
                // A second registration of a type keeps the first (the locator may be built more than once).
                if (!_factories.ContainsKey(serviceType))
                {
                    _factories[serviceType] = factory;
                }
            }
        }

        // Uses the public constructor with the most parameters, resolving each parameter from the container.
        private object Create(Type type)
        {
            // MVVM Light's SimpleIoc takes the constructor marked [PreferredConstructor] or else
            // the only public one, and it throws when several are public and none is marked; this
            // stub takes the longest one without that check.
            var constructor = type.GetConstructors().OrderByDescending(c => c.GetParameters().Length).FirstOrDefault()
                              ?? throw new ActivationException("No public constructor: " + type.FullName);
            var arguments = constructor.GetParameters().Select(p => GetInstance(p.ParameterType)).ToArray();
            try
            {
                return constructor.Invoke(arguments);
            }
            catch (TargetInvocationException e) when (e.InnerException != null)
            {
                ExceptionDispatchInfo.Capture(e.InnerException).Throw();
                throw;
            }
        }
    }
}
