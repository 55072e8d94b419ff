using System;

namespace Solsarel.Core.Factory
{
    /// <summary>
    /// Creates objects of <typeparamref name="TResult"/> from arguments; the argument type
    /// usually names the concrete type wanted (<see cref="IGenericFactoryTypeArgs"/>).
    /// </summary>
    public interface IFactory<out TResult, in TArgs>
    {
        TResult Create(TArgs args);

        /// <summary>The concrete type the factory builds for the requested type.</summary>
        Type GetRegisteredReturnType(Type type);
    }
}
