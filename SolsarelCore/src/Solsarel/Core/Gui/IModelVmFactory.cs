using System;

namespace Solsarel.Core.Gui
{
    /// <summary>
    /// Creates the editor view model for a model type.
    /// </summary>
    public interface IModelVmFactory<out T>
    {
        T Create(Type modelType, EditingVmCommonServices services);
    }
}
