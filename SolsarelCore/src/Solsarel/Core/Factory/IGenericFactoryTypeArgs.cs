using System;

namespace Solsarel.Core.Factory
{
    /// <summary>Factory arguments that name the type to build.</summary>
    public interface IGenericFactoryTypeArgs
    {
        Type GetFactoryType();
    }
}
