/*
 * Shows startup progress while a launcher is found, started and its required services come up. A
 * 50 ms dispatcher interval drives a two-phase state machine. Until launcher_ is set, it takes the
 * first launcher from the service. After that, each tick starts it once, updates Progress and
 * decides whether to close. Close becomes true when every service is ready or the launched process
 * has ended with a non-zero return code.
 */
using Bellefen.Core;
using Bellefen.Service;
using Solsarel.Core.Gui;
using ReactiveUI;
using Solsarel.Core.Reactive;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Reactive;
using System.Reactive.Disposables;
using System.Reactive.Linq;
using Solsarel.Core.Translation;

namespace Solsarel.Cnc.Machine.Launching.Gui
{
    public class MachineStartingVm : VmBase
    {
        private readonly IEnumerable<IService> requiredServices_;
        private readonly ILauncherService launcherService_;

        private Launcher launcher_;
        /// <summary>
        /// Guards StartLauncher so it is called at most once. It also marks that this view model,
        /// not someone else, started the process.
        /// </summary>
        private bool launched_;
        private bool close_;
        private string loadingMessage_ = string.Empty;
        private int progress_;

        public bool Close
        {
            get => close_;
            private set => this.RaiseAndSetIfChanged(ref close_, value);
        }

        public ReactiveCommand<Unit, Unit> SelectMachine { get; }

        public ReactiveCommand<Unit, Unit> Cancel { get; }

        public string LoadingMessage
        {
            get => loadingMessage_;
            set => this.RaiseAndSetIfChanged(ref loadingMessage_, value);
        }

        public string Image { get; private set; }

        public int Progress
        {
            get => progress_;
            set => this.RaiseAndSetIfChanged(ref progress_, value);
        }

        public bool AllServicesReady { get; private set; }

        public MachineStartingVm(
            ISchedulerProvider schedulerProvider,
            ITranslationProvider translator,
            ILauncherService launcherService,
            IEnumerable<IService> services,
            string splashPath)
            : base(schedulerProvider, translator)
        {
            this.launcherService_ = launcherService ?? throw new ArgumentNullException(nameof(launcherService));
            Image = splashPath;
            requiredServices_ = services;

            this.WhenActivated(disposables =>
            {
                Close = false;
                // Resetting these on each activation lets a reused view model start a fresh wait.
                this.AllServicesReady = false;
                this.RaisePropertyChanged(nameof(Image));

                var interval = Observable.Interval(TimeSpan.FromMilliseconds(50))
                    .ObserveOn(SchedulerProvider.Dispatcher)
                    .Subscribe(_ =>
                    {
                        // The launcher branch only assigns launcher_. Service polling begins on
                        // the next tick, 50 ms later.
                        if (launcher_ == null)
                        {
                            WaitForLauncher();
                        }
                        else
                        {
                            WaitForServices();
                        }
                    })
                    .DisposeWith(disposables);
            });
        }

        private void WaitForServices()
        {
            LoadingMessage = "Starting controller services...";
            var serviceCount = requiredServices_.Count();
            // A launcher that is already running is never started here, so launched_ stays false.
            // In that case the exit-code branch below can never close the window.
            if (!launcher_.Running && !launched_)
            {
                launcherService_.StartLauncher(launcher_);
                launched_ = true;
            }

            int readyCount = 0;
            foreach (var service in requiredServices_)
            {
                if (service.Ready)
                {
                    readyCount++;
                }
            }
            // The ratio is computed in double before scaling; for example 3 ready of 4 gives 0.75
            // × 100 = 75. Services are counted again on every tick, so readiness can go down as
            // well as up.
            Progress = (int)((double)readyCount / serviceCount * 100);

            AllServicesReady = (readyCount == serviceCount);
            if (AllServicesReady)
            {
                Close = true;
            }
            else if (!launcher_.Running && launched_)
            {
                if (launcher_.ReturnCode != 0)
                {
                    Close = true;
                }
            }
        }

        private void WaitForLauncher()
        {
            LoadingMessage = "Initializing controller...";
            // Stays null while the service lists no launchers, so this runs again on each tick
            // until one appears.
            launcher_ = launcherService_.Launchers.Items.FirstOrDefault();
        }
    }
}
