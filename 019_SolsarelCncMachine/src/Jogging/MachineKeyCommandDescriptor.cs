/*
 * Describes one machine command that can be triggered from the keyboard: its id, display name,
 * risk class, whether it needs a protected chord, and the action to run. It also defines how the
 * command's enabled state, disabled reason and feedback text are obtained. The enabled state comes
 * from a callback when one is given; otherwise it comes from a cached flag that starts at
 * initialEnabled and follows the supplied observable. Disposing ends that observable subscription.
 */
using System;
using System.Reactive.Linq;

namespace Solsarel.Cnc.Machine.Jogging
{
    public class MachineKeyCommandDescriptor : IDisposable
    {
        private readonly IDisposable enabledSubscription_;
        private readonly Func<bool> enabled_;
        private readonly Func<string> disabledReason_;
        private readonly Func<string> feedbackText_;
        private bool disposed_;
        private bool enabledValue_;

        public string Id { get; }
        public string DisplayName { get; }
        public MachineKeyCommandRisk Risk { get; }
        public bool RequiresProtectedChord { get; }
        public Action Execute { get; }
        public IObservable<bool> EnabledObs { get; }
        /// <summary>
        /// The callback takes priority. EnabledObs is exposed separately and is not consulted here,
        /// so when both are supplied the two can disagree.
        /// </summary>
        public bool Enabled => enabled_?.Invoke() ?? enabledValue_;
        public string DisabledReason => disabledReason_?.Invoke() ?? "Command is disabled";
        public string FeedbackText => feedbackText_?.Invoke() ?? DisplayName;

        public MachineKeyCommandDescriptor(
            string id,
            string displayName,
            MachineKeyCommandRisk risk,
            bool requiresProtectedChord,
            Action execute = null,
            IObservable<bool> enabledObs = null,
            Func<bool> enabled = null,
            Func<string> disabledReason = null,
            Func<string> feedbackText = null,
            bool initialEnabled = true)
        {
            if (string.IsNullOrWhiteSpace(id))
            {
                throw new ArgumentException("Command id is required.", nameof(id));
            }

            Id = id;
            // A blank display name falls back to the id, which the check above guarantees is not
            // blank.
            DisplayName = string.IsNullOrWhiteSpace(displayName) ? id : displayName;
            Risk = risk;
            RequiresProtectedChord = requiresProtectedChord;
            Execute = execute;
            enabled_ = enabled;
            disabledReason_ = disabledReason;
            feedbackText_ = feedbackText;
            enabledValue_ = initialEnabled;
            // Without an observable, subscribers get a single value equal to initialEnabled.
            EnabledObs = enabledObs ?? Observable.Return(initialEnabled);
            // The subscription is made only when there is no callback, because a callback would
            // override the cached value anyway.
            if (enabled == null && enabledObs != null)
            {
                enabledSubscription_ = enabledObs.Subscribe(value => enabledValue_ = value);
            }
        }

        public override string ToString() => DisplayName;

        public void Dispose()
        {
            Dispose(true);
            GC.SuppressFinalize(this);
        }

        protected virtual void Dispose(bool disposing)
        {
            // Repeat calls do nothing.
            if (disposed_)
            {
                return;
            }

            if (disposing)
            {
                enabledSubscription_?.Dispose();
            }

            disposed_ = true;
        }
    }
}
