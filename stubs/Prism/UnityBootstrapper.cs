// Stand-in for Prism's Unity bootstrapper (Prism.Unity), which no registry here serves. The
// container and the service locator are the served Unity and CommonServiceLocator packages.
using System;
using System.Collections.Generic;
using CommonServiceLocator;
using Prism.Events;
using Unity;

namespace Prism
{
    public abstract class Bootstrapper
    {
        public abstract void Run();
    }
}

namespace Prism.Unity
{
    public class UnityBootstrapper : Bootstrapper
    {
        /// <summary>
        /// Makes a container holding one event aggregator under both its types, and points the
        /// service locator at it.
        /// </summary>
        public override void Run()
        {
            var container = new UnityContainer();
            var eventAggregator = new EventAggregator();
            container.RegisterInstance<IEventAggregator>(eventAggregator);
            container.RegisterInstance(eventAggregator);
            var locator = new UnityServiceLocatorAdapter(container);
            ServiceLocator.SetLocatorProvider(() => locator);
        }

        private class UnityServiceLocatorAdapter : ServiceLocatorImplBase
        {
            private readonly IUnityContainer _container;

            public UnityServiceLocatorAdapter(IUnityContainer container)
            {
                _container = container;
            }

            protected override object DoGetInstance(Type serviceType, string key)
            {
                return _container.Resolve(serviceType, key);
            }

            protected override IEnumerable<object> DoGetAllInstances(Type serviceType)
            {
                return _container.ResolveAll(serviceType);
            }
        }
    }
}
