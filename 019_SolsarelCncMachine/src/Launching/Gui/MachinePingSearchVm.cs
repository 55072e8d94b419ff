/*
 * Shows a splash while polling a host by ICMP ping until it answers, then signals the view to
 * close. On activation it resets Close and refreshes Image. It then starts a 250 ms interval whose
 * ticks run on the dispatcher. Each tick sends one ping, and a success sets HostnamePingSuccessful
 * and Close.
 */
using Solsarel.Core.Gui;
using ReactiveUI;
using Solsarel.Core.Reactive;
using System;
using System.Net.NetworkInformation;
using System.Reactive;
using System.Reactive.Disposables;
using System.Reactive.Linq;
using Solsarel.Core.Translation;

namespace Solsarel.Cnc.Machine.Launching.Gui
{
    public class MachinePingSearchVm : VmBase
    {
        /// <summary>
        /// This is a per-attempt limit: a reply slower than this counts as a failure, and the next
        /// tick tries again.
        /// </summary>
        private const int PING_TIMEOUT_MS = 100;

        private readonly string hostname_;
        bool close_;
        private string loadingMessage_ = string.Empty;
        private bool hostnamePingSuccessful_;

        public bool Close
        {
            get => close_;
            private set => this.RaiseAndSetIfChanged(ref close_, value);
        }

        public ReactiveCommand<Unit, Unit> Cancel { get; }

        public string LoadingMessage
        {
            get => loadingMessage_;
            set => this.RaiseAndSetIfChanged(ref loadingMessage_, value);
        }

        public bool HostnamePingSuccessful
        {
            get => hostnamePingSuccessful_;
            private set => this.RaiseAndSetIfChanged(ref hostnamePingSuccessful_, value);
        }

        public string Image { get; private set; }

        public MachinePingSearchVm(
            ISchedulerProvider schedulerProvider,
            ITranslationProvider translator,
            string hostname,
            string splashPath)
            : base(schedulerProvider, translator)
        {
            Image = splashPath;
            hostname_ = hostname ?? throw new ArgumentNullException(nameof(hostname));

            this.WhenActivated(disposables =>
            {
                LoadingMessage = Translator.Translate("Searching for controller...");
                // Image is set only in the constructor and raises no change itself, so it is
                // announced here on each activation.
                this.RaisePropertyChanged(nameof(Image));
                Close = false;

                // Ping.Send is synchronous and runs on the dispatcher, so each tick can hold that
                // thread for up to the 100 ms timeout. The interval keeps firing after a success
                // until deactivation disposes it.
                Observable.Interval(TimeSpan.FromMilliseconds(250))
                    .ObserveOn(SchedulerProvider.Dispatcher)
                    .Subscribe(_ =>
                    {
                        var ping = new Ping();
                        var options = new PingOptions(64, true);
                        var reply = ping.Send(hostname_, PING_TIMEOUT_MS);

                        // Any other status leaves both flags unchanged, so the search simply
                        // retries. HostnamePingSuccessful is only ever set to true.
                        if (reply.Status == IPStatus.Success)
                        {
                            HostnamePingSuccessful = true;
                            Close = true;
                        }
                    })
                    .DisposeWith(disposables);
            });
        }
    }
}
