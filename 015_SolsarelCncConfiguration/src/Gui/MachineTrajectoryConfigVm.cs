/*
 * Lets the user edit the eight trajectory settings, each through its own box. Model must be set
 * before CreateVms runs, because the boxes take their titles from it. CreateVms must run before
 * activation, because UpdateVmsWithConfig and the watchers use every box. While activated, each
 * watcher turns one user edit into a whole new MachineTrajectoryConfig, copying the other seven
 * values from the current Model. A WhenAnyValue subscription sends each new Model back into all
 * the boxes on the dispatcher. AssignModel loads an outside config directly, since that
 * subscription lives only between activation and deactivation.
 */
using Solsarel.Core;
using Solsarel.Core.Gui;
using ReactiveUI;
using System;
using System.Collections.ObjectModel;
using System.Reactive.Disposables;
using System.Reactive.Linq;

namespace Solsarel.Cnc.Configuration.Gui
{
    public class MachineTrajectoryConfigVm : MachineEditableVmBase<MachineTrajectoryConfig>, IHierarchicalVm
    {
        #region Properties

        public string HierarchicalName { get { return Model?.ComponentConfigTitle; } }
        /// <summary>
        /// This node reports no child collection (null), so it is a leaf in the hierarchy.
        /// </summary>
        public ReadOnlyObservableCollection<IHierarchicalVm> Children { get { return null; } }
        public IHierarchicalVm SelectedChild
        {
            get { return selectedChild_; }
            set { this.RaiseAndSetIfChanged(ref selectedChild_, value, nameof(SelectedChild)); }
        }

        /// <summary>
        /// The four double boxes are built with bounds 0 and double.MaxValue; the two int boxes use
        /// 0 and int.MaxValue.
        /// </summary>
        public TitledDoubleTextBoxVm CycleTimeVm { get; private set; }
        public TitledDoubleTextBoxVm MaxVelocityVm { get; private set; }
        public TitledDoubleTextBoxVm DefaultVelocityVm { get; private set; }
        /// <summary>
        /// The unit fields are plain string holders with no parsing or bounds. Their watchers read
        /// Value, not a UserInput.
        /// </summary>
        public TitledValueVm<string> LinearUnitsVm { get; private set; }
        public TitledValueVm<string> AngularUnitsVm { get; private set; }
        public TitledIntTextBoxVm ArcBlendOptimizationDepthVm { get; private set; }
        public TitledIntTextBoxVm ArcBlendGapCyclesVm { get; private set; }
        public TitledDoubleTextBoxVm ArcBlendRampFrequencyVm { get; private set; }

        #endregion

        #region Construction

        public MachineTrajectoryConfigVm(EditingVmCommonServices services) : base(services)
        {
            // This must come before CreateVms, which reads each field's Title from Model.
            Model = MachineTrajectoryConfig.GetDefaultConfig();

            CreateVms();

            this.WhenActivated(disposables =>
            {
                // Syncs every box with the Model held at activation, before any watcher is
                // attached.
                UpdateVmsWithConfig(Model);

                // The watchers are registered on the same disposables, so deactivation detaches
                // them along with the Model subscription.
                CreateVmWatchers(disposables);
                
                this.WhenAnyValue(x => x.Model)
                    .ObserveOn(SchedulerProvider.Dispatcher)
                    .Subscribe(model =>
                    {
                        UpdateVmsWithConfig(model);
                    })
                    .DisposeWith(disposables);
            });
        }

        #endregion
        #region Base class overrides - EditableVmBase<MachineTrajectoryConfig>

        public override void AssignModel(MachineTrajectoryConfig model)
        {
            if (model == null) { throw new ArgumentNullException(nameof(model)); }

            // The base class decides what Model becomes; the refresh below reads Model, not the
            // argument.
            base.AssignModel(model);
            // Updates the boxes at once, even when the view model is not activated and the Model
            // subscription is absent.
            UpdateVmsWithConfig(Model);
        }

        #endregion

        #region Private functions

        private void UpdateVmsWithConfig(MachineTrajectoryConfig config)
        {
            // Returns early only when no config exists yet; AssignModel has already rejected null.
            if (config == null) { return; }

            CycleTimeVm.SetValue(config.CycleTime.Value);
            MaxVelocityVm.SetValue(config.MaxVelocity.Value);
            DefaultVelocityVm.SetValue(config.DefaultVelocity.Value);
            // The unit strings are assigned to Value directly, while the numeric boxes go through
            // SetValue.
            LinearUnitsVm.Value = config.LinearUnits.Value;
            AngularUnitsVm.Value = config.AngularUnits.Value;
            ArcBlendOptimizationDepthVm.SetValue(config.ArcBlendOptimizationDepth.Value);
            ArcBlendGapCyclesVm.SetValue(config.ArcBlendGapCycles.Value);
            ArcBlendRampFrequencyVm.SetValue(config.ArcBlendRampFrequency.Value);
        }

