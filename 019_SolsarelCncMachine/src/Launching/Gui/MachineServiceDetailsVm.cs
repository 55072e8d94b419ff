/*
 * Presents a fixed list of services in a window that the Exit command closes by setting Close. The
 * list must be non-null and is exposed as given.
 */
using Bellefen.Service;
using ReactiveUI;
using System;
using System.Collections.Generic;
using System.Reactive.Disposables;
using System.Reactive.Linq;

namespace Solsarel.Cnc.Machine.Launching.Gui
{
    public class MachineServiceDetailsVm : ReactiveObject
    {
        private string windowTitle_ = "Active Services";
        private bool close_;

        public IEnumerable<IService> Services { get; }
        public ViewModelActivator Activator { get; }
        public ReactiveCommand<System.Reactive.Unit, System.Reactive.Unit> Exit { get; }

        public string WindowTitle
        {
            get => windowTitle_;
            set => this.RaiseAndSetIfChanged(ref windowTitle_, value);
        }

        public bool Close
        {
            get => close_;
            private set => this.RaiseAndSetIfChanged(ref close_, value);
        }

        public MachineServiceDetailsVm(IEnumerable<IService> services)
        {
            this.Services = services ?? throw new ArgumentNullException(nameof(services));
            // The activator is created here, but the class does not implement
            // IActivatableViewModel and registers no WhenActivated work.
            this.Activator = new ViewModelActivator();

            this.Exit = ReactiveCommand.Create(() =>
            {
                Close = true;
            });
        }
    }
}
