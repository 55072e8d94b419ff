/*
 * Waits while active for a launcher service at a given controller address and signals the view to
 * close once it is found. On activation it subscribes to the descriptor cache filtered to the
 * LAUNCHER type. That type is compared in upper case, so "launcher" also matches. Each change set
 * is moved to the dispatcher, and then the first descriptor with the target IP address is looked
 * up.
 */
using DynamicData;
using Bellefen.Core;
using Solsarel.Core.Gui;
using ReactiveUI;
using Solsarel.Core.Reactive;
using System;
using System.Linq;
using System.Reactive.Disposables;
using System.Reactive.Linq;
using Solsarel.Core.Translation;

namespace Solsarel.Cnc.Machine.Launching.Gui
{
    public class InstanceSearchVm : VmBase
    {
        /// <summary>
        /// Keyed by string and filled elsewhere; this view model only reads it.
        /// </summary>
        private readonly IObservableCache<ServiceDescriptor, string> descriptors_;
        private ServiceDescriptor selectedInstance_;
        private bool close_;
        private string windowTitle_;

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

        public string WindowTitle
        {
            get => windowTitle_;
            private set => this.RaiseAndSetIfChanged(ref windowTitle_, value);
        }

        public InstanceSearchVm(
            ISchedulerProvider schedulerProvider,
            ITranslationProvider translator,
            IObservableCache<ServiceDescriptor, string> descriptors,
            string controllerAddress = null)
            : base(schedulerProvider, translator)
        {
            this.descriptors_ = descriptors ?? throw new ArgumentNullException(nameof(descriptors));
            // The address defaults to the one LaunchingSettings holds for the machine.
            var address = controllerAddress ?? new LaunchingSettings().UnicastIpAddress;
            this.WindowTitle = Translator.Translate("Searching for controller...");

            this.WhenActivated(disposables =>
            {
                this.descriptors_
                    .Connect()
                    .Filter(svc => svc.Type.ToUpperInvariant() == "LAUNCHER")
                    .AsObservableCache()
                    .Connect()
                    .ObserveOn(SchedulerProvider.Dispatcher)
                    .Subscribe(changes =>
                    {
                        // The lookup scans descriptors_.Items directly rather than the filtered
                        // set. A change set with no match sets SelectedInstance back to null.
                        // Close is never reset, though, so once true it stays true.
                        SelectedInstance = descriptors_.Items.FirstOrDefault(x => x.IPAddress == address);
                        if (SelectedInstance != null)
                        {
                            Close = true;
                        }
                    })
                    .DisposeWith(disposables);
            });
        }
    }
}
