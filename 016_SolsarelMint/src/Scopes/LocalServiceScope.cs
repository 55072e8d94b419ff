/*
 * Keeps at most one object per exact Type key. Registering a key twice throws, and a lookup by
 * exact type returns null when the key is absent. A second query returns every stored value whose
 * runtime type is assignable to the requested type.
 */
using System;
using System.Collections.Generic;
using System.Linq;

namespace Solsarel.Mint.Scopes
{
    public class LocalServiceScope
    {
        private Dictionary<Type, object> scopeObjects_ = new Dictionary<Type, object>();

        public LocalServiceScope()
        {
        }

        public void RegisterScopeObject(Type t, object scopeObject)
        {
            scopeObjects_.Add(t, scopeObject);
        }

        public T GetScopeObject<T>() where T : class
        {
            if (scopeObjects_.ContainsKey(typeof(T)))
            {
                // The as cast yields null when the stored object is not a T, because
                // RegisterScopeObject does not check that the object matches its key.
                return scopeObjects_[typeof(T)] as T;
            }
            return null;
        }

        public IEnumerable<T> GetAllScopeObjects<T>() where T : class
        {
            return scopeObjects_
                .Where(x => typeof(T).IsAssignableFrom(x.Value.GetType()))
                .Select(x => x.Value as T);
        }
    }
}
