// Small replacement for Unity Interception (Microsoft.Practices.Unity.InterceptionExtension), which
// is not available here: Intercept.ThroughProxy over an interface with a pipeline of
// IInterceptionBehavior, built on System.Runtime.Remoting.Proxies.RealProxy.
using System;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;
using System.Runtime.Remoting;
using System.Runtime.Remoting.Messaging;
using System.Runtime.Remoting.Proxies;

namespace Microsoft.Practices.Unity.InterceptionExtension
{
    /// <summary>
    /// One step of the interception pipeline.
    /// </summary>
    public interface IInterceptionBehavior
    {
        IMethodReturn Invoke(IMethodInvocation input, GetNextInterceptionBehaviorDelegate getNext);

        IEnumerable<Type> GetRequiredInterfaces();

        bool WillExecute { get; }
    }

    /// <summary>
    /// An intercepted call.
    /// </summary>
    public interface IMethodInvocation
    {
        MethodBase MethodBase { get; }

        IParameterCollection Arguments { get; }

        /// <summary>
        /// The stub's call has only these three members; Unity's IMethodInvocation also has Inputs,
        /// InvocationContext and CreateMethodReturn/CreateExceptionMethodReturn, so here a behavior
        /// that answers without getNext must build its own IMethodReturn.
        /// </summary>
        object Target { get; }
    }

    /// <summary>
    /// The arguments of an intercepted call.
    /// </summary>
    public interface IParameterCollection
    {
        int Count { get; }

        object this[int index] { get; }

        string ParameterName(int index);
    }

    /// <summary>
    /// The outcome of an intercepted call: a return value or an exception.
    /// </summary>
    public interface IMethodReturn
    {
        object ReturnValue { get; }

        /// <summary>
        /// Read-only in this stub; Unity's IMethodReturn also has Outputs and InvocationContext,
        /// and its ReturnValue and Exception can be set.
        /// </summary>
        Exception Exception { get; }
    }

    public delegate IMethodReturn InvokeInterceptionBehaviorDelegate(IMethodInvocation input, GetNextInterceptionBehaviorDelegate getNext);

    public delegate InvokeInterceptionBehaviorDelegate GetNextInterceptionBehaviorDelegate();

    /// <summary>
    /// Interception through a proxy that implements the target's interfaces.
    /// </summary>
    public class InterfaceInterceptor
    {
    }

    public static class Intercept
    {
        /// <summary>
        /// Wraps target in a proxy typed T that passes every call through the behaviors (those whose
        /// WillExecute is true, in order) and then to the target. The proxy can also be cast to the
        /// behaviors' required interfaces that the target implements.
        /// </summary>
        public static T ThroughProxy<T>(T target, InterfaceInterceptor interceptor, IEnumerable<IInterceptionBehavior> interceptionBehaviors)
            where T : class
        {
            if (target == null)
                throw new ArgumentNullException("target");
            if (!typeof(T).IsInterface)
                throw new ArgumentException("T must be an interface", "T");
            var behaviors = (interceptionBehaviors ?? Enumerable.Empty<IInterceptionBehavior>()).Where(n => n != null && n.WillExecute).ToList();
            var interfaces = new HashSet<Type> { typeof(T) };
            foreach (var behavior in behaviors)
            {
                foreach (var type in behavior.GetRequiredInterfaces() ?? Enumerable.Empty<Type>())
                    interfaces.Add(type);
            }
            // The interceptor argument is ignored and a RealProxy is always used, whereas in Unity
            // the interceptor builds the proxy.
            return (T)new InterceptingProxy(typeof(T), target, behaviors, interfaces).GetTransparentProxy();
        }

        private sealed class InterceptingProxy : RealProxy, IRemotingTypeInfo
        {
            private readonly object _target;
            private readonly IList<IInterceptionBehavior> _behaviors;
            private readonly HashSet<Type> _interfaces;

            public InterceptingProxy(Type type, object target, IList<IInterceptionBehavior> behaviors, HashSet<Type> interfaces)
                : base(type)
            {
                _target = target;
                _behaviors = behaviors;
                _interfaces = interfaces;
            }

            public string TypeName
            {
                get { return _target.GetType().FullName; }
                set { }
            }

            public bool CanCastTo(Type fromType, object o)
            {
                // A required interface counts only when the target itself implements it; in Unity
                // the proxy implements the behaviors' required interfaces even when the target
                // does not, and the behaviors answer those calls.
                if (fromType == null || !fromType.IsInstanceOfType(_target))
                    return false;
                return fromType == typeof(object) || _interfaces.Any(n => fromType.IsAssignableFrom(n));
            }

            public override IMessage Invoke(IMessage msg)
            {
                var call = (IMethodCallMessage)msg;
                var method = (MethodInfo)call.MethodBase;
                var invocation = new MethodInvocation(_target, method, call.Args);
                int index = 0;
                GetNextInterceptionBehaviorDelegate getNext = null;
                getNext = () =>
                {
                    if (index < _behaviors.Count)
                    {
                        var behavior = _behaviors[index++];
                        return behavior.Invoke;
                    }
                    return (input, next) => InvokeTarget((MethodInvocation)input);
                };
                IMethodReturn result = getNext()(invocation, getNext);
                if (result.Exception != null)
                    return new ReturnMessage(result.Exception, call);
                return new ReturnMessage(result.ReturnValue, invocation.Values, invocation.Values.Length, call.LogicalCallContext, call);
            }

            private static IMethodReturn InvokeTarget(MethodInvocation input)
            {
                try
                {
                    var value = ((MethodInfo)input.MethodBase).Invoke(input.Target, input.Values);
                    return new MethodReturn(value, null);
                }
                catch (TargetInvocationException ex)
                {
                    return new MethodReturn(null, ex.InnerException ?? ex);
                }
            }
        }

        private sealed class MethodInvocation : IMethodInvocation, IParameterCollection
        {
            private readonly ParameterInfo[] _parameters;

            public MethodInvocation(object target, MethodInfo method, object[] args)
            {
                Target = target;
                MethodBase = method;
                Values = args ?? new object[0];
                _parameters = method.GetParameters();
            }

            public object Target { get; private set; }

            public MethodBase MethodBase { get; private set; }

            public object[] Values { get; private set; }

            public IParameterCollection Arguments
            {
                get { return this; }
            }

            public int Count
            {
                get { return Values.Length; }
            }

            public object this[int index]
            {
                get { return Values[index]; }
            }

            public string ParameterName(int index)
            {
                return _parameters[index].Name;
            }
        }

        private sealed class MethodReturn : IMethodReturn
        {
            public MethodReturn(object returnValue, Exception exception)
            {
                ReturnValue = returnValue;
                Exception = exception;
            }

            public object ReturnValue { get; private set; }

            public Exception Exception { get; private set; }
        }
    }
}
