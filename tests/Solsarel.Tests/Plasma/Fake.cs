using System;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;

namespace Solsarel.Tests.Plasma
{
    /// <summary>
    /// A test stand-in for an interface: the named members (properties by name, methods by name)
    /// answer the given values, every other member its type's default.
    /// </summary>
    public class Fake<T> : DispatchProxy where T : class
    {
        private Dictionary<string, object> values_;

        public static T Of(params (string Member, object Value)[] values)
        {
            T proxy = Create<T, Fake<T>>();
            ((Fake<T>)(object)proxy).values_ = values.ToDictionary(v => v.Member, v => v.Value);
            return proxy;
        }

        protected override object Invoke(MethodInfo method, object[] args)
        {
            if (values_.TryGetValue(method.Name.StartsWith("get_") ? method.Name.Substring(4) : method.Name, out var value))
                return value;
            return method.ReturnType.IsValueType && method.ReturnType != typeof(void) ? Activator.CreateInstance(method.ReturnType) : null;
        }
    }
}
