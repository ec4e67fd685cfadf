// Stand-in for the DryIoc container (not served), written from its callers in DorreNex's
// CompositionRoot and DorreNex: a small reflection container keeping one factory per
// service type and key; singletons are built once, on first resolve.
using System;
using System.Collections.Generic;
using System.Threading;

namespace DryIoc
{
    public enum IfUnresolved
    {
        Throw,
        ReturnDefault
    }

    public sealed class Reuse
    {
        /// <summary>One instance for the container's life; a null reuse means a new instance each resolve.</summary>
        public static readonly Reuse Singleton = new Reuse();

        private Reuse()
        {
        }
    }

    public class ContainerException : InvalidOperationException
    {
        public ContainerException(string message, Exception inner = null)
            : base(message, inner)
        {
        }
    }

    public interface IContainer
    {
        /// <summary>Registers the factory for the service type under the key (null: the default one).</summary>
        void Register(Type serviceType, object serviceKey, Func<IContainer, object> factory, Reuse reuse);

        object Resolve(Type serviceType, object serviceKey, IfUnresolved ifUnresolved);
    }

    public sealed class Container : IContainer
    {
        private readonly Dictionary<(Type, object), Func<object>> _factories = new Dictionary<(Type, object), Func<object>>();

        public void Register(Type serviceType, object serviceKey, Func<IContainer, object> factory, Reuse reuse)
        {
            Func<object> create = () => factory(this);
            if (reuse == Reuse.Singleton)
            {
                // A singleton that needs itself while being built makes Lazy throw instead of looping.
                var instance = new Lazy<object>(create, LazyThreadSafetyMode.ExecutionAndPublication);
                create = () => instance.Value;
            }

            lock (_factories)
            {
                _factories[(serviceType, serviceKey)] = create;
            }
        }

        public object Resolve(Type serviceType, object serviceKey, IfUnresolved ifUnresolved)
        {
            Func<object> create;
            lock (_factories)
            {
                _factories.TryGetValue((serviceType, serviceKey), out create);
            }

            if (create != null)
            {
                return create();
            }

            if (ifUnresolved == IfUnresolved.ReturnDefault)
            {
                return null;
            }

            throw new ContainerException("Unable to resolve " + serviceType + (serviceKey == null ? "" : " with key " + serviceKey));
        }
    }
}
