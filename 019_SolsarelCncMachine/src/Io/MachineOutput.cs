using System;

namespace Solsarel.Cnc.Machine.Io
{
    public interface IMachineOutput<T>
    {
        T Value { get; }

        IObservable<T> ValueObs { get; }

        void SetValue(T value);

        bool Enabled { get; }

        IObservable<bool> EnabledObs { get; }

        void SetEnabled(bool enabled);
    }

    /// <summary>
    /// TimeoutSeconds limits how long the output stays set.
    /// </summary>
    public interface ITimeLimitedMachineOutput<T> : IMachineOutput<T>
    {
        double TimeoutSeconds { get; set; }
    }
}
