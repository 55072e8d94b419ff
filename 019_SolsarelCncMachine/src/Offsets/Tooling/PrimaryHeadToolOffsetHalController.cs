/*
 * Publishes one tool's Z offset, scaled into machine linear units, to a HAL component, together
 * with a validity flag. The value is recomputed whenever the cached entry for that tool changes or
 * the offset controller's Initialized flag changes. Each recompute first drops the flag, so
 * readers see Z as valid only once a fresh value has been written.
 */
using System;
using System.Reactive.Disposables;
using System.Reactive.Linq;
using Solsarel.Cnc.Machine.Tooling;
using ReactiveUI;

namespace Solsarel.Cnc.Machine.Offsets.Tooling
{
    /// <summary>
    /// Publishes the active NIST toolchanger primary-head Z-position to HAL.
    /// </summary>
    public sealed class PrimaryHeadToolOffsetHalController : IDisposable
    {
        private readonly ToolOffsetController toolOffsets_;
        private readonly ToolChangerHalComponent halComponent_;
        private readonly Solsarel.Core.Units.UnitDetail machineLinearUnits_;
        private readonly int primaryHeadToolNumber_;
        private readonly CompositeDisposable cleanup_;

        public PrimaryHeadToolOffsetHalController(
            ToolOffsetController toolOffsets,
            ToolChangerHalComponent halComponent,
            Solsarel.Core.Units.UnitDetail machineLinearUnits,
            int primaryHeadToolNumber)
        {
            this.toolOffsets_ = toolOffsets ?? throw new ArgumentNullException(nameof(toolOffsets));
            this.halComponent_ = halComponent ?? throw new ArgumentNullException(nameof(halComponent));
            this.machineLinearUnits_ = machineLinearUnits ?? throw new ArgumentNullException(nameof(machineLinearUnits));
            if (primaryHeadToolNumber < 1)
            {
                throw new ArgumentOutOfRangeException(nameof(primaryHeadToolNumber));
            }

            this.primaryHeadToolNumber_ = primaryHeadToolNumber;

            // Marks Z invalid before any subscription exists, so the pin does not carry a stale
            // value while the first publish is pending.
            this.halComponent_.PrimaryHeadZValid.SetValue(false);

            // The filter limits notifications to changes for this one tool number. Every change
            // set for it triggers a full recompute.
            IDisposable offsetUpdates = this.toolOffsets_.Offsets
                .Connect(offset => offset.Index == this.primaryHeadToolNumber_)
                .Subscribe(_ => this.Publish());

            // Publishing is blocked until Initialized is true, so its transitions must also
            // trigger a recompute.
            IDisposable initializedUpdates = this.toolOffsets_
                .WhenAnyValue(x => x.Initialized)
                .DistinctUntilChanged()
                .Subscribe(_ => this.Publish());

            this.cleanup_ = new CompositeDisposable(offsetUpdates, initializedUpdates);
            // Publishes the current state once at construction, whatever the subscriptions have or
            // have not emitted.
            this.Publish();
        }

        private void Publish()
        {
            // Every early return below leaves the flag false. A missing tool or missing units
            // therefore reads as invalid, not as a stale Z.
            this.halComponent_.PrimaryHeadZValid.SetValue(false);

            if (!this.toolOffsets_.Initialized)
            {
                return;
            }

            var offset = this.toolOffsets_.GetIndexedOffset(this.primaryHeadToolNumber_);
            if (offset?.Offset?.LinearUnits == null)
            {
                return;
            }

            // Converts the offset's linear units to the machine's. For example, an offset stored
            // in inches on a millimetre machine gives a factor of 25.4, so Z = 2 is published as
            // 50.8.
            double scaleFactor = offset.Offset.LinearUnits.GetConversionTo(this.machineLinearUnits_);
            this.halComponent_.PrimaryHeadZ.SetValue(offset.Offset.Position.Z * scaleFactor);
            this.halComponent_.PrimaryHeadZValid.SetValue(true);
        }

        public void Dispose()
        {
            // Drops the flag before detaching, so no consumer keeps trusting a value that will no
            // longer be updated.
            this.halComponent_.PrimaryHeadZValid.SetValue(false);
            this.cleanup_.Dispose();
        }
    }
}
