using System;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;
using System.Runtime.Remoting.Messaging;
using System.Runtime.Remoting.Proxies;

namespace GarsaRo.Tests.Chat
{
    /// <summary>
    /// Stands in for an interface the code under test calls (the phone, the region manager): each
    /// call is recorded with its arguments and answers the default of its return type.
    /// </summary>
    public class Recorder<T> : RealProxy where T : class
    {
        private readonly List<Tuple<string, object[]>> mCalls = new List<Tuple<string, object[]>>();

        public Recorder() : base(typeof(T))
        {
            Object = (T)GetTransparentProxy();
        }

        public T Object { get; private set; }

        /// <summary>The first argument of each call to the named method, in call order.</summary>
        public List<A> Args<A>(string method)
        {
            lock (mCalls)
                return mCalls.Where(c => c.Item1 == method).Select(c => (A)c.Item2[0]).ToList();
        }

        public List<object[]> Calls(string method)
        {
            lock (mCalls)
                return mCalls.Where(c => c.Item1 == method).Select(c => c.Item2).ToList();
        }

        public override IMessage Invoke(IMessage msg)
        {
            IMethodCallMessage call = (IMethodCallMessage)msg;
            lock (mCalls)
                mCalls.Add(Tuple.Create(call.MethodName, call.Args));
            Type ret = ((MethodInfo)call.MethodBase).ReturnType;
            object value = ret.IsValueType && ret != typeof(void) ? Activator.CreateInstance(ret) : null;
            return new ReturnMessage(value, null, 0, call.LogicalCallContext, call);
        }
    }
}
