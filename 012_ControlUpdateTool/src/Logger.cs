/*
 * Collects log lines in an observable list and holds a single current action message, which is
 * also exposed as a hot observable. That observable is connected in the constructor and stays live
 * until Dispose.
 */
using System;
using System.Reactive.Disposables;
using System.Reactive.Linq;
using DynamicData;
using Solsarel.Core.Reactive;
using ReactiveUI;

namespace ControlUpdateTool {
    public class Logger : ReactiveObject, IDisposable {
        // MEMBERS
        private readonly ISchedulerProvider schedulerProvider_;
        private readonly IDisposable cleanup_;

        private readonly SourceList<string> logMessages_ = new SourceList<string>();
        private string actionMessage_;

        private bool disposed_;

        public Logger(ISchedulerProvider schedulerProvider) {
            schedulerProvider_ =
                schedulerProvider ?? throw new ArgumentNullException(nameof(schedulerProvider));

            // Publish with an initial value replays the latest message to each new subscriber, so
            // a view that subscribes late still sees the current status. The Connect call below
            // starts the shared subscription.
            var logChanges = this.WhenAnyValue(x => x.ActionMessage)
                .ObserveOn(schedulerProvider_.Immediate)
                .StartWith(ActionMessage)
                .Publish(ActionMessage);

            ActionMessageObs = logChanges;

            var cleanup = new CompositeDisposable();
            cleanup.Add(logChanges.Connect());

            cleanup_ = cleanup;
        }

        /// <summary>
        /// The list is exposed read-only; only AddLogMessage appends to it.
        /// </summary>
        public IObservableList<string> LogMessages {
            get { return logMessages_; }
        }

        public string ActionMessage {
            get { return actionMessage_; }
            // RaiseAndSetIfChanged skips the notification when the same text is assigned again.
            private set { this.RaiseAndSetIfChanged(ref actionMessage_, value); }
        }

        public IObservable<string> ActionMessageObs { get; }

        public void AddLogMessage(string message) {
            logMessages_.Add(message);
        }

        public void AssignActionMessage(string message) {
            ActionMessage = message;
        }

        public void Dispose() {
            Dispose(true);
            GC.SuppressFinalize(this);
        }

        protected virtual void Dispose(bool disposing) {
            if (!disposed_) {
                if (disposing) {
                    cleanup_.Dispose();
                }

                disposed_ = true;
            }
        }
    }
}
