using System;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;
using System.Threading.Tasks;

namespace DorreNex.Tests.Box
{
    /// <summary>
    /// A test double for the interfaces the Box classes take from other parts: members answer
    /// from the given handlers by name ("get_Mode", "SetMode") or with an empty result, and every
    /// call is recorded.
    /// </summary>
    public class Stub<T> : DispatchProxy where T : class
    {
        /// <summary>
        /// Handlers are keyed by member name, with properties under their accessor names. Overloads
        /// share one handler.
        /// </summary>
        private IReadOnlyDictionary<string, Func<object[], object>> _handlers;

        public ConcurrentQueue<(string Name, object[] Args)> Calls { get; } = new ConcurrentQueue<(string, object[])>();

        public static T Create(out Stub<T> stub, params (string Name, Func<object[], object> Handler)[] handlers)
        {
            // DispatchProxy only accepts an interface for T.
            T proxy = Create<T, Stub<T>>();
            stub = (Stub<T>)(object)proxy;
            // Two handlers with the same name make ToDictionary throw.
            stub._handlers = handlers.ToDictionary(h => h.Name, h => h.Handler);
            return proxy;
        }

        public static T Create(params (string Name, Func<object[], object> Handler)[] handlers) => Create(out _, handlers);

        protected override object Invoke(MethodInfo method, object[] args)
        {
            // The call is recorded before the handler runs, so a call whose handler throws still
            // appears in Calls.
            Calls.Enqueue((method.Name, args));
            if (_handlers.TryGetValue(method.Name, out var handler))
            {
                return handler(args);
            }

            Type type = method.ReturnType;
            if (type == typeof(Task))
            {
                return Task.CompletedTask;
            }
            // Task<T> is answered with a completed task holding default(T), which is null for
            // reference types.
            if (type.IsGenericType && type.GetGenericTypeDefinition() == typeof(Task<>))
            {
                Type result = type.GetGenericArguments()[0];
                return typeof(Task).GetMethod(nameof(Task.FromResult)).MakeGenericMethod(result)
                    .Invoke(null, new[] { result.IsValueType ? Activator.CreateInstance(result) : null });
            }
            // Void and reference return types get null; value types get their default.
            return type.IsValueType && type != typeof(void) ? Activator.CreateInstance(type) : null;
        }
    }
}
