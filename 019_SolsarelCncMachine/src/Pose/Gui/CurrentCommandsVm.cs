/*
 * A view model that shows two digital readouts, machine (absolute) and work (relative) position,
 * plus the active G and M codes as strings. The constructor creates both readouts in a source
 * list. Activation binds that list to DigitalReadouts, keeps the work readout title in step with
 * the active work offset, and rebuilds filtered code strings on the dispatcher after code-list
 * changes. Those subscriptions last only while activated; Dispose releases the source list.
 */
using DynamicData;
using Solsarel.Cnc.Configuration;
using Solsarel.Core.Gui;
using Solsarel.Core.Reactive;
using Solsarel.Core.Translation;
using Solsarel.Core.Units;
using Bellefen.Core;
using ReactiveUI;
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Linq;
using System.Reactive.Disposables;
using System.Reactive.Linq;
using System.Reactive.Subjects;
using System.Text;

namespace Solsarel.Cnc.Machine.Pose.Gui
{
    /// <summary>
    /// A view model for current commands.
    /// </summary>
    /// <seealso cref="Solsarel.Core.Gui.VmBase" />
    /// <seealso cref="System.IDisposable" />
    public class CurrentCommandsVm : VmBase, IDisposable
    {
        private bool disposed_;

        /// <summary>
        /// Position of the machine.
        /// </summary>
        private readonly IPositionProvider positionProvider_;

        /// <summary>
        /// The unit formatter.
        /// </summary>
        private readonly IValueFormatProvider<UnitDetail> unitFormatter_;

        /// <summary>
        /// Kept so the work-offset subscription can change this readout's title later.
        /// </summary>
        private DigitalReadoutVm relativeDro_;
        private string cachedWorkString_;

        /// <summary>
        /// Assigned by Bind inside WhenActivated, so DigitalReadouts is null until the first
        /// activation.
        /// </summary>
        private ReadOnlyObservableCollection<DigitalReadoutVm> digitalReadouts_;

        /// <summary>
        /// Gets the digital readouts.
        /// </summary>
        /// <value>
        /// The digital readouts.
        /// </value>
        public ReadOnlyObservableCollection<DigitalReadoutVm> DigitalReadouts => digitalReadouts_;

        private readonly IObservableList<MCode> mcodes_;
        private readonly IObservableList<GCode> gcodes_;
        /// <summary>
        /// Space-separated display strings rebuilt from the code lists; both are null before the
        /// first rebuild.
        /// </summary>
        private string activegCodes_;
        public string ActiveGCodes
        {
            get => activegCodes_;
            private set => this.RaiseAndSetIfChanged(ref activegCodes_, value);
        }

        private string activeMCodes_;
        public string ActiveMCodes
        {
            get => activeMCodes_;
            private set => this.RaiseAndSetIfChanged(ref activeMCodes_, value);
        }

        /// <summary>
        /// The list of digital readout
        /// </summary>
        private SourceList<DigitalReadoutVm> digitalReadoutsObs_ = new SourceList<DigitalReadoutVm>();

