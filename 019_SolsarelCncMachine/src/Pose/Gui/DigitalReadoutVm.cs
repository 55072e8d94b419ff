using Solsarel.Cnc.Configuration;
using Solsarel.Core.Reactive;
using Solsarel.Core.Units;
using ReactiveUI;
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Reactive.Disposables;
using System.Reactive.Linq;

namespace Solsarel.Cnc.Machine.Pose.Gui
{
    /// <summary>
    /// A view model for a digital readout.
    /// </summary>
    /// <seealso cref="ReactiveUI.ReactiveObject" />
    /// <seealso cref="ReactiveUI.IActivatableViewModel" />
    public class DigitalReadoutVm : ReactiveObject, IActivatableViewModel
    {
        /// <summary>
        /// Activator block.
        /// </summary>
        public ViewModelActivator Activator { get; } = new ViewModelActivator();

        /// <summary>
        /// Shows one position stream as one row per real axis, with units and number formats chosen
        /// per axis as linear or angular.
        /// </summary>
        private readonly IObservable<DualUnitPosition> position_;
        private readonly IObservable<UnitDetail> activeLinearUnits_, activeAngularUnits_;
        private readonly IValueFormatProvider<UnitDetail> formatProvider_;
        private readonly ISchedulerProvider schedulerProvider_;
        private UnitWrapper linearUnitWrapper_;
        private UnitWrapper angularUnitWrapper_;
        /// <summary>
        /// Represents the column of axis displayed on a digital readout.
        /// </summary>
        private readonly ObservableCollection<DigitalReadoutRowVm> axisRowsCol_;

        /// <summary>
        /// Backing variable for the <seealso cref="Title" /> property.
        /// </summary>
        private string title_ = string.Empty;

        /// <summary>
        /// The title of the DRO.
        /// </summary>
        public string Title
        {
            get => title_;
            set => this.RaiseAndSetIfChanged(ref title_, value);
        }

        /// <summary>
        /// Exposure of the axes column.
        /// </summary>
        public ReadOnlyObservableCollection<DigitalReadoutRowVm> AxisRows { get; private set; }

        /// <summary>
        /// Creates a new digital readout view model.
        /// </summary>
        public DigitalReadoutVm(
            IObservable<DualUnitPosition> position,
            IObservable<UnitDetail> activeLinearUnits,
            IObservable<UnitDetail> activeAngularUnits,
            IValueFormatProvider<UnitDetail> formatProvider,
            ISchedulerProvider schedulerProvider,
            IEnumerable<MachineAxisConfig> axes)
        {
            position_ = position ?? throw new ArgumentNullException(nameof(position));
            activeLinearUnits_ = activeLinearUnits ?? throw new ArgumentNullException(nameof(activeLinearUnits));
            activeAngularUnits_ = activeAngularUnits ?? throw new ArgumentNullException(nameof(activeAngularUnits));
            formatProvider_ = formatProvider ?? throw new ArgumentNullException(nameof(formatProvider));
            schedulerProvider_ = schedulerProvider ?? throw new ArgumentNullException(nameof(schedulerProvider));
            if (axes == null)
            {
                throw new ArgumentNullException(nameof(axes));
            }

            axisRowsCol_ = new ObservableCollection<DigitalReadoutRowVm>();
            AxisRows = new ReadOnlyObservableCollection<DigitalReadoutRowVm>(axisRowsCol_);
            // Faked axes get no row, so the row count can be smaller than the configured axis
            // count.
            foreach (var a in axes)
            {
                if (!a.AxisIsFaked)
                {
                    // Index.Value and Coordinate.Value are dereferenced without checks, so a
                    // non-faked axis needs both set.
                    axisRowsCol_.Add(new DigitalReadoutRowVm(a.Index.Value, a.Coordinate.Value.ToUpperInvariant().Trim()));
                }
            }

            this.WhenActivated(disposables =>
            {
                activeLinearUnits_
                    .ObserveOn(schedulerProvider_.Dispatcher)
                    .Subscribe(unit => UpdateLinearUnits(unit))
                    .DisposeWith(disposables);

                activeAngularUnits_
                    .ObserveOn(schedulerProvider_.Dispatcher)
                    .Subscribe(unit => UpdateAngularUnits(unit))
                    .DisposeWith(disposables);

                position_
                    .ObserveOn(schedulerProvider_.Dispatcher)
                    .Subscribe(pos =>
                    {
                        foreach (var v in axisRowsCol_)
                        {
                            // Runs on the dispatcher like the unit subscriptions; until a unit for
                            // this axis has arrived its wrapper is null and this call throws.
                            v.AxisPosition = pos.InterpPosition[v.Index].ToString(SelectWrapperByIndex(v.Index).Format.BaseFormatString);
                        }
                    })
                    .DisposeWith(disposables);
            });
        }

        /// <summary>
        /// Updates the angular units from observable.
        /// </summary>
        /// <param name="unit">The unit.</param>
        private void UpdateAngularUnits(UnitDetail unit)
        {
            angularUnitWrapper_ = new UnitWrapper
            {
                DisplayTitle = unit.Abbreviation,
                Format = formatProvider_.GetValueFormat(unit)
            };

            foreach (var v in axisRowsCol_)
            {
                // Refreshes every row, because a row shows the unit of whichever wrapper its index
                // selects.
                v.Units = SelectWrapperByIndex(v.Index)?.DisplayTitle;
            }
        }

        /// <summary>
        /// Updates the linear units from observable.
        /// </summary>
        /// <param name="unit">The unit.</param>
        private void UpdateLinearUnits(UnitDetail unit)
        {
            linearUnitWrapper_ = new UnitWrapper
            {
                DisplayTitle = unit.Abbreviation,
                Format = formatProvider_.GetValueFormat(unit)
            };

            foreach (var v in axisRowsCol_)
            {
                v.Units = SelectWrapperByIndex(v.Index)?.DisplayTitle;
            }
        }

        /// <summary>
        /// Selects the wrapper by axis index. The indexes are 1 based.
        /// </summary>
        /// <param name="axisIndex">Index of the axis.</param>
        /// <returns></returns>
        private UnitWrapper SelectWrapperByIndex(int axisIndex)
        {
            // Indexes 3 to 5 take the angular unit and all others the linear unit; for example
            // index 4 is angular and index 6 is linear.
            if (axisIndex >= 3 && axisIndex <= 5)
            {
                return angularUnitWrapper_;
            }

            return linearUnitWrapper_;
        }

        /// <summary>
        /// Wrapper to keep the unit and format selected.
        /// </summary>
        private class UnitWrapper
        {
            /// <summary>
            /// Gets or sets the format.
            /// </summary>
            /// <value>
            /// The format.
            /// </value>
            public ValueFormat Format { get; set; }

            /// <summary>
            /// Gets or sets the display title.
            /// </summary>
            /// <value>
            /// The display title.
            /// </value>
            public string DisplayTitle { get; set; }
        }
    } // class
} // namespace
