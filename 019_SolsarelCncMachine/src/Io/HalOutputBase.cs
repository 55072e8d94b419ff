/*
 * Base for HAL outputs that holds the pin, an Enabled flag gating writes in subclasses, a
 * published stream of that flag seeded with its current value, and a Cleanup collection released
 * once by Dispose.
 */
using System;
using System.Reactive.Concurrency;
using System.Reactive.Disposables;
using System.Reactive.Linq;

using Bellefen.Core;

namespace Solsarel.Cnc.Machine.Io
{
    public class HalOutputBase : IDisposable
    {
        public HalOutputBase(HalPin outputPin)
        {
            OutputPin = outputPin ?? 
                throw new ArgumentNullException(nameof(outputPin));

            var enabledObs = 
                Observable.FromEventPattern(
                    h => EnabledChanged += h,
                    h => EnabledChanged -= h)
                .ObserveOn(Scheduler.Immediate)
                .Select(_ => Enabled);

            var publishedEnabledObs = enabledObs.Publish(Enabled);
            EnabledObs = publishedEnabledObs;

            Cleanup.Add(publishedEnabledObs.Connect());
        }

        public void Dispose()
        {
            Dispose(true);
            GC.SuppressFinalize(this);
        }

        protected virtual void Dispose(bool disposing)
        {
            if (!disposed_)
            {
                if (disposing)
                {
                    Cleanup.Dispose();
                }

                disposed_ = true;
            }
        }

        protected CompositeDisposable Cleanup { get; } = 
            new CompositeDisposable();

        protected HalPin OutputPin { get; }

        public IObservable<bool> EnabledObs { get; }

        /// <summary>
        /// Sets the flag before raising the event so the stream reads the new value; the event
        /// fires even when the value is unchanged.
        /// </summary>
        public void SetEnabled(bool enabled)
        {
            Enabled = enabled;
            EnabledChanged?.Invoke(this, null);
        }

        public string HalName => OutputPin.HalName;

        /// <summary>
        /// Outputs start enabled, so writes take effect until SetEnabled(false).
        /// </summary>
        public bool Enabled { get; private set; } = true;

        private event EventHandler EnabledChanged;

        private bool disposed_;
    }
}
