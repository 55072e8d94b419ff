namespace Solsarel.Cnc.Interp
{
    using System;
    using System.ComponentModel;

    /// <summary>
    /// The workspace holding the program shown and run: the active program, the block being
    /// executed, and whether a load or run holds it locked.
    /// </summary>
    public interface INcProgramWorkspace : INotifyPropertyChanged
    {
        NcProgram ActiveDocument { get; }

        NcCodeBlock ActiveBlock { get; }

        IObservable<NcCodeBlock> ActiveBlockObs { get; }

        bool Locked { get; }

        IObservable<bool> LockedObs { get; }

        string Title { get; }
    }
}
