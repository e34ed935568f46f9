/*
 * Wires a Castle Windsor container into application code and WCF services. ContainerExtensions add
 * registrations and return the same container, so calls can be chained. TheFactory keeps one
 * static container that Initialize must set before any resolve method is called, and
 * DisposeContainer clears it again. DependencyInjectionBehaviorAttribute, placed on a service
 * class, makes itself the instance provider of every endpoint in the host, so each service
 * instance is resolved from TheFactory and later released back to it.
 */
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Linq;
using System.ServiceModel;
using System.ServiceModel.Channels;
using System.ServiceModel.Description;
using System.ServiceModel.Dispatcher;
using Castle.Windsor;

namespace Zalvavia.DependencyInjection
{
    public static class ContainerExtensions
    {
        /// <summary>
        /// The singleton lifestyle makes the container hand out one shared TImpl instance for every
        /// TContract request; a null name leaves naming to Windsor.
        /// </summary>
        public static IWindsorContainer RegisterSingleton<TContract, TImpl>(this IWindsorContainer container, string name = null)
            where TContract : class
            where TImpl : TContract
        {
            var componentRegistration = Castle.MicroKernel.Registration.Component.For<TContract>().ImplementedBy<TImpl>();
            if (name != null)
                componentRegistration = componentRegistration.Named(name);

            container.Register(componentRegistration.LifeStyle.Singleton);
            return container;
        }

        /// <summary>
        /// Registers TImpl as its own service, so it can only be resolved by its concrete type,
        /// with a new instance per resolve.
        /// </summary>
        public static IWindsorContainer RegisterTransient<TImpl>(this IWindsorContainer container, string name = null)
            where TImpl : class
        {
            var componentRegistration = Castle.MicroKernel.Registration.Component.For<TImpl>();
            if (name != null)
                componentRegistration = componentRegistration.Named(name);

            container.Register(componentRegistration.LifeStyle.Transient);
            return container;
        }

        public static IWindsorContainer RegisterTransient<TContract, TImpl>(this IWindsorContainer container, string name = null)
            where TContract : class
            where TImpl : TContract
        {
            // Builds the registration through TransientComponent, so both transient paths share
            // the same naming rule.
            var componentRegistration = TransientComponent<TContract, TImpl>(name);
            container.Register(componentRegistration);
            return container;
        }

        /// <summary>
        /// Only builds the registration and does not register it, so a caller can still adjust it
        /// or pass it to Register with other registrations.
        /// </summary>
        public static Castle.MicroKernel.Registration.ComponentRegistration<TContract> TransientComponent<TContract, TImpl>(string name = null)
            where TContract : class
            where TImpl : TContract
        {
            var componentRegistration = Castle.MicroKernel.Registration.Component.For<TContract>().ImplementedBy<TImpl>();
            if (name != null)
                componentRegistration = componentRegistration.Named(name);

            return componentRegistration.LifeStyle.Transient;
        }
    }

    [AttributeUsage(AttributeTargets.Class)]
    public class DependencyInjectionBehaviorAttribute : Attribute, IServiceBehavior, IInstanceProvider
    {
        /// <summary>
        /// Not readonly because ApplyDispatchBehavior fills it in when the constructor received no
        /// type.
        /// </summary>
        private Type _serviceType;
        private readonly string _instanceName;

        public DependencyInjectionBehaviorAttribute(Type serviceType = null, string instanceName = null)
        {
            _serviceType = serviceType;
            _instanceName = instanceName;
        }

        #region IServiceBehavior implementation

        void IServiceBehavior.AddBindingParameters(ServiceDescription serviceDescription, ServiceHostBase serviceHostBase, Collection<ServiceEndpoint> endpoints, BindingParameterCollection bindingParameters)
        {
        }

        void IServiceBehavior.Validate(ServiceDescription serviceDescription, ServiceHostBase serviceHostBase)
        {
        }

        void IServiceBehavior.ApplyDispatchBehavior(ServiceDescription serviceDescription, ServiceHostBase serviceHostBase)
        {
            // With a bare [DependencyInjectionBehavior], the hosted service class itself is
            // resolved from the container.
            if (_serviceType == null)
                _serviceType = serviceDescription.ServiceType;

            // Only ChannelDispatcher instances are searched, and each of their endpoints gets this
            // same attribute as provider, so all endpoints share one _serviceType and
            // _instanceName.
            foreach (var endpointDispatcher in serviceHostBase.ChannelDispatchers.OfType<ChannelDispatcher>().SelectMany(dispatcher => dispatcher.Endpoints))
                endpointDispatcher.DispatchRuntime.InstanceProvider = this;
        }

        #endregion

        #region IInstanceProvider implementation

        object IInstanceProvider.GetInstance(InstanceContext instanceContext, Message message)
        {
            // The incoming message is ignored; both GetInstance overloads resolve in the same way.
            return TheFactory.Resolve(_serviceType, _instanceName);
        }

        object IInstanceProvider.GetInstance(InstanceContext instanceContext)
        {
            return TheFactory.Resolve(_serviceType, _instanceName);
        }

        void IInstanceProvider.ReleaseInstance(InstanceContext instanceContext, object instance)
        {
            // Handing the instance back lets Windsor end the lifetime of components it tracks,
            // such as transient ones.
            TheFactory.Release(instance);
        }

        #endregion
    }

    #region TheFactory class

    public static class TheFactory
    {
        /// <summary>
        /// Stays null until Initialize runs; while it is null, every resolve method throws
        /// InvalidOperationException.
        /// </summary>
        private static IWindsorContainer _container;

        public static void Initialize(IWindsorContainer container)
        {
            _container = container;
        }

        public static TObject Resolve<TObject>()
        {
            if (_container == null)
                throw new InvalidOperationException("The factory is not initialized.");

            return _container.Resolve<TObject>();

        }

        public static TObject TryGetInstance<TObject>()
        {
            if (_container == null)
                throw new InvalidOperationException("The factory is not initialized.");

            // Only ComponentNotFoundException is turned into the default value (null for reference
            // types); any other resolution error still propagates.
            try
            {
                return _container.Resolve<TObject>();
            }
            catch (Castle.MicroKernel.ComponentNotFoundException)
            {
                return default(TObject);
            }
        }

        public static TObject Resolve<TObject>(string instanceName)
        {
            if (_container == null)
                throw new InvalidOperationException("The factory is not initialized.");

            return _container.Resolve<TObject>(instanceName);
        }

        public static object Resolve(Type serviceType, string instanceName)
        {
            if (_container == null)
                throw new InvalidOperationException("The factory is not initialized.");

            // An empty name counts as no name, so Resolve(typeof(IFoo), "") resolves by type
            // alone, just like a null name.
            return
                !string.IsNullOrEmpty(instanceName) ?
                _container.Resolve(instanceName, serviceType) :
                _container.Resolve(serviceType);
        }

        public static IList<TObject> ResolveAll<TObject>()
        {
            if (_container == null)
                throw new InvalidOperationException("The factory is not initialized.");

            return _container.ResolveAll<TObject>();
        }

        public static void Release(object instance)
        {
            // After DisposeContainer the container has already released what it tracked.
            if (_container != null)
                _container.Release(instance);
        }

        public static void DisposeContainer()
        {
            if (_container != null)
            {
                _container.Dispose();
                // Clearing the field after disposal makes later resolves throw
                // InvalidOperationException, makes Release a no-op, and makes a second
                // DisposeContainer call do nothing.
                _container = null;
            }
        }

    }

    #endregion
}
