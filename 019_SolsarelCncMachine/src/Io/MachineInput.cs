using System;

namespace Solsarel.Cnc.Machine.Io
{
    public interface IMachineInput<T>
    {
        T Value { get; }

        IObservable<T> ValueObs { get; }
    }

    /// <summary>
    /// While an override is active, the value reported can differ from the real input.
    /// </summary>
    public interface IMachineInputOverridable<T> : IMachineInput<T>
    {
        bool OverrideActive { get; }

        IObservable<bool> OverrideActiveObs { get; }

        void SetOverride(bool active);
    }
}
