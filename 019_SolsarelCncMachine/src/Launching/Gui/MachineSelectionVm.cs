/*
 * Lets the user choose a launcher, taken as a machine type, from the launcher service's live
 * collection, or cancel. While active, the service's Launchers cache is bound to Launchers on the
 * main thread. The view closes on Close and then reads SelectedLauncher, which is null after a
 * cancel.
 */
using DynamicData;
using DynamicData.Binding;
using Bellefen.Core;
using Bellefen.Service;
using ReactiveUI;
using System;
using System.Collections.ObjectModel;
using System.Linq;
using System.Reactive.Disposables;
using System.Reactive.Linq;

namespace Solsarel.Cnc.Machine.Launching.Gui
{
    public class MachineSelectionVm : ReactiveObject, IActivatableViewModel
    {
        private readonly ILauncherService launcherService_;
        private Launcher selectedLauncher_;
        private bool close_;
        private ReadOnlyObservableCollection<Launcher> launchers_;
        private string windowTitle_ = "Select machine type...";

        public Launcher SelectedLauncher
        {
            get => selectedLauncher_;
            set => this.RaiseAndSetIfChanged(ref selectedLauncher_, value);
        }

        public bool Close
        {
            get => close_;
            private set => this.RaiseAndSetIfChanged(ref close_, value);
        }

        public ViewModelActivator Activator { get; } = new ViewModelActivator();

        public ReactiveCommand<System.Reactive.Unit, System.Reactive.Unit> MachineSelected { get; }

        public ReactiveCommand<System.Reactive.Unit, System.Reactive.Unit> Cancel { get; }

        public ReadOnlyObservableCollection<Launcher> Launchers => launchers_;

        public string WindowTitle
        {
            get => windowTitle_;
            set => this.RaiseAndSetIfChanged(ref windowTitle_, value);
        }

        public MachineSelectionVm(ILauncherService launcherService)
        {
            this.launcherService_ = launcherService ?? throw new ArgumentNullException(nameof(launcherService));

            // MachineSelected can run only while a launcher is selected. The command watches
            // SelectedLauncher, so it re-enables as soon as a selection is made.
            var canOk = this.WhenAnyValue(x => x.SelectedLauncher)
                .Select(x => x != null);

            this.MachineSelected = ReactiveCommand.Create(() =>
            {
                Close = true;
            }, canOk);

            // Resetting the selection first lets callers treat a null SelectedLauncher after Close
            // as a cancel.
            this.Cancel = ReactiveCommand.Create(() =>
            {
                SelectedLauncher = null;
                Close = true;
            });

            this.WhenActivated(disposables =>
            {
                // launchers_ is assigned by Bind only on activation, so Launchers is null before
                // the view first activates. The subscription is torn down with the activation
                // scope.
                launcherService_.Launchers
                    .Connect()
                    .ObserveOn(RxApp.MainThreadScheduler)
                    .Bind(out launchers_)
                    .Subscribe()
                    .DisposeWith(disposables);
            });
        }
    }
}
