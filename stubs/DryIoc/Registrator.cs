// Stand-in for DryIoc's registration and resolution calls (not served), written from their
// callers in DorreNex's CompositionRoot and DorreNex.
using System;

namespace DryIoc
{
    public static class Registrator
    {
        public static void Register<TService, TImplementation>(this IContainer container, Reuse reuse = null, Made made = null,
            Setup setup = null, object serviceKey = null)
            where TImplementation : TService
        {
            Register(container, typeof(TService), typeof(TImplementation), reuse, made, setup, serviceKey);
        }

        public static void Register<TService>(this IContainer container, Reuse reuse = null, Made made = null,
            Setup setup = null, object serviceKey = null)
        {
            Register(container, typeof(TService), typeof(TService), reuse, made, setup, serviceKey);
        }

        private static void Register(IContainer container, Type serviceType, Type implementationType, Reuse reuse, Made made,
            Setup setup, object serviceKey)
        {
            if (reuse == null && typeof(IDisposable).IsAssignableFrom(implementationType) && setup?.AllowDisposableTransient != true)
            {
                throw new ContainerException("Disposable transient " + implementationType + " needs Setup.With(allowDisposableTransient: true)");
            }

            var factory = made?.FactoryMethod ?? Made.Constructor(implementationType, made?.Parameters ?? Parameters.Of);
            container.Register(serviceType, serviceKey, factory, reuse);
        }

        /// <summary>Resolving TService (under serviceKey) gives the TRegisteredService registered under registeredServiceKey.</summary>
        public static void RegisterMapping<TService, TRegisteredService>(this IContainer container, object serviceKey = null,
            object registeredServiceKey = null)
        {
            container.Register(typeof(TService), serviceKey, c => c.Resolve(typeof(TRegisteredService), registeredServiceKey, IfUnresolved.Throw), null);
        }

        public static void UseInstance<TService>(this IContainer container, TService instance, object serviceKey = null)
        {
            container.Register(typeof(TService), serviceKey, _ => instance, null);
        }

        public static void Use<TService>(this IContainer container, TService instance)
        {
            container.UseInstance(instance);
        }

        public static TService Resolve<TService>(this IContainer container, IfUnresolved ifUnresolved = IfUnresolved.Throw)
        {
            return container.Resolve(typeof(TService), null, ifUnresolved) is TService service ? service : default;
        }

        public static TService Resolve<TService>(this IContainer container, object serviceKey, IfUnresolved ifUnresolved = IfUnresolved.Throw)
        {
            return container.Resolve(typeof(TService), serviceKey, ifUnresolved) is TService service ? service : default;
        }
    }
}
