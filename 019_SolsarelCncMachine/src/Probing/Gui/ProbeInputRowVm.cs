/*
 * Presents one probe input as a UI row: a fixed title, status text, an icon key, a button caption
 * and a highlight flag, all derived from the input's current value and override state, plus a
 * command that flips the override. The constructor subscribes to both input streams and recomputes
 * all four display values on the dispatcher when either emits. It also computes them once
 * directly, so bindings have values before the first tick. Disposal releases the command and the
 * subscription through one composite.
 */
using System;
using System.Reactive.Disposables;
using System.Reactive.Linq;
using Solsarel.Core.Reactive;
using ReactiveUI;

namespace Solsarel.Cnc.Machine.Probing.Gui
{
    public class ProbeInputRowVm :
        ReactiveObject, IDisposable
    {
        private readonly ProbeBinding binding_;

        private bool disposed_;
        private string statusText_;
        private string statusIconKey_;
        private string buttonText_;
        private bool highlight_;

        public ProbeInputRowVm(ISchedulerProvider schedulerProvider, ProbeBinding binding)
        {
            if (schedulerProvider == null)
            {
                throw new ArgumentNullException(nameof(schedulerProvider));
            }

            binding_ = binding ?? throw new ArgumentNullException(nameof(binding));

            Title = binding_.DisplayName;
            // The lambda reads OverrideActive when it runs, so each invocation inverts the input's
            // state at that moment.
            ToggleOverride = ReactiveCommand.Create(
                () => binding_.Input.SetOverride(!binding_.Input.OverrideActive));
            ToggleOverride.DisposeWith(cleanup_);

            // The emitted values are ignored because UpdateState rereads both properties, which
            // lets two streams with different meanings share one trigger; StartWith adds one
            // refresh queued on the dispatcher.
            binding_.Input.ValueObs
                .Merge(binding_.Input.OverrideActiveObs)
                .StartWith(false)
                .ObserveOn(schedulerProvider.Dispatcher)
                .Subscribe(_ => UpdateState())
                .DisposeWith(cleanup_);

            UpdateState();
        }

        public string Title { get; }
        public ReactiveCommand<System.Reactive.Unit, System.Reactive.Unit> ToggleOverride { get; }

        public string StatusText
        {
            get { return statusText_; }
            private set { this.RaiseAndSetIfChanged(ref statusText_, value); }
        }

        public string StatusIconKey
        {
            get { return statusIconKey_; }
            private set { this.RaiseAndSetIfChanged(ref statusIconKey_, value); }
        }

        public string ButtonText
        {
            get { return buttonText_; }
            private set { this.RaiseAndSetIfChanged(ref buttonText_, value); }
        }

        public bool Highlight
        {
            get { return highlight_; }
            private set { this.RaiseAndSetIfChanged(ref highlight_, value); }
        }

        /// <summary>
        /// This is a field initializer, so the composite exists before the constructor body adds to
        /// it, even though it is declared below the constructor.
        /// </summary>
        private readonly CompositeDisposable cleanup_ = new CompositeDisposable();

        private void UpdateState()
        {
            bool tripped = binding_.Input.Value;
            bool overridden = binding_.Input.OverrideActive;

            StatusText = tripped ? "Tripped" : "Clear";
            StatusIconKey = GetInputIconKey(tripped, overridden);
            ButtonText = overridden ? "Release" : "Override";
            Highlight = tripped || overridden;
        }

        /// <summary>
        /// An overridden input uses the CloseCircle icons and a normal one the CheckBoxBlankCircle
        /// icons; tripped picks the filled form and clear the outline, e.g. overridden and clear
        /// gives CloseCircleOutline.
        /// </summary>
        private static string GetInputIconKey(bool tripped, bool overridden)
        {
            if (overridden)
            {
                return tripped ? "CloseCircle" : "CloseCircleOutline";
            }

            return tripped ? "CheckBoxBlankCircle" : "CheckBoxBlankCircleOutline";
        }

        public void Dispose()
        {
            Dispose(true);
            GC.SuppressFinalize(this);
        }

        protected virtual void Dispose(bool disposing)
        {
            // Repeated calls return here, so the composite is disposed at most once.
            if (disposed_)
            {
                return;
            }

            if (disposing)
            {
                cleanup_.Dispose();
            }

            disposed_ = true;
        }
    }
}
