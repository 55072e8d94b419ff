using System;
using System.Collections.Generic;
using System.Threading.Tasks;
using Solsarel.Cnc.Interp;
using Solsarel.Cnc.Machine.Io;

namespace Solsarel.Cnc.Machine.Automatic
{
    /// <summary>
    /// Gives a machine-specific implementation a chance to reject a pending automatic run.
    /// </summary>
    public interface IAutoRunLifecycleHandler
    {
        /// <summary>
        /// Prepares a pending automatic run.
        /// </summary>
        /// <param name="context">Current TP Shadow run context; should be ignored by adapters unrelated to TP Shadow.</param>
        /// <returns>True to allow the run; false to reject it before command execution starts.</returns>
        Task<bool> PrepareRunAsync(TpShadowRunContext context);

        /// <summary>
        /// Allows a prepared handler to clean up after RS274NGC rejects a pending run before starting it.
        /// </summary>
        Task RunStartFailedAsync();

        /// <summary>
        /// Allows a prepared handler to clean up after a run finishes or aborts.
        /// </summary>
        Task RunFinishedAsync();
    }

    /// <summary>
    /// Cycle times are in seconds, as doubles; the last cycle time stays available while a new
    /// cycle is counting.
    /// </summary>
    public interface ICycleTimeProvider
    {
        IObservable<double> CycleTimeSecondsObs { get; }

        IObservable<double> LastCycleTimeSecondsObs { get; }

        double CycleTimeSeconds { get; }

        double LastCycleTimeSeconds { get; }
    }

    public interface ILastExecutedProvider
    {
        Interp.NcLastExecutedInfo LastExecuted { get; }

        IObservable<Interp.NcLastExecutedInfo> LastExecutedObs { get; }
    }

    public interface IMachineHealthProvider
    {
        MachineHealthSnapshot Current { get; }

        IObservable<MachineHealthSnapshot> HealthObs { get; }

        IMachineInput<bool> RunBlockInput { get; }
    }

    /// <summary>
    /// Returns every issue found; an empty sequence means no issue was reported for the program.
    /// </summary>
    public interface IPreRunCheck
    {
        IEnumerable<PreRunIssue> Check(NcProgram program);
    }

    public interface IPreRunHandler
    {
        /// <summary>
        /// Returns false to keep the program from running.
        /// </summary>
        bool CheckBeforeRun(NcProgram program);
    }

    public interface IProgramManager : System.ComponentModel.INotifyPropertyChanged
    {
        event System.EventHandler NewProgramLoaded;
        /// <summary>
        /// The file contents are optional; when they are given they can stand in for reading the
        /// local path again, and progress is reported as an integer.
        /// </summary>
        Task OpenProgramAsync(string localPath, IProgress<int> progress, string[] fileContents=null);
        void CloseProgram();
        void Reinit();
        int ActiveLineNumber { get; }
        /// <summary>
        /// Settable so the operator can pick a line apart from the line the control reports as
        /// active.
        /// </summary>
        int UserSelectedLineNumber { get; set; }

        bool ProgramReady { get; }
    }
}
