/*
 * Copies the keyboard controller's Config into InputBindingSettings when the object is built and
 * whenever that Config changes afterwards. The constructor sets up the only subscription and
 * Dispose ends it. Nothing is written back from the settings to the controller, so the owner must
 * dispose this object to stop the updates.
 */
using System;
using System.Reactive.Disposables;
using System.Reactive.Linq;
using Solsarel.Cnc.Core.Settings;
using Solsarel.Cnc.Machine.Jogging;
using Solsarel.Core;
using Solsarel.Core.Reactive;
using ReactiveUI;

namespace Solsarel.Mint.Settings
{
    public class InputBindingSettingsSynchronizer : ReactiveObject, IDisposable
    {
        bool disposed_;

        IDisposable cleanup_;
        ISchedulerProvider schedulerProvider_;
        KeyboardController keyboardController_;
        InputBindingSettings settings_;

        public InputBindingSettingsSynchronizer(ISchedulerProvider schedulerProvider, 
            KeyboardController keyboardController, 
            InputBindingSettings settings)
        {
            schedulerProvider_ = schedulerProvider ?? throw new ArgumentNullException(nameof(schedulerProvider));
            keyboardController_ = keyboardController ?? throw new ArgumentNullException(nameof(keyboardController));
            

            // All three arguments are checked before the subscription is built, so a null argument
            // throws ArgumentNullException and no subscription is ever created.
            settings_ = settings ?? throw new ArgumentNullException(nameof(settings));

            // Sync the settings
            cleanup_ = this.WhenAnyValue(x => x.keyboardController_.Config)
                .ObserveOn(schedulerProvider_.Immediate)
                .Subscribe((conf)=>
                {
                    // WhenAnyValue emits the current Config as soon as it is subscribed. So
                    // settings_ gets the controller's value during construction, and again on each
                    // later change.
                    settings_.Config = conf;
                });
        }

        public void Dispose()
        {
            Dispose(true);
            GC.SuppressFinalize(this);
        }

        /// <summary>
        /// disposed_ makes repeated calls harmless: only the first call with disposing true ends
        /// the subscription held in cleanup_.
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
