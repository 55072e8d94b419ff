/*
 * Keeps AxisDynamicSettings.DynamicAxes in step with an observable cache of axis configs keyed by
 * int. Each change set from the cache is applied on the immediate scheduler. Disposing the
 * synchronizer ends the subscription.
 */
using System;
using System.Reactive.Linq;
using DynamicData;
using Solsarel.Cnc.Machine.Axis;
using Solsarel.Core.Reactive;
using ReactiveUI;

namespace Solsarel.Mint.Settings
{
    public class AxisDynamicSettingsSynchronizer : ReactiveObject, IDisposable
    {
        bool disposed_;
        readonly IDisposable cleanup_;

        readonly ISchedulerProvider schedulerProvider_;
        readonly IObservableCache<AxisDynamicConfig, int> machineDynamicAxes_;

        readonly AxisDynamicSettings settings_;

        public AxisDynamicSettingsSynchronizer(
            ISchedulerProvider schedulerProvider,
            IObservableCache<AxisDynamicConfig, int> machineDynamicAxes,
            AxisDynamicSettings settings
        )
        {
            schedulerProvider_ = schedulerProvider ?? throw new ArgumentNullException(nameof(schedulerProvider));
            machineDynamicAxes_ = machineDynamicAxes ?? throw new ArgumentNullException(nameof(machineDynamicAxes));
            settings_ = settings ?? throw new ArgumentNullException(nameof(settings));

            // ApplyCacheChanges matches items by axis.Index.Value, and its result is assigned back
            // through the setter, so a returned new collection gets the CollectionChanged handler
            // moved onto it.
            cleanup_ = machineDynamicAxes_.Connect()
                .ObserveOn(schedulerProvider_.Immediate)
                .Subscribe(changes =>
                {
                    settings_.DynamicAxes = SettingsCollectionSync.ApplyCacheChanges(settings_.DynamicAxes, changes, axis => axis.Index.Value);
                });
        }

        public void Dispose()
        {
            Dispose(true);
            GC.SuppressFinalize(this);
        }

        /// <summary>
        /// The disposed_ flag makes repeated Dispose calls do nothing after the first.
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
