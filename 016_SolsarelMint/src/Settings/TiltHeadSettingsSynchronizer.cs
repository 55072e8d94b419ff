/*
 * Copies the tilt head controller's TiltHeadConfig into TiltHeadSettings.Config once at
 * construction and again on every later change, until disposed. The controller is only read, never
 * written, so data flows from controller to settings only.
 */
using System;
using System.Reactive.Disposables;
using System.Reactive.Linq;
using Solsarel.Cnc.Machine.Attachments;
using Solsarel.Core;
using Solsarel.Core.Reactive;
using ReactiveUI;

namespace Solsarel.Mint.Settings
{
    public class TiltHeadSettingsSynchronizer : ReactiveObject, IDisposable
    {
        bool disposed_;

        IDisposable cleanup_;
        ISchedulerProvider schedulerProvider_;
        TiltHeadController tiltHeadController_;
        TiltHeadSettings settings_;

        public TiltHeadSettingsSynchronizer(ISchedulerProvider schedulerProvider,
            TiltHeadController tiltHeadController,
            TiltHeadSettings settings)
        {
            schedulerProvider_ = schedulerProvider ?? throw new ArgumentNullException(nameof(schedulerProvider));
            tiltHeadController_ = tiltHeadController ?? throw new ArgumentNullException(nameof(tiltHeadController));

            // Arguments are validated before subscribing, so a null one throws and leaves no
            // subscription behind.
            settings_ = settings ?? throw new ArgumentNullException(nameof(settings));

            // Sync the settings
            cleanup_ = this.WhenAnyValue(x => x.tiltHeadController_.TiltHeadConfig)
                .ObserveOn(schedulerProvider_.Immediate)
                .Subscribe((conf) =>
                {
                    // Runs on the provider's Immediate scheduler for the first value, which
                    // WhenAnyValue produces on subscription, and for each change after it.
                    settings_.Config = conf;
                });
        }

        public void Dispose()
        {
            Dispose(true);
            GC.SuppressFinalize(this);
        }

        /// <summary>
        /// The flag ensures cleanup_ is disposed at most once, however often Dispose is called.
        /// </summary>
        protected virtual void Dispose(bool disposing)
        {
            if (!disposed_)
            {
                if (disposing)
                {
                    cleanup_.Dispose();
                }

                disposed_ = true;
            }
        }
    }
}