        public CurrentCommandsVm(
            ISchedulerProvider schedulerProvider,
            ITranslationProvider translator,
         
            IPositionProvider positionProvider,
            IValueFormatProvider<UnitDetail> unitFormatter,
            IObservableList<MCode> mcodes,
            IObservableList<GCode> gcodes,
            IEnumerable<MachineAxisConfig> axes)
            : base(schedulerProvider, translator)
        {
            // Initialise novals
            positionProvider_ = positionProvider ?? throw new ArgumentNullException(nameof(positionProvider));

            unitFormatter_ = unitFormatter ?? throw new ArgumentNullException(nameof(unitFormatter));

            mcodes_ = mcodes ?? throw new ArgumentNullException(nameof(mcodes));
            gcodes_ = gcodes ?? throw new ArgumentNullException(nameof(gcodes));

            // DRO
            Title = Translator.Translate("Current Commands");

            // Must be set before the readouts are built, because GetWorkDisplayTitle uses it for
            // the work readout's first title.
            cachedWorkString_ = Translator.Translate("Work");

            // Both readouts are added in one change set, Machine first and Work second, which
            // fixes their display order.
            digitalReadoutsObs_
                .Edit(innerlist =>
                {
                    innerlist.Add(new DigitalReadoutVm(positionProvider_.AbsolutePositionObs, positionProvider_.InterpLinearUnitObs, positionProvider_.InterpAngularUnitObs, unitFormatter_, SchedulerProvider, axes) { Title = Translator.Translate("Machine") });

                    // The title starts from the work offset active at construction and is then
                    // updated on activation.
                    relativeDro_ = new DigitalReadoutVm(positionProvider_.RelativePositionObs, positionProvider_.InterpLinearUnitObs, positionProvider_.InterpAngularUnitObs, unitFormatter_, SchedulerProvider, axes)
                    {
                        Title = GetWorkDisplayTitle(positionProvider_.ActiveWorkOffset.Index),

                    };
                    innerlist.Add(relativeDro_);
                });

            this.WhenActivated(
                disposables =>
                {
                    positionProvider_.ActiveWorkOffsetObs
                        .ObserveOn(SchedulerProvider.Dispatcher)
                        .Subscribe(wo =>
                        {
                            if (relativeDro_ != null)
                            {
                                relativeDro_.Title = GetWorkDisplayTitle(wo.Index);
                            } // if
                        })
                        .DisposeWith(disposables);

                    // Each activation re-binds and reassigns digitalReadouts_, marshalling list
                    // changes onto the dispatcher.
                    digitalReadoutsObs_
                        .Connect()
                        .ObserveOn(SchedulerProvider.Dispatcher)
                        .Bind(out digitalReadouts_)
                        .Subscribe()
                        .DisposeWith(disposables);

                    // Throttle turns a burst of changes into one rebuild after 50 ms without
                    // changes. The handler ignores the change set and rereads the whole list.
                    mcodes_.Connect()
                        .Throttle(TimeSpan.FromMilliseconds(50))
                        .ObserveOn(SchedulerProvider.Dispatcher)
                        .Subscribe(_ =>
                    {
                        var sb = new StringBuilder();
                        foreach (var mc in mcodes_.Items)
                        {
                            // Just filter out certain values
                            if (mc.Value != 9 && mc.Value != 5 && mc.Value != 53)
                            {
                                // Codes whose Value is 9, 5 or 53 are skipped, and each code kept
                                // is followed by one space.
                                sb.Append(mc.StringValue.Trim() + " ");
                            } // if
                        } // foreach

                        // TrimEnd removes the trailing separator; when nothing is kept the result
                        // is an empty string.
                        ActiveMCodes = sb.ToString().TrimEnd();
                    }).DisposeWith(disposables);

                    gcodes_.Connect()
                        .Throttle(TimeSpan.FromMilliseconds(50))
                        .ObserveOn(SchedulerProvider.Dispatcher)
                        .Subscribe(_ =>
                    {
                        var sb = new StringBuilder();
                        foreach (var gc in gcodes_.Items)
                        {
                            // Just filter out certain values
                            if (gc.Value != 80 && gc.Value != 800
                                && (gc.Value < 960 || gc.Value >= 980)
                                && (gc.Value < 400 || gc.Value > 599))
                            {
                                // Kept only when Value is not 80 or 800 and lies outside 960–979
                                // and 400–599: 170 and 980 are kept, while 490 and 970 are
                                // dropped.
                                sb.Append(gc.StringValue.Trim() + " ");
                            } // if
                        } // foreach

                        ActiveGCodes = sb.ToString().TrimEnd();
                    }).DisposeWith(disposables);
                });
        }

        /// <summary>
        /// The index selects an entry of MachineStrings.WorkCoordinates, so an index outside that
        /// array throws.
        /// </summary>
        private string GetWorkDisplayTitle(int index) => cachedWorkString_ + " " + MachineStrings.WorkCoordinates[index];

        #region IDisposble implementation

        /// <summary>
        /// Dispose method for 'proper' disposal.
        /// </summary>
        public void Dispose()
        {
            Dispose(true);
            GC.SuppressFinalize(this);
        } // method

        /// <summary>
        /// Dispose method for proper disposal.
        /// </summary>
        /// <param name="disposing"></param>
        protected virtual void Dispose(bool disposing)
        {
            if (disposed_)
            {
                return;
            } // if

            if (disposing)
            {
                // Only the source list is released here; the activation subscriptions end through
                // their own disposables on deactivation.
                digitalReadoutsObs_.Dispose();
            } // if

            disposed_ = true;
        } // method

        #endregion IDisposble implementation
    } // class
} // namespace
