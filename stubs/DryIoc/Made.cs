// Stand-in for DryIoc's Made, Parameters, Arg and Setup (not served), written from their callers
// in DorreNex's CompositionRoot: how a registration builds its instance, either through a factory
// expression whose Arg.Of<T> calls are resolved from the container, or through the implementation's
// public constructor with the most parameters, some of them chosen by parameter rules.
using System;
using System.Collections.Generic;
using System.Linq;
using System.Linq.Expressions;
using System.Reflection;

namespace DryIoc
{
    /// <summary>Passed to a parameter rule; no rule in the tree reads anything from it.</summary>
    public sealed class Request
    {
    }

    public sealed class ParameterSelector
    {
        internal ParameterSelector(IReadOnlyList<(Type Type, Func<Request, IContainer, object> Value)> rules)
        {
            Rules = rules;
        }

        /// <summary>The rules in order; a later rule for the same parameter overrides an earlier one.</summary>
        internal IReadOnlyList<(Type Type, Func<Request, IContainer, object> Value)> Rules { get; }

        /// <summary>Parameters of type T get the custom value.</summary>
        public ParameterSelector Type<T>(Func<Request, T> getCustomValue)
        {
            return With(typeof(T), (request, _) => getCustomValue(request));
        }

        /// <summary>Parameters of type T are resolved under the service key.</summary>
        public ParameterSelector Type<T>(object serviceKey = null, IfUnresolved ifUnresolved = IfUnresolved.Throw)
        {
            return With(typeof(T), (_, container) => container.Resolve(typeof(T), serviceKey, ifUnresolved));
        }

        private ParameterSelector With(Type type, Func<Request, IContainer, object> value)
        {
            return new ParameterSelector(Rules.Append((type, value)).ToList());
        }
    }

    public static class Parameters
    {
        public static ParameterSelector Of { get; } = new ParameterSelector(new List<(Type, Func<Request, IContainer, object>)>());

        /// <summary>The rules of both; those of other win.</summary>
        public static ParameterSelector OverrideWith(this ParameterSelector source, ParameterSelector other)
        {
            return new ParameterSelector(source.Rules.Concat(other.Rules).ToList());
        }
    }

    public class Made
    {
        private Made(Func<IContainer, object> factoryMethod, ParameterSelector parameters)
        {
            FactoryMethod = factoryMethod;
            Parameters = parameters;
        }

        internal Func<IContainer, object> FactoryMethod { get; }

        internal ParameterSelector Parameters { get; }

        public static implicit operator Made(ParameterSelector parameters)
        {
            return new Made(null, parameters);
        }

        /// <summary>The instance is made by the expression, with each Arg.Of&lt;T&gt;(key) resolved from the container.</summary>
        public static Made Of<T>(Expression<Func<T>> factoryMethod)
        {
            var container = Expression.Parameter(typeof(IContainer), "container");
            var body = new ArgResolver(container).Visit(factoryMethod.Body);
            return new Made(Expression.Lambda<Func<IContainer, object>>(Expression.Convert(body, typeof(object)), container).Compile(), null);
        }

        /// <summary>Builds the implementation through its public constructor with the most parameters.</summary>
        internal static Func<IContainer, object> Constructor(Type implementationType, ParameterSelector parameters)
        {
            var constructor = implementationType.GetConstructors().OrderByDescending(c => c.GetParameters().Length).FirstOrDefault()
                ?? throw new ContainerException("No public constructor in " + implementationType);
            var request = new Request();
            return container =>
            {
                var args = constructor.GetParameters().Select(p => GetArgument(p, parameters, request, container)).ToArray();
                try
                {
                    return constructor.Invoke(args);
                }
                catch (TargetInvocationException e)
                {
                    throw new ContainerException("Constructor of " + implementationType + " failed: " + e.InnerException?.Message, e.InnerException);
                }
            };
        }

        private static object GetArgument(ParameterInfo parameter, ParameterSelector parameters, Request request, IContainer container)
        {
            var rule = parameters.Rules.LastOrDefault(r => parameter.ParameterType.IsAssignableFrom(r.Type));
            if (rule.Value != null)
            {
                return rule.Value(request, container);
            }

            // An optional parameter takes its default value when its service is not registered.
            var ifUnresolved = parameter.HasDefaultValue ? IfUnresolved.ReturnDefault : IfUnresolved.Throw;
            return container.Resolve(parameter.ParameterType, null, ifUnresolved) ?? (parameter.HasDefaultValue ? parameter.DefaultValue : null);
        }

        private sealed class ArgResolver : ExpressionVisitor
        {
            private readonly ParameterExpression _container;

            public ArgResolver(ParameterExpression container)
            {
                _container = container;
            }

            protected override Expression VisitMethodCall(MethodCallExpression node)
            {
                if (node.Method.DeclaringType != typeof(Arg))
                {
                    return base.VisitMethodCall(node);
                }

                var type = node.Method.GetGenericArguments()[0];
                var key = node.Arguments.Count == 0 ? (Expression)Expression.Constant(null) : Expression.Convert(node.Arguments[0], typeof(object));
                var resolve = Expression.Call(_container, typeof(IContainer).GetMethod(nameof(IContainer.Resolve)),
                    Expression.Constant(type), key, Expression.Constant(IfUnresolved.Throw));
                return Expression.Convert(resolve, type);
            }
        }
    }

    /// <summary>Marks, inside a Made.Of expression, an argument resolved from the container.</summary>
    public static class Arg
    {
        public static T Of<T>()
        {
            throw new InvalidOperationException("Arg.Of is only meant inside Made.Of");
        }

        public static T Of<T>(object serviceKey)
        {
            throw new InvalidOperationException("Arg.Of is only meant inside Made.Of");
        }
    }

    public sealed class Setup
    {
        private Setup(bool allowDisposableTransient)
        {
            AllowDisposableTransient = allowDisposableTransient;
        }

        /// <summary>A transient IDisposable may be registered; whoever resolves it disposes it.</summary>
        public bool AllowDisposableTransient { get; }

        public static Setup With(bool allowDisposableTransient = false)
        {
            return new Setup(allowDisposableTransient);
        }
    }
}
