/*
 * Feeds ToolChangerSettings.Config from the tool changer controller's Config. The current value is
 * copied when the object is built, and each new value after that, until Dispose ends the
 * subscription held in cleanup_. Nothing flows back from the settings to the controller.
 */
using System;
using System.Reactive.Disposables;
using System.Reactive.Linq;
using Solsarel.Cnc.Machine.Tooling;
using Solsarel.Core;
using Solsarel.Core.Reactive;
using ReactiveUI;

namespace Solsarel.Mint.Settings
{
    public class ToolChangerSettingsSynchronizer : ReactiveObject, IDisposable
    {
        bool disposed_;

        IDisposable cleanup_;
        ISchedulerProvider schedulerProvider_;
        ToolChangerController toolChangerController_;
        ToolChangerSettings settings_;

        public ToolChangerSettingsSynchronizer(ISchedulerProvider schedulerProvider,
            ToolChangerController toolChangerController,
            ToolChangerSettings settings)
        {
            schedulerProvider_ = schedulerProvider ?? throw new ArgumentNullException(nameof(schedulerProvider));
            toolChangerController_ = toolChangerController ?? throw new ArgumentNullException(nameof(toolChangerController));

            settings_ = settings ?? throw new ArgumentNullException(nameof(settings));

            // Sync the settings
            cleanup_ = this.WhenAnyValue(x => x.toolChangerController_.Config)
                .ObserveOn(schedulerProvider_.Immediate)
                .Subscribe((conf) =>
                {
                    // Because WhenAnyValue emits immediately, settings_.Config matches the
                    // controller before the constructor returns. Assigning an equal value raises
                    // no notification through RaiseAndSetIfChanged.
                    settings_.Config = conf;
                });
        }

        public void Dispose()
        {
            Dispose(true);
            GC.SuppressFinalize(this);
        }

        /// <summary>
        /// After the first call disposed_ stays true, so further calls neither dispose cleanup_
        /// again nor throw.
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