        /// <summary>
        /// Builds each box once with its translated title, taken from the fields of the current
        /// Model.
        /// </summary>
        private void CreateVms()
        {
            CycleTimeVm = new TitledDoubleTextBoxVm(Translator.Translate(Model.CycleTime.Title), 
                SchedulerProvider, Translator, 0, double.MaxValue);
            // At least one decimal and up to twelve are shown: 0.001 displays as 0.001 and 5 as
            // 5.0.
            CycleTimeVm.SetValueFormat("0.0###########");

            MaxVelocityVm = new TitledDoubleTextBoxVm(Translator.Translate(Model.MaxVelocity.Title), 
                SchedulerProvider, Translator, 0, double.MaxValue);
            MaxVelocityVm.SetValueFormat("0.0###########");

            DefaultVelocityVm = new TitledDoubleTextBoxVm(Translator.Translate(Model.DefaultVelocity.Title), 
                SchedulerProvider, Translator, 0, double.MaxValue);
            DefaultVelocityVm.SetValueFormat("0.0###########");

            // Only the title is set here; the unit text arrives later through UpdateVmsWithConfig.
            LinearUnitsVm = new TitledValueVm<string>()
            {
                Title = Translator.Translate(Model.LinearUnits.Title)
            };

            AngularUnitsVm = new TitledValueVm<string>()
            {
                Title = Translator.Translate(Model.AngularUnits.Title)
            };

            // The int boxes get no value format, unlike the double boxes.
            ArcBlendOptimizationDepthVm = new TitledIntTextBoxVm(Translator.Translate(Model.ArcBlendOptimizationDepth.Title), 
                SchedulerProvider, Translator, 0, int.MaxValue);

            ArcBlendGapCyclesVm = new TitledIntTextBoxVm(Translator.Translate(Model.ArcBlendGapCycles.Title), 
                SchedulerProvider, Translator, 0, int.MaxValue);

            ArcBlendRampFrequencyVm = new TitledDoubleTextBoxVm(Translator.Translate(Model.ArcBlendRampFrequency.Title), 
                SchedulerProvider, Translator, 0, double.MaxValue);
            ArcBlendRampFrequencyVm.SetValueFormat("0.0###########");
        }

