using System;

namespace Solsarel.Cnc.Machine.Automatic
{
    /// <summary>
    /// Run states of automatic program control; restart runs have their own starting and running
    /// states apart from a normal run.
    /// </summary>
    public enum AutoControlRunState
    {
        Idle,
        Stopping,
        Stopped,
        Starting,
        Running,
        StartingRestart,
        RunningRestart,
        CompletedIsSynchronizing,
        Paused,
        SyncIsStuck
    }

    public interface IAutoController
    {
        /// <summary>
        /// Observable enable flags let the run controls follow the state without polling; the plain
        /// properties give the latest value.
        /// </summary>
        System.IObservable<bool> RunEnabledObs { get; }


        System.IObservable<bool> StopEnabledObs { get; }

        bool StopEnabled { get; }

        System.IObservable<bool> StepEnabled { get; }

        System.IObservable<bool> PauseEnabled { get; }

        bool ControlPaused { get; }

        System.IObservable<bool> ControlPausedObs { get; }


        System.IObservable<bool> RevertControlEnabled { get; }

        Solsarel.Cnc.Interp.NcProgramRunType RunType { get; }

        System.IObservable<Solsarel.Cnc.Interp.NcProgramRunType> RunTypeObs { get; }

        AutoControlRunStateTransition ProgramRunState { get; }

        System.IObservable<AutoControlRunStateTransition> ProgramRunStateObs { get; }

        /// <summary>
        /// Starts the program at the given line number.
        /// </summary>
        void SendRun(int lineNumber);

        void SendStop();

        void SendPause();

        void SendStep();

        void RevertControlToMain();
    }
}
