/*
 * Declares the contract for a launcher service. Launchers are exposed as a DynamicData observable
 * cache keyed by string. Each start, kill and terminate action takes either a Launcher or an int
 * index, and failures are reported through CommandFailed.
 */
using DynamicData;
using Bellefen.Core;
using System;

namespace Bellefen.Service
{
    public interface ILauncherService : IService
    {
        #region Event
        event EventHandler<LauncherCommandErrorEventArgs> CommandFailed;
        #endregion // Event

        #region Properties
        IObservableCache<Launcher, string> Launchers { get; }
        #endregion // Properties

        #region Methods
        void StartLauncher(Launcher l);
        void StartLauncher(int index);
        void KillLauncher(Launcher l);
        void KillLauncher(int index);
        void TerminateLauncher(Launcher l);
        void TerminateLauncher(int index);
        #endregion // Methods
    }
}