        /// <summary>
        /// Registers one watcher per box. Each watcher passes all eight values to the
        /// MachineTrajectoryConfig constructor in a fixed order: cycle time, max velocity, default
        /// velocity, linear units, angular units, optimization depth, gap cycles, ramp frequency.
        /// Only the edited value is swapped in. For example, if Model holds a max velocity of 100
        /// and the user types 150, the new config has 150 in the second slot and every other value
        /// unchanged.
        /// </summary>
        private void CreateVmWatchers(CompositeDisposable disposables)
        {
            this.WatchVmValue(SchedulerProvider, x => x.CycleTimeVm.UserInput.Value, cycletime =>
            {
                // Ignore to avoid wasted object creation
                if (cycletime.IsEqual(Model.CycleTime.Value, CycleTimeVm.ScaledVariance)) { return; }
                // Reached only when the input differs from the stored value by more than the box's
                // ScaledVariance. Smaller differences count as no change and keep the same Model.
                Model = new MachineTrajectoryConfig(cycletime,
                                                    Model.MaxVelocity.Value,
                                                    Model.DefaultVelocity.Value,
                                                    Model.LinearUnits.Value,
                                                    Model.AngularUnits.Value,
                                                    Model.ArcBlendOptimizationDepth.Value,
                                                    Model.ArcBlendGapCycles.Value,
                                                    Model.ArcBlendRampFrequency.Value);
            }, disposables);

            this.WatchVmValue(SchedulerProvider, x => x.MaxVelocityVm.UserInput.Value, maxv =>
            {
                // Ignore to avoid wasted object creation
                if (maxv.IsEqual(Model.MaxVelocity.Value, MaxVelocityVm.ScaledVariance)) { return; }
                // The new max velocity goes into the second slot; the other values are copied from
                // the current Model.
                Model = new MachineTrajectoryConfig(Model.CycleTime.Value,
                                                    maxv,
                                                    Model.DefaultVelocity.Value,
                                                    Model.LinearUnits.Value,
                                                    Model.AngularUnits.Value,
                                                    Model.ArcBlendOptimizationDepth.Value,
                                                    Model.ArcBlendGapCycles.Value,
                                                    Model.ArcBlendRampFrequency.Value);
            }, disposables);

            this.WatchVmValue(SchedulerProvider, x => x.DefaultVelocityVm.UserInput.Value, defv =>
            {
                // Ignore to avoid wasted object creation
                if (defv.IsEqual(Model.DefaultVelocity.Value, DefaultVelocityVm.ScaledVariance)) { return; }
                // The new default velocity goes into the third slot.
                Model = new MachineTrajectoryConfig(Model.CycleTime.Value,
                                                    Model.MaxVelocity.Value,
                                                    defv,
                                                    Model.LinearUnits.Value,
                                                    Model.AngularUnits.Value,
                                                    Model.ArcBlendOptimizationDepth.Value,
                                                    Model.ArcBlendGapCycles.Value,
                                                    Model.ArcBlendRampFrequency.Value);
            }, disposables);

            // The unit watchers compare strings with ==, which in C# is ordinal value equality.
            // Two nulls also count as unchanged.
            this.WatchVmValue(SchedulerProvider, x => x.LinearUnitsVm.Value, linunits =>
            {
                // Ignore to avoid wasted object creation
                if (linunits == Model.LinearUnits.Value) { return; }
                // The linear units go into the fourth slot.
                Model = new MachineTrajectoryConfig(Model.CycleTime.Value,
                                                    Model.MaxVelocity.Value,
                                                    Model.DefaultVelocity.Value,
                                                    linunits,
                                                    Model.AngularUnits.Value,
                                                    Model.ArcBlendOptimizationDepth.Value,
                                                    Model.ArcBlendGapCycles.Value,
                                                    Model.ArcBlendRampFrequency.Value);
            }, disposables);

            this.WatchVmValue(SchedulerProvider, x => x.AngularUnitsVm.Value, angunits =>
            {
                // Ignore to avoid wasted object creation
                if (angunits == Model.AngularUnits.Value) { return; }
                // The angular units go into the fifth slot.
                Model = new MachineTrajectoryConfig(Model.CycleTime.Value,
                                                    Model.MaxVelocity.Value,
                                                    Model.DefaultVelocity.Value,
                                                    Model.LinearUnits.Value,
                                                    angunits,
                                                    Model.ArcBlendOptimizationDepth.Value,
                                                    Model.ArcBlendGapCycles.Value,
                                                    Model.ArcBlendRampFrequency.Value);
            }, disposables);

            // The integer fields have no variance, so any different whole number builds a new
            // config.
            this.WatchVmValue(SchedulerProvider, x => x.ArcBlendOptimizationDepthVm.UserInput.Value, aboptdepth =>
            {
                // Ignore to avoid wasted object creation
                if (aboptdepth == Model.ArcBlendOptimizationDepth.Value) { return; }
                // The optimization depth goes into the sixth slot.
                Model = new MachineTrajectoryConfig(Model.CycleTime.Value,
                                                    Model.MaxVelocity.Value,
                                                    Model.DefaultVelocity.Value,
                                                    Model.LinearUnits.Value,
                                                    Model.AngularUnits.Value,
                                                    aboptdepth,
                                                    Model.ArcBlendGapCycles.Value,
                                                    Model.ArcBlendRampFrequency.Value);
            }, disposables);

            // The ramp frequency watcher is registered before the gap-cycles watcher, but only the
            // constructor slots matter. The ramp frequency always goes last.
            this.WatchVmValue(SchedulerProvider, x => x.ArcBlendRampFrequencyVm.UserInput.Value, abrampfreq =>
            {
                // Ignore to avoid wasted object creation
                if (abrampfreq.IsEqual(Model.ArcBlendRampFrequency.Value, ArcBlendRampFrequencyVm.ScaledVariance)) { return; }
                Model = new MachineTrajectoryConfig(Model.CycleTime.Value,
                                                    Model.MaxVelocity.Value,
                                                    Model.DefaultVelocity.Value,
                                                    Model.LinearUnits.Value,
                                                    Model.AngularUnits.Value,
                                                    Model.ArcBlendOptimizationDepth.Value,
                                                    Model.ArcBlendGapCycles.Value,
                                                    abrampfreq);
            }, disposables);

            this.WatchVmValue(SchedulerProvider, x => x.ArcBlendGapCyclesVm.UserInput.Value, abgapcycles =>
            {
                // Ignore to avoid wasted object creation
                if (abgapcycles == Model.ArcBlendGapCycles.Value) { return; }
                // The gap cycles take the seventh slot, between optimization depth and ramp
                // frequency.
                Model = new MachineTrajectoryConfig(Model.CycleTime.Value,
                                                    Model.MaxVelocity.Value,
                                                    Model.DefaultVelocity.Value,
                                                    Model.LinearUnits.Value,
                                                    Model.AngularUnits.Value,
                                                    Model.ArcBlendOptimizationDepth.Value,
                                                    abgapcycles,
                                                    Model.ArcBlendRampFrequency.Value);
            }, disposables);
        }

        #endregion
        #region Member data

        /// <summary>
        /// Backing field for SelectedChild; only that setter assigns it in this class.
        /// </summary>
        IHierarchicalVm selectedChild_;

        #endregion

    }
}
