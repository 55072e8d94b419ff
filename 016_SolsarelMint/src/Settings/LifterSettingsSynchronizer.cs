/*
 * Mirrors the machine's lifter cache into LifterSettings.Lifters. DynamicData's Connect delivers
 * the current lifters as the first change set and later edits after it. Each set is passed to
 * SettingsCollectionSync.ApplyCacheChanges, and whatever collection that returns becomes the
 * settings' Lifters. Disposing ends the subscription and with it the updates.
 */
using System;
using System.Reactive.Disposables;
using System.Reactive.Linq;
using Solsarel.Cnc.Machine.Lifter;
using Solsarel.Core;
using Solsarel.Core.Reactive;
using ReactiveUI;
using DynamicData;
using DynamicData.Binding;

namespace Solsarel.Mint.Settings
{
    public class LifterSettingsSynchronizer : ReactiveObject, IDisposable
    {
        bool disposed_;

        IDisposable cleanup_;
        ISchedulerProvider schedulerProvider_;
        IObservableCache<LifterConfig, int> machineLifters_;
        LifterSettings settings_;

        public LifterSettingsSynchronizer(ISchedulerProvider schedulerProvider,
            IObservableCache<LifterConfig, int> machineLifters,
            LifterSettings settings)
        {
            schedulerProvider_ = schedulerProvider ?? throw new ArgumentNullException(nameof(schedulerProvider));
            machineLifters_ = machineLifters ?? throw new ArgumentNullException(nameof(machineLifters));

            settings_ = settings ?? throw new ArgumentNullException(nameof(settings));

            cleanup_ = machineLifters_.Connect()
                .ObserveOn(schedulerProvider_.Immediate)
                .Subscribe((changes) =>
                {
                    // Items are matched by lifter.Index.Value, which has the same int key type as
                    // the cache. Assigning the result goes through the Lifters setter, which moves
                    // its CollectionChanged handler if a different collection instance comes back.
                    settings_.Lifters = SettingsCollectionSync.ApplyCacheChanges(
                        settings_.Lifters,
                        changes,
                        lifter => lifter.Index.Value
                    );
                });
        }


        public void Dispose()
        {
            Dispose(true);
            GC.SuppressFinalize(this);
        }

        /// <summary>
        /// Only the first disposing call ends the cache subscription; later calls find disposed_
        /// set and do nothing.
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
