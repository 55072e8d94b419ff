/*
 * Lets the user choose one discovered launcher instance from a live list, or cancel. While the
 * view is active, the descriptor cache filtered to the LAUNCHER type is bound to Instances on the
 * main thread. The view watches Close to know when to shut, then reads SelectedInstance, which is
 * null after a cancel.
 */
using DynamicData;
using DynamicData.Binding;
using Bellefen.Core;
using ReactiveUI;
using System;
using System.Collections.ObjectModel;
using System.Linq;
using System.Reactive.Disposables;
using System.Reactive.Linq;

namespace Solsarel.Cnc.Machine.Launching.Gui
{
    public class InstanceSelectionVm : ReactiveObject, IActivatableViewModel
    {
        private ServiceDescriptor selectedInstance_;
        private bool close_;
        private ReadOnlyObservableCollection<ServiceDescriptor> instances_;
        /// <summary>
        /// A fixed English default; it is not passed through a translator.
        /// </summary>
        private string windowTitle_ = "Select host instance...";

        public ViewModelActivator Activator { get; } = new ViewModelActivator();

        public ServiceDescriptor SelectedInstance
        {
            get => selectedInstance_;
            set => this.RaiseAndSetIfChanged(ref selectedInstance_, value);
        }

        public bool Close
        {
            get => close_;
            private set => this.RaiseAndSetIfChanged(ref close_, value);
        }

        public ReadOnlyObservableCollection<ServiceDescriptor> Instances => instances_;

        public ReactiveCommand<System.Reactive.Unit, System.Reactive.Unit> InstanceSelected { get; }

        public ReactiveCommand<System.Reactive.Unit, System.Reactive.Unit> Cancel { get; }

        public string WindowTitle
        {
            get => windowTitle_;
            set => this.RaiseAndSetIfChanged(ref windowTitle_, value);
        }

        public InstanceSelectionVm(IObservableCache<ServiceDescriptor, string> descriptors)
        {
            // OK is enabled only while an instance is selected, and it re-evaluates on every
            // change to SelectedInstance.
            var canOk = this.WhenAnyValue(x => x.SelectedInstance)
                .Select(x => x != null);

            this.InstanceSelected = ReactiveCommand.Create(() =>
             {
                 Close = true;
             }, canOk);

            // Clearing the selection before closing means a null SelectedInstance marks a cancel.
            this.Cancel = ReactiveCommand.Create(() =>
            {
                SelectedInstance = null;
                Close = true;
            });

            this.WhenActivated(disposables =>
            {
                // instances_ stays null until the first activation creates the binding. Disposing
                // the subscription on deactivation stops updates, but the collection that was
                // already bound is kept.
                descriptors
                    .Connect()
                    .Filter(svc => svc.Type.ToUpperInvariant() == "LAUNCHER")
                    .AsObservableCache()
                    .Connect()
                    .ObserveOn(RxApp.MainThreadScheduler)
                    .Bind(out instances_)
                    .Subscribe()
                    .DisposeWith(disposables);
            });
        }
    }
}
