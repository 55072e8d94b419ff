using System.Collections.ObjectModel;

namespace Solsarel.Cnc.Machine.Io
{
    /// <summary>
    /// A read-only live collection, so views can watch inputs being added or removed but cannot
    /// change it.
    /// </summary>
    public interface IDigitalInputController
    {
        ReadOnlyObservableCollection<IMachineInput<bool>> Inputs { get; }
    }
}
