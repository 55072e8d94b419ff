/*
 * Edits one machine axis configuration by pairing a MachineAxisConfig model with one small editor
 * per scalar setting and one child editor per nested section; the model is replaced rather than
 * changed in place. Values flow from model to editors through UpdateVmsWithConfig and AssignModel.
 * They flow back through the watchers in CreateWatchers: each watcher builds a new
 * MachineAxisConfig from the current Model, swaps in the one edited value and stores the result as
 * Model. While the view is active, each Model change is observed on the Dispatcher scheduler and
 * pushed back into the scalar editors, and each watcher's equality check ends that round trip.
 * Construction must set a default Model before creating the editors, because editor titles are
 * read from it.
 */
namespace Solsarel.Cnc.Configuration.Gui
{
    using System;
    using System.Collections.ObjectModel;
    using System.Reactive.Disposables;
    using System.Reactive.Linq;
    using Solsarel.Core;
    using Solsarel.Core.Gui;
    using ReactiveUI;

    /// <summary>
    /// Node for a single axis in the configuration hierarchy. Model, Services, Translator,
    /// SchedulerProvider and WatchVmValue are used here but not declared in this class, so they
    /// come from MachineEditableVmBase or its extensions, and every method below depends on them.
    /// </summary>
    public class MachineAxisConfigVm : MachineEditableVmBase<MachineAxisConfig>, IHierarchicalVm
    {
        /// <summary>
        /// Backing field for HierarchicalName. It is written only through the property so change
        /// notifications fire, and UpdateVmsWithConfig rebuilds it from the model's axis index on
        /// every call.
        /// </summary>
        private string hierarchicalName_;

        /// <summary>
        /// Backing field for SelectedChild. Nothing in this class reads it; it only stores whatever
        /// a hierarchy view selects.
        /// </summary>
        private IHierarchicalVm selectedChild_;

        public string HierarchicalName
        {
            get => this.hierarchicalName_;
            // RaiseAndSetIfChanged raises a change notification only when the new string differs
            // from the stored one. Repeated refreshes that produce the same name therefore do not
            // notify bindings again.
            set => this.RaiseAndSetIfChanged(ref this.hierarchicalName_, value);
        }

        /// <summary>
        /// For an axis node the getter returns null on every call, not an empty collection. Any
        /// code that walks IHierarchicalVm children must handle null here.
        /// </summary>
        public ReadOnlyObservableCollection<IHierarchicalVm> Children => null;

        public IHierarchicalVm SelectedChild
        {
            get => this.selectedChild_;
            // Stored with change notification so a bound tree or list can read the selection back.
            // No logic in this class reacts to it.
            set => this.RaiseAndSetIfChanged(ref this.selectedChild_, value);
        }
        
        /// <summary>
        /// Scalar editors come in two shapes. TitledValueVm holds plain strings and flags, read and
        /// written through Value. The text-box editors receive model values through SetValue, and
        /// the watchers read the typed value from UserInput.Value. Every editor is assigned once in
        /// CreateVms; none of the private setters is used anywhere else.
        /// </summary>
        public TitledValueVm<string> AxisTypeVm { get; private set; }

        public TitledIntTextBoxVm IndexVm { get; private set; }

        public TitledValueVm<string> CoordinateVm { get; private set; }

        public TitledDoubleTextBoxVm FollowingErrorVm { get; private set; }

        public TitledDoubleTextBoxVm MinFollowingErrorVm { get; private set; }

        public TitledDoubleTextBoxVm MaxLimitVm { get; private set; }

        public TitledDoubleTextBoxVm MinLimitVm { get; private set; }

        public TitledValueVm<bool> AllowMinLimitOverrideVm { get; private set; }

        public TitledValueVm<bool> AllowMaxLimitOverrideVm { get; private set; }

        public TitledDoubleTextBoxVm MaxVelocityVm { get; private set; }

        public TitledDoubleTextBoxVm MaxAccelerationVm { get; private set; }

        public TitledDoubleTextBoxVm MaxJerkVm { get; private set; }

        public TitledValueVm<bool> AllowTrajectoryParamOverrideVm { get; private set; }

        public TitledValueVm<string> JogRequiredHomeAxesVm { get; private set; }

        public TitledValueVm<bool> FakeAxisVm { get; private set; }

        public TitledValueVm<bool> InvertedAxisVm { get; private set; }

        /// <summary>
        /// Child editor for the homing section. It is handed the model's HomingConfig on activation
        /// and in AssignModel, and its own Model is watched and folded back into this axis's config
        /// in slot seventeen.
        /// </summary>
        public MachineAxisHomingConfigVm HomingConfigVm { get; private set; }

        /// <summary>
        /// Optional sections each wrap a concrete child editor in OptionalEditableVm. As with
        /// HomingConfigVm, the wrapper's Model property is the single value that is watched and
        /// copied into the matching constructor slot of a new MachineAxisConfig.
        /// </summary>
        public OptionalEditableVm<MachineStepgenConfig> StepgenConfigVm { get; private set; }

        public OptionalEditableVm<MachineGpioConfig> EnableGpioVm { get; private set; }

        public OptionalEditableVm<MachineGpioConfig> FaultGpioVm { get; private set; }

        public OptionalEditableVm<MachineGpioConfig> PositiveLimitGpioVm { get; private set; }

        public OptionalEditableVm<MachineGpioConfig> NegativeLimitGpioVm { get; private set; }

        public OptionalEditableVm<MachineGpioConfig> TandemEnableGpioVm { get; private set; }

        public OptionalEditableVm<MachineStepgenConfig> TandemStepgenConfigVm { get; private set; }

        public OptionalEditableVm<MachineEthercatAxisConfig> EthercatAxisConfigVm { get; private set; }

        public OptionalEditableVm<MachineAxisInertiaTableConfig> InertiaTableVm { get; private set; }

        /// <summary>
        /// Order matters in this constructor. Model must be non-null before CreateVms reads each
        /// setting's Title, and the editors must exist before UpdateVmsWithConfig writes into them.
        /// Swapping either pair would dereference null and throw during construction.
        /// </summary>
        public MachineAxisConfigVm(EditingVmCommonServices services)
            : base(services)
        {
            // The default config supplies both the editor titles and the first displayed values
            // until AssignModel replaces it.
            this.Model = MachineAxisConfig.GetDefaultConfig();
            CreateVms();
            // Fills the fresh editors at once, so they hold values even before the view activates
            // and the watchers exist.
            UpdateVmsWithConfig(this.Model);

            // ReactiveUI runs this block on each activation and disposes everything added to
            // disposables on deactivation. The watchers and the Model subscription therefore exist
            // only while the view is active and are rebuilt each time it activates.
            this.WhenActivated(
                (disposables) =>
                {
                    // Nothing listens to Model while the view is deactivated. Activation therefore
                    // resyncs the scalar editors and every child editor from whatever Model holds
                    // now, before any watcher is attached.
                    this.UpdateVmsWithConfig(this.Model);
                    // Child editors are fed only by AssignModel calls like these;
                    // UpdateVmsWithConfig does not touch them. This list must name all ten nested
                    // sections, or a section changed while inactive would keep showing stale data.
                    this.HomingConfigVm.AssignModel(this.Model.HomingConfig);
                    this.StepgenConfigVm.AssignModel(this.Model.StepgenConfig);
                    this.EnableGpioVm.AssignModel(this.Model.EnableGpio);
                    this.FaultGpioVm.AssignModel(this.Model.FaultGpio);
                    this.PositiveLimitGpioVm.AssignModel(this.Model.PositiveLimitGpio);
                    this.NegativeLimitGpioVm.AssignModel(this.Model.NegativeLimitGpio);
                    this.TandemEnableGpioVm.AssignModel(this.Model.TandemEnableGpio);
                    this.TandemStepgenConfigVm.AssignModel(this.Model.TandemStepgenConfig);
                    this.EthercatAxisConfigVm.AssignModel(this.Model.EthercatAxisConfig);
                    this.InertiaTableVm.AssignModel(this.Model.InertiaTable); 

                    // Watchers are attached only after every editor has been loaded from
                    // this.Model. Their first comparisons are therefore made against values taken
                    // from the same model they are checked against.
                    this.CreateWatchers(disposables);

                    // handle model change 
                    this.WhenAnyValue(x => x.Model).ObserveOn(SchedulerProvider.Dispatcher).Subscribe(
                        model =>
                        {
                            // WhenAnyValue emits the current Model when subscribed and again on
                            // each change, delivered through the Dispatcher scheduler, so this
                            // refresh also runs once right at activation. Only scalar editors and
                            // the name are refreshed here; child editors keep the section they
                            // were last assigned.
                            this.UpdateVmsWithConfig(model);
                        }).DisposeWith(disposables);
                });
        }

        /// <summary>
        /// Loads a whole config from outside, in three steps. The child editors get their sections
        /// first, then the base class stores the model, then the scalar editors are refreshed.
        /// </summary>
        public override void AssignModel(MachineAxisConfig model)
        {
            // A null model is rejected before any editor is touched, so nothing is left half
            // assigned.
            if (model == null)
            {
                throw new ArgumentNullException(nameof(model));
            }
            // Sections are passed exactly as the model holds them, with no null checks here. An
            // absent optional section therefore reaches its OptionalEditableVm as null.
            this.HomingConfigVm.AssignModel(model.HomingConfig);
            this.EnableGpioVm.AssignModel(model.EnableGpio);
            this.FaultGpioVm.AssignModel(model.FaultGpio);
            this.PositiveLimitGpioVm.AssignModel(model.PositiveLimitGpio);
            this.NegativeLimitGpioVm.AssignModel(model.NegativeLimitGpio);
            this.StepgenConfigVm.AssignModel(model.StepgenConfig);
            this.TandemEnableGpioVm.AssignModel(model.TandemEnableGpio);
            this.TandemStepgenConfigVm.AssignModel(model.TandemStepgenConfig);
            this.EthercatAxisConfigVm.AssignModel(model.EthercatAxisConfig);
            this.InertiaTableVm.AssignModel(model.InertiaTable);
            // The base call is what changes this.Model. The refresh below reads this.Model rather
            // than the argument, so it shows whatever the base call stored.
            base.AssignModel(model);
            // Without this call the scalar editors would keep the previous axis's values while the
            // view is inactive, because the Model subscription exists only during activation.
            this.UpdateVmsWithConfig(this.Model);
        }

        /// <summary>
        /// Copies every scalar setting from config into its editor and recomputes HierarchicalName.
        /// It is called from the constructor, on activation, from AssignModel and for every
        /// observed Model change, so it must stay cheap and free of side effects on Model.
        /// </summary>
        private void UpdateVmsWithConfig(MachineAxisConfig config)
        {
            // A null config is skipped, leaving every editor and the name with their previous
            // values.
            if (config != null)
            {
                // Example: a config whose Index.Value is 3 gives the name "Axis 3". The name
                // follows the model, not the index text box, so it changes only after the index
                // watcher has replaced Model.
                this.HierarchicalName = $"Axis {config.Index.Value}";
                this.AxisTypeVm.Value = config.AxisType.Value;
                // Text-box editors take model values through SetValue, while plain editors have
                // Value assigned. The watchers read UserInput.Value from the text boxes, so this
                // method and the watchers use different members of the same editor.
                this.IndexVm.SetValue(config.Index.Value);
                this.CoordinateVm.Value = config.Coordinate.Value;
                this.FollowingErrorVm.SetValue(config.FollowingError.Value);
                this.MinFollowingErrorVm.SetValue(config.MinFollowingError.Value);
                this.MaxLimitVm.SetValue(config.MaxLimit.Value);
                this.MinLimitVm.SetValue(config.MinLimit.Value);
                this.AllowMinLimitOverrideVm.Value = config.AllowMinLimitOverride.Value;
                this.AllowMaxLimitOverrideVm.Value = config.AllowMaxLimitOverride.Value;
                this.MaxVelocityVm.SetValue(config.MaxVelocity.Value);
                this.MaxAccelerationVm.SetValue(config.MaxAcceleration.Value);
                this.MaxJerkVm.SetValue(config.MaxJerk.Value);
                this.AllowTrajectoryParamOverrideVm.Value = config.AllowTrajParamOverride.Value;
                this.JogRequiredHomeAxesVm.Value = config.JogRequiredHomeAxes.Value;
                this.FakeAxisVm.Value = config.FakeAxis.Value;
                this.InvertedAxisVm.Value = config.InvertedAxis.Value;
            }
        }

        /// <summary>
        /// Builds each editor once. Each title is the matching setting's Title from the current
        /// Model, run through Translator, so the titles come from the default config set in the
        /// constructor. Values are filled in afterwards by UpdateVmsWithConfig.
        /// </summary>
        private void CreateVms()
        {
            this.AxisTypeVm = new TitledValueVm<string>()
            {
                Title = this.Translator.Translate(this.Model.AxisType.Title),
            };
            // The index box is passed the full int range, int.MinValue to int.MaxValue, as its
            // last two arguments.
            this.IndexVm = new TitledIntTextBoxVm(
                this.Translator.Translate(this.Model.Index.Title),
                    this.SchedulerProvider,
                    this.Translator,
                    int.MinValue,
                    int.MaxValue);
            this.CoordinateVm = new TitledValueVm<string>()
            {
                Title = this.Translator.Translate(this.Model.Coordinate.Title),
            }; 
            // Every double editor gets double.MinValue and double.MaxValue as its last two
            // arguments. No cross-field rule, such as MinLimit staying below MaxLimit, is checked
            // anywhere in this class.
            this.FollowingErrorVm = new TitledDoubleTextBoxVm(
                    this.Translator.Translate(this.Model.FollowingError.Title),
                    this.SchedulerProvider,
                    this.Translator,
                    double.MinValue,
                    double.MaxValue);
            // The .NET pattern "0.0###########" shows at least one digit on each side of the point
            // and up to twelve decimals, which matches the 12 passed beside it. For example, 2
            // displays as "2.0" and 1.25 as "1.25". Each double editor below repeats the same
            // pair.
            this.FollowingErrorVm.SetValueFormat("0.0###########", 12);

            this.MinFollowingErrorVm = new TitledDoubleTextBoxVm(
                 this.Translator.Translate(this.Model.MinFollowingError.Title),
                     this.SchedulerProvider,
                     this.Translator,
                     double.MinValue,
                     double.MaxValue);
            this.MinFollowingErrorVm.SetValueFormat("0.0###########", 12);

            this.MaxLimitVm = new TitledDoubleTextBoxVm(
                this.Translator.Translate(this.Model.MaxLimit.Title),
                    this.SchedulerProvider,
                    this.Translator,
                    double.MinValue,
                    double.MaxValue);
            this.MaxLimitVm.SetValueFormat("0.0###########", 12);
            this.MinLimitVm = new TitledDoubleTextBoxVm(
                this.Translator.Translate(this.Model.MinLimit.Title),
                    this.SchedulerProvider,
                    this.Translator,
                    double.MinValue,
                    double.MaxValue);
            this.MinLimitVm.SetValueFormat("0.0###########", 12);
            // These are created in the opposite order to their declarations and to the constructor
            // arguments. The order has no effect here, because each editor is independent and only
            // titled at this point.
            this.AllowMaxLimitOverrideVm = new TitledValueVm<bool>()
            {
                Title = this.Translator.Translate(this.Model.AllowMaxLimitOverride.Title),
            };
            this.AllowMinLimitOverrideVm = new TitledValueVm<bool>()
            {
                Title = this.Translator.Translate(this.Model.AllowMinLimitOverride.Title),
            };
            this.MaxVelocityVm = new TitledDoubleTextBoxVm(
                this.Translator.Translate(this.Model.MaxVelocity.Title),
                    this.SchedulerProvider,
                    this.Translator,
                    double.MinValue,
                    double.MaxValue);
            this.MaxVelocityVm.SetValueFormat("0.0###########", 12);
            this.MaxAccelerationVm = new TitledDoubleTextBoxVm(
                this.Translator.Translate(this.Model.MaxAcceleration.Title),
                    this.SchedulerProvider,
                    this.Translator,
                    double.MinValue,
                    double.MaxValue);
            this.MaxAccelerationVm.SetValueFormat("0.0###########", 12);
            this.MaxJerkVm = new TitledDoubleTextBoxVm(
                this.Translator.Translate(this.Model.MaxJerk.Title),
                    this.SchedulerProvider,
                    this.Translator,
                    double.MinValue,
                    double.MaxValue);
            this.MaxJerkVm.SetValueFormat("0.0###########", 12);
            this.AllowTrajectoryParamOverrideVm = new TitledValueVm<bool>()
            {
                Title = this.Translator.Translate(this.Model.AllowTrajParamOverride.Title),
            };
            this.JogRequiredHomeAxesVm = new TitledValueVm<string>()
            {
                Title = this.Translator.Translate(this.Model.JogRequiredHomeAxes.Title),
            };
            // FakeAxis and InvertedAxis are plain flag editors like the override flags, watched
            // through Value rather than a text box's UserInput.
            this.FakeAxisVm = new TitledValueVm<bool>()
            {
                Title = this.Translator.Translate(this.Model.FakeAxis.Title)
            };
            this.InvertedAxisVm = new TitledValueVm<bool>()
            {
                Title = this.Translator.Translate(this.Model.InvertedAxis.Title)
            };
            // Child editors are built from this.Services, so they share this editor's services
            // object.
            this.HomingConfigVm = new MachineAxisHomingConfigVm(this.Services);
            // Each optional section gets a fresh concrete child editor plus a fixed label. The
            // label strings are passed as written and are not run through Translator here, unlike
            // the scalar titles above.
            this.StepgenConfigVm = new OptionalEditableVm<MachineStepgenConfig>(
                    this.SchedulerProvider,
                    this.Translator,
                    new MachineStepgenConfigVm(this.Services),
                    "Stepgen");
            this.EnableGpioVm = new OptionalEditableVm<MachineGpioConfig>(
                    this.SchedulerProvider,
                    this.Translator,
                    new MachineGpioConfigVm(this.Services),
                    "Enable Gpio"
                );
            this.FaultGpioVm = new OptionalEditableVm<MachineGpioConfig>(
                   this.SchedulerProvider,
                   this.Translator,
                   new MachineGpioConfigVm(this.Services),
                   "Fault Gpio"
               );
            this.PositiveLimitGpioVm = new OptionalEditableVm<MachineGpioConfig>(
                   this.SchedulerProvider,
                   this.Translator,
                   new MachineGpioConfigVm(this.Services),
                   "Positive Limit Gpio"
               );
            this.NegativeLimitGpioVm = new OptionalEditableVm<MachineGpioConfig>(
                   this.SchedulerProvider,
                   this.Translator,
                   new MachineGpioConfigVm(this.Services),
                   "Negative Limit Gpio"
               );
            // The tandem sections use the same editor types as the primary enable and stepgen
            // sections, but as separate instances. Edits in one never reach the other.
            this.TandemEnableGpioVm = new OptionalEditableVm<MachineGpioConfig>(
                    this.SchedulerProvider,
                    this.Translator,
                    new MachineGpioConfigVm(this.Services),
                    "Tandem Enable Gpio"
                );
            this.TandemStepgenConfigVm = new OptionalEditableVm<MachineStepgenConfig>(
                    this.SchedulerProvider,
                    this.Translator,
                    new MachineStepgenConfigVm(this.Services),
                    "Tandem Stepgen");
            this.EthercatAxisConfigVm = new OptionalEditableVm<MachineEthercatAxisConfig>(
                    this.SchedulerProvider,
                    this.Translator,
                    new MachineEthercatAxisConfigVm(this.Services),
                    "Ethercat");
            // Last of the ten nested editors. The activation block, AssignModel and CreateWatchers
            // list the same ten, so adding a section means changing all four places plus every
            // MachineAxisConfig constructor call.
            this.InertiaTableVm = new OptionalEditableVm<MachineAxisInertiaTableConfig>(
                    this.SchedulerProvider,
                    this.Translator,
                    new MachineAxisInertiaTableConfigVm(this.Services),
                    "Inertia Table"
               );

        }

        /// <summary>
        /// Registers one watcher per MachineAxisConfig constructor argument, 26 in all. Each runs
        /// on SchedulerProvider, receives the same 250 argument, and is added to disposables so
        /// deactivation removes it. Every watcher has one shape: compare the new editor value with
        /// the matching part of this.Model and return if it is unchanged; otherwise build a full
        /// new MachineAxisConfig that copies the other 25 parts from this.Model and assign it.
        /// </summary>
        private void CreateWatchers(CompositeDisposable disposables)
        {
            // Index is constructor argument one. Example: the model holds 3 and the user enters 4.
            // The check fails, a config with index 4 and all other parts copied is stored, and the
            // Model refresh renames the node to "Axis 4".
            this.WatchVmValue(this.SchedulerProvider, x => x.IndexVm.UserInput.Value, (index) =>
            {
                // If the Model refresh's SetValue call feeds back into UserInput, the value
                // arriving here equals the model and the watcher returns. This check is what keeps
                // a model change from rebuilding the model again.
                if (index == this.Model.Index.Value)
                {
                    return;
                }
                // The arguments are positional and many share a type, so the order must match the
                // constructor exactly. Coordinate comes before axis type, and the minimum limit
                // before the maximum, unlike the property order above. Swapping two doubles or two
                // bools would still compile but store the wrong setting.
                this.Model = new MachineAxisConfig(
                                  index,
                                  this.Model.Coordinate.Value,
                                  this.Model.AxisType.Value,
                                  this.Model.FollowingError.Value,
                                  this.Model.MinFollowingError.Value,
                                  this.Model.MinLimit.Value,
                                  this.Model.MaxLimit.Value,
                                  this.Model.AllowMinLimitOverride.Value,
                                  this.Model.AllowMaxLimitOverride.Value,
                                  this.Model.MaxVelocity.Value,
                                  this.Model.MaxAcceleration.Value,
                                  this.Model.MaxJerk.Value,
                                  this.Model.AllowTrajParamOverride.Value,
                                  this.Model.JogRequiredHomeAxes.Value,
                                  this.Model.FakeAxis.Value,
                                  this.Model.InvertedAxis.Value,
                                  this.Model.HomingConfig,
                                  this.Model.EnableGpio,
                                  this.Model.FaultGpio,
                                  this.Model.PositiveLimitGpio,
                                  this.Model.NegativeLimitGpio,
                                  this.Model.StepgenConfig,
                                  this.Model.TandemEnableGpio,
                                  this.Model.TandemStepgenConfig,
                                  this.Model.EthercatAxisConfig,
                                  this.Model.InertiaTable
                               );
            },
            disposables,
            250);


            // Coordinate is argument two and is watched through the plain Value property. Strings
            // compare by content with ==, so re-entering the same text does not rebuild the model.
            this.WatchVmValue(this.SchedulerProvider, x => x.CoordinateVm.Value, (coord) =>
            {
                if (coord == this.Model.Coordinate.Value)
                {
                    return;
                }
                // Only the second argument differs from this.Model. Every other part, including
                // the nested sections, is read from the model as it stands at the moment this
                // lambda runs.
                this.Model = new MachineAxisConfig(
                                  this.Model.Index.Value,
                                  coord,
                                  this.Model.AxisType.Value,
                                  this.Model.FollowingError.Value,
                                  this.Model.MinFollowingError.Value,
                                  this.Model.MinLimit.Value,
                                  this.Model.MaxLimit.Value,
                                  this.Model.AllowMinLimitOverride.Value,
                                  this.Model.AllowMaxLimitOverride.Value,
                                  this.Model.MaxVelocity.Value,
                                  this.Model.MaxAcceleration.Value,
                                  this.Model.MaxJerk.Value,
                                  this.Model.AllowTrajParamOverride.Value,
                                  this.Model.JogRequiredHomeAxes.Value,
                                  this.Model.FakeAxis.Value,
                                  this.Model.InvertedAxis.Value,
                                  this.Model.HomingConfig,
                                  this.Model.EnableGpio,
                                  this.Model.FaultGpio,
                                  this.Model.PositiveLimitGpio,
                                  this.Model.NegativeLimitGpio,
                                  this.Model.StepgenConfig,
                                  this.Model.TandemEnableGpio,
                                  this.Model.TandemStepgenConfig,
                                  this.Model.EthercatAxisConfig,
                                  this.Model.InertiaTable
                                 );
            },
            disposables,
            250);

            // Axis type is argument three, placed after coordinate although its editor is declared
            // first.
            this.WatchVmValue(this.SchedulerProvider, x => x.AxisTypeVm.Value, (axistype) =>
            {
                if (axistype == this.Model.AxisType.Value)
                {
                    return;
                }
                // Every other argument is read from this.Model at the moment the lambda runs. If
                // an earlier watcher has already replaced Model, that edit is carried forward
                // rather than lost.
                this.Model = new MachineAxisConfig(
                                  this.Model.Index.Value,
                                  this.Model.Coordinate.Value,
                                  axistype,
                                  this.Model.FollowingError.Value,
                                  this.Model.MinFollowingError.Value,
                                  this.Model.MinLimit.Value,
                                  this.Model.MaxLimit.Value,
                                  this.Model.AllowMinLimitOverride.Value,
                                  this.Model.AllowMaxLimitOverride.Value,
                                  this.Model.MaxVelocity.Value,
                                  this.Model.MaxAcceleration.Value,
                                  this.Model.MaxJerk.Value,
                                  this.Model.AllowTrajParamOverride.Value,
                                  this.Model.JogRequiredHomeAxes.Value,
                                  this.Model.FakeAxis.Value,
                                  this.Model.InvertedAxis.Value,
                                  this.Model.HomingConfig,
                                  this.Model.EnableGpio,
                                  this.Model.FaultGpio,
                                  this.Model.PositiveLimitGpio,
                                  this.Model.NegativeLimitGpio,
                                  this.Model.StepgenConfig,
                                  this.Model.TandemEnableGpio,
                                  this.Model.TandemStepgenConfig,
                                  this.Model.EthercatAxisConfig,
                                  this.Model.InertiaTable
                                 );
            },
            disposables,
            250);

            // Following error is argument four. Double editors are compared with
            // DoubleExtensions.IsEqual, using that editor's ScaledVariance instead of ==, so the
            // decision to rebuild depends on that call rather than on exact equality.
            this.WatchVmValue(this.SchedulerProvider, x => x.FollowingErrorVm.UserInput.Value, (folerr) =>
                {
                    // Example: the model holds 0.5 and the user enters 0.5 again. IsEqual reports
                    // them equal and the watcher returns without touching Model.
                    if (DoubleExtensions.IsEqual(folerr, this.Model.FollowingError.Value, this.FollowingErrorVm.ScaledVariance))
                    {
                        return;
                    }
                    this.Model = new MachineAxisConfig(
                                       this.Model.Index.Value,
                                       this.Model.Coordinate.Value,
                                       this.Model.AxisType.Value,
                                       folerr,
                                       this.Model.MinFollowingError.Value,
                                       this.Model.MinLimit.Value,
                                       this.Model.MaxLimit.Value,
                                       this.Model.AllowMinLimitOverride.Value,
                                       this.Model.AllowMaxLimitOverride.Value,
                                       this.Model.MaxVelocity.Value,
                                       this.Model.MaxAcceleration.Value,
                                       this.Model.MaxJerk.Value,
                                       this.Model.AllowTrajParamOverride.Value,
                                       this.Model.JogRequiredHomeAxes.Value,
                                       this.Model.FakeAxis.Value,
                                       this.Model.InvertedAxis.Value,
                                       this.Model.HomingConfig,
                                       this.Model.EnableGpio,
                                       this.Model.FaultGpio,
                                       this.Model.PositiveLimitGpio,
                                       this.Model.NegativeLimitGpio,
                                       this.Model.StepgenConfig,
                                       this.Model.TandemEnableGpio,
                                       this.Model.TandemStepgenConfig,
                                       this.Model.EthercatAxisConfig,
                                       this.Model.InertiaTable
                                   );
                },
            disposables,
            250);

            // Minimum following error is argument five. It is compared using its own editor's
            // ScaledVariance, so each field's comparison follows its own editor rather than a
            // shared setting.
            this.WatchVmValue(this.SchedulerProvider, x => x.MinFollowingErrorVm.UserInput.Value, (minfolerr) =>
            {
                if (DoubleExtensions.IsEqual(minfolerr, this.Model.MinFollowingError.Value, this.MinFollowingErrorVm.ScaledVariance))
                {
                    return;
                }
                this.Model = new MachineAxisConfig(
                                   this.Model.Index.Value,
                                   this.Model.Coordinate.Value,
                                   this.Model.AxisType.Value,
                                   this.Model.FollowingError.Value,
                                   minfolerr,
                                   this.Model.MinLimit.Value,
                                   this.Model.MaxLimit.Value,
                                   this.Model.AllowMinLimitOverride.Value,
                                   this.Model.AllowMaxLimitOverride.Value,
                                   this.Model.MaxVelocity.Value,
                                   this.Model.MaxAcceleration.Value,
                                   this.Model.MaxJerk.Value,
                                   this.Model.AllowTrajParamOverride.Value,
                                   this.Model.JogRequiredHomeAxes.Value,
                                   this.Model.FakeAxis.Value,
                                   this.Model.InvertedAxis.Value,
                                   this.Model.HomingConfig,
                                   this.Model.EnableGpio,
                                   this.Model.FaultGpio,
                                   this.Model.PositiveLimitGpio,
                                   this.Model.NegativeLimitGpio,
                                   this.Model.StepgenConfig,
                                   this.Model.TandemEnableGpio,
                                   this.Model.TandemStepgenConfig,
                                   this.Model.EthercatAxisConfig,
                                   this.Model.InertiaTable
                                );
            },
            disposables,
            250);

            // Minimum limit is argument six. It comes before the maximum limit in the constructor
            // even though MaxLimitVm is declared and created first.
            this.WatchVmValue(this.SchedulerProvider, x => x.MinLimitVm.UserInput.Value, (minlim) =>
                {
                    if (DoubleExtensions.IsEqual(minlim, this.Model.MinLimit.Value, this.MinLimitVm.ScaledVariance))
                    {
                        return;
                    }
                    // minlim goes into the sixth slot and the current MaxLimit into the seventh.
                    // Nothing here compares the two, so a minimum above the maximum is stored
                    // exactly as entered.
                    this.Model = new MachineAxisConfig(
                                       this.Model.Index.Value,
                                       this.Model.Coordinate.Value,
                                       this.Model.AxisType.Value,
                                       this.Model.FollowingError.Value,
                                       this.Model.MinFollowingError.Value,
                                       minlim,
                                       this.Model.MaxLimit.Value,
                                       this.Model.AllowMinLimitOverride.Value,
                                       this.Model.AllowMaxLimitOverride.Value,
                                       this.Model.MaxVelocity.Value,
                                       this.Model.MaxAcceleration.Value,
                                       this.Model.MaxJerk.Value,
                                       this.Model.AllowTrajParamOverride.Value,
                                       this.Model.JogRequiredHomeAxes.Value,
                                       this.Model.FakeAxis.Value,
                                       this.Model.InvertedAxis.Value,
                                       this.Model.HomingConfig,
                                       this.Model.EnableGpio,
                                       this.Model.FaultGpio,
                                       this.Model.PositiveLimitGpio,
                                       this.Model.NegativeLimitGpio,
                                       this.Model.StepgenConfig,
                                       this.Model.TandemEnableGpio,
                                       this.Model.TandemStepgenConfig,
                                       this.Model.EthercatAxisConfig,
                                       this.Model.InertiaTable
                                   );
                },
            disposables,
            250);

            // Maximum limit is argument seven. Like every double watcher, it compares the typed
            // value with the model value, not with the text the box currently displays.
            this.WatchVmValue(this.SchedulerProvider, x => x.MaxLimitVm.UserInput.Value, (maxlim) =>
                {
                    if (DoubleExtensions.IsEqual(maxlim, this.Model.MaxLimit.Value, this.MaxLimitVm.ScaledVariance))
                    {
                        return;
                    }
                    this.Model = new MachineAxisConfig(
                                       this.Model.Index.Value,
                                       this.Model.Coordinate.Value,
                                       this.Model.AxisType.Value,
                                       this.Model.FollowingError.Value,
                                       this.Model.MinFollowingError.Value,
                                       this.Model.MinLimit.Value,
                                       maxlim,
                                       this.Model.AllowMinLimitOverride.Value,
                                       this.Model.AllowMaxLimitOverride.Value,
                                       this.Model.MaxVelocity.Value,
                                       this.Model.MaxAcceleration.Value,
                                       this.Model.MaxJerk.Value,
                                       this.Model.AllowTrajParamOverride.Value,
                                       this.Model.JogRequiredHomeAxes.Value,
                                       this.Model.FakeAxis.Value,
                                       this.Model.InvertedAxis.Value,
                                       this.Model.HomingConfig,
                                       this.Model.EnableGpio,
                                       this.Model.FaultGpio,
                                       this.Model.PositiveLimitGpio,
                                       this.Model.NegativeLimitGpio,
                                       this.Model.StepgenConfig,
                                       this.Model.TandemEnableGpio,
                                       this.Model.TandemStepgenConfig,
                                       this.Model.EthercatAxisConfig,
                                       this.Model.InertiaTable
                                   );
                },
            disposables,
            250);
            // The limit-override flags are arguments eight (minimum) and nine (maximum). Bools
            // compare exactly with ==, so only a real flip rebuilds the config.
            this.WatchVmValue(this.SchedulerProvider, x => x.AllowMinLimitOverrideVm.Value, (allowMin) =>
            {
                if (allowMin == this.Model.AllowMinLimitOverride.Value)
                {
                    return;
                }
                // allowMin fills the eighth slot and the current AllowMaxLimitOverride the ninth.
                // The two bools are adjacent and would compile if swapped.
                this.Model = new MachineAxisConfig(
                                   this.Model.Index.Value,
                                   this.Model.Coordinate.Value,
                                   this.Model.AxisType.Value,
                                   this.Model.FollowingError.Value,
                                   this.Model.MinFollowingError.Value,
                                   this.Model.MinLimit.Value,
                                   this.Model.MaxLimit.Value,
                                   allowMin,
                                   this.Model.AllowMaxLimitOverride.Value,
                                   this.Model.MaxVelocity.Value,
                                   this.Model.MaxAcceleration.Value,
                                   this.Model.MaxJerk.Value,
                                   this.Model.AllowTrajParamOverride.Value,
                                   this.Model.JogRequiredHomeAxes.Value,
                                   this.Model.FakeAxis.Value,
                                   this.Model.InvertedAxis.Value,
                                   this.Model.HomingConfig,
                                   this.Model.EnableGpio,
                                   this.Model.FaultGpio,
                                   this.Model.PositiveLimitGpio,
                                   this.Model.NegativeLimitGpio,
                                   this.Model.StepgenConfig,
                                   this.Model.TandemEnableGpio,
                                   this.Model.TandemStepgenConfig,
                                   this.Model.EthercatAxisConfig,
                                   this.Model.InertiaTable
                               );
            }, disposables, 250);
            // Mirrors the previous watcher for the maximum-limit override, which is argument nine.
            this.WatchVmValue(this.SchedulerProvider, x => x.AllowMaxLimitOverrideVm.Value, (allowMax) =>
            {
                if (allowMax == this.Model.AllowMaxLimitOverride.Value)
                {
                    return;
                }
                this.Model = new MachineAxisConfig(
                                   this.Model.Index.Value,
                                   this.Model.Coordinate.Value,
                                   this.Model.AxisType.Value,
                                   this.Model.FollowingError.Value,
                                   this.Model.MinFollowingError.Value,
                                   this.Model.MinLimit.Value,
                                   this.Model.MaxLimit.Value,
                                   this.Model.AllowMinLimitOverride.Value,
                                   allowMax,
                                   this.Model.MaxVelocity.Value,
                                   this.Model.MaxAcceleration.Value,
                                   this.Model.MaxJerk.Value,
                                   this.Model.AllowTrajParamOverride.Value,
                                   this.Model.JogRequiredHomeAxes.Value,
                                   this.Model.FakeAxis.Value,
                                   this.Model.InvertedAxis.Value,
                                   this.Model.HomingConfig,
                                   this.Model.EnableGpio,
                                   this.Model.FaultGpio,
                                   this.Model.PositiveLimitGpio,
                                   this.Model.NegativeLimitGpio,
                                   this.Model.StepgenConfig,
                                   this.Model.TandemEnableGpio,
                                   this.Model.TandemStepgenConfig,
                                   this.Model.EthercatAxisConfig,
                                   this.Model.InertiaTable
                               );
            }, disposables, 250);

            // Maximum velocity is argument ten. It starts the trajectory group, which continues
            // with acceleration and jerk in slots eleven and twelve.
            this.WatchVmValue(this.SchedulerProvider, x => x.MaxVelocityVm.UserInput.Value, (maxv) =>
                {
                    // Example: model velocity 100 and input 120 are not equal under IsEqual. A new
                    // config with 120 in slot ten is stored, and the Model refresh then calls
                    // MaxVelocityVm.SetValue(120).
                    if (DoubleExtensions.IsEqual(maxv, this.Model.MaxVelocity.Value, this.MaxVelocityVm.ScaledVariance))
                    {
                        return;
                    }
                    this.Model = new MachineAxisConfig(
                                       this.Model.Index.Value,
                                       this.Model.Coordinate.Value,
                                       this.Model.AxisType.Value,
                                       this.Model.FollowingError.Value,
                                       this.Model.MinFollowingError.Value,
                                       this.Model.MinLimit.Value,
                                       this.Model.MaxLimit.Value,
                                       this.Model.AllowMinLimitOverride.Value,
                                       this.Model.AllowMaxLimitOverride.Value,
                                       maxv,
                                       this.Model.MaxAcceleration.Value,
                                       this.Model.MaxJerk.Value,
                                       this.Model.AllowTrajParamOverride.Value,
                                       this.Model.JogRequiredHomeAxes.Value,
                                       this.Model.FakeAxis.Value,
                                       this.Model.InvertedAxis.Value,
                                       this.Model.HomingConfig,
                                       this.Model.EnableGpio,
                                       this.Model.FaultGpio,
                                       this.Model.PositiveLimitGpio,
                                       this.Model.NegativeLimitGpio,
                                       this.Model.StepgenConfig,
                                       this.Model.TandemEnableGpio,
                                       this.Model.TandemStepgenConfig,
                                       this.Model.EthercatAxisConfig,
                                       this.Model.InertiaTable
                                  );
                },
                disposables,
                250);

            // Maximum acceleration is argument eleven, compared using
            // MaxAccelerationVm.ScaledVariance.
            this.WatchVmValue(this.SchedulerProvider, x => x.MaxAccelerationVm.UserInput.Value, (maxa) =>
                {
                    if (DoubleExtensions.IsEqual(maxa, this.Model.MaxAcceleration.Value, this.MaxAccelerationVm.ScaledVariance))
                    {
                        return;
                    }
                    this.Model = new MachineAxisConfig(
                                       this.Model.Index.Value,
                                       this.Model.Coordinate.Value,
                                       this.Model.AxisType.Value,
                                       this.Model.FollowingError.Value,
                                       this.Model.MinFollowingError.Value,
                                       this.Model.MinLimit.Value,
                                       this.Model.MaxLimit.Value,
                                       this.Model.AllowMinLimitOverride.Value,
                                       this.Model.AllowMaxLimitOverride.Value,
                                       this.Model.MaxVelocity.Value,
                                       maxa,
                                       this.Model.MaxJerk.Value,
                                       this.Model.AllowTrajParamOverride.Value,
                                       this.Model.JogRequiredHomeAxes.Value,
                                       this.Model.FakeAxis.Value,
                                       this.Model.InvertedAxis.Value,
                                       this.Model.HomingConfig,
                                       this.Model.EnableGpio,
                                       this.Model.FaultGpio,
                                       this.Model.PositiveLimitGpio,
                                       this.Model.NegativeLimitGpio,
                                       this.Model.StepgenConfig,
                                       this.Model.TandemEnableGpio,
                                       this.Model.TandemStepgenConfig,
                                       this.Model.EthercatAxisConfig,
                                       this.Model.InertiaTable
                                  );
                },
                disposables,
                250);
            // Maximum jerk is argument twelve, the last of the double-valued watchers.
            this.WatchVmValue(this.SchedulerProvider, x => x.MaxJerkVm.UserInput.Value, (maxj) =>
                {
                    if (DoubleExtensions.IsEqual(maxj, this.Model.MaxJerk.Value, this.MaxJerkVm.ScaledVariance))
                    {
                        return;
                    }
                    this.Model = new MachineAxisConfig(
                                       this.Model.Index.Value,
                                       this.Model.Coordinate.Value,
                                       this.Model.AxisType.Value,
                                       this.Model.FollowingError.Value,
                                       this.Model.MinFollowingError.Value,
                                       this.Model.MinLimit.Value,
                                       this.Model.MaxLimit.Value,
                                       this.Model.AllowMinLimitOverride.Value,
                                       this.Model.AllowMaxLimitOverride.Value,
                                       this.Model.MaxVelocity.Value,
                                       this.Model.MaxAcceleration.Value,
                                       maxj,
                                       this.Model.AllowTrajParamOverride.Value,
                                       this.Model.JogRequiredHomeAxes.Value,
                                       this.Model.FakeAxis.Value,
                                       this.Model.InvertedAxis.Value,
                                       this.Model.HomingConfig,
                                       this.Model.EnableGpio,
                                       this.Model.FaultGpio,
                                       this.Model.PositiveLimitGpio,
                                       this.Model.NegativeLimitGpio,
                                       this.Model.StepgenConfig,
                                       this.Model.TandemEnableGpio,
                                       this.Model.TandemStepgenConfig,
                                       this.Model.EthercatAxisConfig,
                                       this.Model.InertiaTable
                                    );
                },
                disposables,
                250);

            // The trajectory override flag is argument thirteen. The model member is named
            // AllowTrajParamOverride while the editor is AllowTrajectoryParamOverrideVm, so a
            // search by one name will not find the other.
            this.WatchVmValue(this.SchedulerProvider, x => x.AllowTrajectoryParamOverrideVm.Value, (allowTrajOverride) =>
                {
                    if (allowTrajOverride == this.Model.AllowTrajParamOverride.Value)
                    {
                        return;
                    }
                    this.Model = new MachineAxisConfig(
                                       this.Model.Index.Value,
                                       this.Model.Coordinate.Value,
                                       this.Model.AxisType.Value,
                                       this.Model.FollowingError.Value,
                                       this.Model.MinFollowingError.Value,
                                       this.Model.MinLimit.Value,
                                       this.Model.MaxLimit.Value,
                                       this.Model.AllowMinLimitOverride.Value,
                                       this.Model.AllowMaxLimitOverride.Value,
                                       this.Model.MaxVelocity.Value,
                                       this.Model.MaxAcceleration.Value,
                                       this.Model.MaxJerk.Value,
                                       allowTrajOverride,
                                       this.Model.JogRequiredHomeAxes.Value,
                                       this.Model.FakeAxis.Value,
                                       this.Model.InvertedAxis.Value,
                                       this.Model.HomingConfig,
                                       this.Model.EnableGpio,
                                       this.Model.FaultGpio,
                                       this.Model.PositiveLimitGpio,
                                       this.Model.NegativeLimitGpio,
                                       this.Model.StepgenConfig,
                                       this.Model.TandemEnableGpio,
                                       this.Model.TandemStepgenConfig,
                                       this.Model.EthercatAxisConfig,
                                       this.Model.InertiaTable
                                     ); 
                },
                disposables,
                250);

            // JogRequiredHomeAxes is argument fourteen and is edited as a raw string. This class
            // stores whatever text the editor holds without parsing it.
            this.WatchVmValue(this.SchedulerProvider, x => x.JogRequiredHomeAxesVm.Value, (jogaxes) =>
                {
                    if (jogaxes == this.Model.JogRequiredHomeAxes.Value)
                    {
                        return;
                    }
                    this.Model = new MachineAxisConfig(
                                       this.Model.Index.Value,
                                       this.Model.Coordinate.Value,
                                       this.Model.AxisType.Value,
                                       this.Model.FollowingError.Value,
                                       this.Model.MinFollowingError.Value,
                                       this.Model.MinLimit.Value,
                                       this.Model.MaxLimit.Value,
                                       this.Model.AllowMinLimitOverride.Value,
                                       this.Model.AllowMaxLimitOverride.Value,
                                       this.Model.MaxVelocity.Value,
                                       this.Model.MaxAcceleration.Value,
                                       this.Model.MaxJerk.Value,
                                       this.Model.AllowTrajParamOverride.Value,
                                       jogaxes,
                                       this.Model.FakeAxis.Value,
                                       this.Model.InvertedAxis.Value,
                                       this.Model.HomingConfig,
                                       this.Model.EnableGpio,
                                       this.Model.FaultGpio,
                                       this.Model.PositiveLimitGpio,
                                       this.Model.NegativeLimitGpio,
                                       this.Model.StepgenConfig,
                                       this.Model.TandemEnableGpio,
                                       this.Model.TandemStepgenConfig,
                                       this.Model.EthercatAxisConfig,
                                       this.Model.InertiaTable
                                   );
                },
                disposables,
                250);

            // The fake-axis flag is argument fifteen.
            this.WatchVmValue(this.SchedulerProvider, x => x.FakeAxisVm.Value, (fakeaxis) =>
                {
                    if (fakeaxis == this.Model.FakeAxis.Value)
                    {
                        return;
                    }
                    this.Model = new MachineAxisConfig(
                                       this.Model.Index.Value,
                                       this.Model.Coordinate.Value,
                                       this.Model.AxisType.Value,
                                       this.Model.FollowingError.Value,
                                       this.Model.MinFollowingError.Value,
                                       this.Model.MinLimit.Value,
                                       this.Model.MaxLimit.Value,
                                       this.Model.AllowMinLimitOverride.Value,
                                       this.Model.AllowMaxLimitOverride.Value,
                                       this.Model.MaxVelocity.Value,
                                       this.Model.MaxAcceleration.Value,
                                       this.Model.MaxJerk.Value,
                                       this.Model.AllowTrajParamOverride.Value,
                                       this.Model.JogRequiredHomeAxes.Value,
                                       fakeaxis,
                                       this.Model.InvertedAxis.Value,
                                       this.Model.HomingConfig,
                                       this.Model.EnableGpio,
                                       this.Model.FaultGpio,
                                       this.Model.PositiveLimitGpio,
                                       this.Model.NegativeLimitGpio,
                                       this.Model.StepgenConfig,
                                       this.Model.TandemEnableGpio,
                                       this.Model.TandemStepgenConfig,
                                       this.Model.EthercatAxisConfig,
                                       this.Model.InertiaTable
                                   );
                },
                disposables,
                250);

            // The inverted-axis flag is argument sixteen and the last scalar setting. Everything
            // after it in the constructor is a nested section.
            this.WatchVmValue(this.SchedulerProvider, x => x.InvertedAxisVm.Value, (invertedaxis) =>
                {
                    if (invertedaxis == this.Model.InvertedAxis.Value)
                    {
                        return;
                    }
                    this.Model = new MachineAxisConfig(
                                       this.Model.Index.Value,
                                       this.Model.Coordinate.Value,
                                       this.Model.AxisType.Value,
                                       this.Model.FollowingError.Value,
                                       this.Model.MinFollowingError.Value,
                                       this.Model.MinLimit.Value,
                                       this.Model.MaxLimit.Value,
                                       this.Model.AllowMinLimitOverride.Value,
                                       this.Model.AllowMaxLimitOverride.Value,
                                       this.Model.MaxVelocity.Value,
                                       this.Model.MaxAcceleration.Value,
                                       this.Model.MaxJerk.Value,
                                       this.Model.AllowTrajParamOverride.Value,
                                       this.Model.JogRequiredHomeAxes.Value,
                                       this.Model.FakeAxis.Value,
                                       invertedaxis,
                                       this.Model.HomingConfig,
                                       this.Model.EnableGpio,
                                       this.Model.FaultGpio,
                                       this.Model.PositiveLimitGpio,
                                       this.Model.NegativeLimitGpio,
                                       this.Model.StepgenConfig,
                                       this.Model.TandemEnableGpio,
                                       this.Model.TandemStepgenConfig,
                                       this.Model.EthercatAxisConfig,
                                       this.Model.InertiaTable
                                   );
                },
                disposables,
                250);

            // Nested sections start at argument seventeen. These watchers read the child editor's
            // Model instead of a field value and compare with ==, so whether a section with equal
            // content counts as unchanged depends on how that config type defines ==.
            this.WatchVmValue(this.SchedulerProvider, x => x.HomingConfigVm.Model, (homeconf) =>
                {
                    // Example: after the homing editor publishes a changed section, homeconf
                    // differs from this.Model.HomingConfig. A new axis config is then built with
                    // homeconf in slot seventeen.
                    if (homeconf == this.Model.HomingConfig)
                    {
                        return;
                    }
                    this.Model = new MachineAxisConfig(
                                       this.Model.Index.Value,
                                       this.Model.Coordinate.Value,
                                       this.Model.AxisType.Value,
                                       this.Model.FollowingError.Value,
                                       this.Model.MinFollowingError.Value,
                                       this.Model.MinLimit.Value,
                                       this.Model.MaxLimit.Value,
                                       this.Model.AllowMinLimitOverride.Value,
                                       this.Model.AllowMaxLimitOverride.Value,
                                       this.Model.MaxVelocity.Value,
                                       this.Model.MaxAcceleration.Value,
                                       this.Model.MaxJerk.Value,
                                       this.Model.AllowTrajParamOverride.Value,
                                       this.Model.JogRequiredHomeAxes.Value,
                                       this.Model.FakeAxis.Value,
                                       this.Model.InvertedAxis.Value,
                                       homeconf,
                                       this.Model.EnableGpio,
                                       this.Model.FaultGpio,
                                       this.Model.PositiveLimitGpio,
                                       this.Model.NegativeLimitGpio,
                                       this.Model.StepgenConfig,
                                       this.Model.TandemEnableGpio,
                                       this.Model.TandemStepgenConfig,
                                       this.Model.EthercatAxisConfig,
                                       this.Model.InertiaTable
                                   );
                },
                disposables,
                250);

            // Enable GPIO is argument eighteen. From here on the watchers use a multi-line call
            // layout but behave the same as the ones above.
            this.WatchVmValue(
                this.SchedulerProvider,
                x => x.EnableGpioVm.Model,
                (engpio) =>
                {
                    // If the optional wrapper reports null, that value is compared like any other
                    // and, when it differs, stored in slot eighteen.
                    if (engpio == this.Model.EnableGpio)
                    {
                        return;
                    }
                    this.Model = new MachineAxisConfig(
                                       this.Model.Index.Value,
                                       this.Model.Coordinate.Value,
                                       this.Model.AxisType.Value,
                                       this.Model.FollowingError.Value,
                                       this.Model.MinFollowingError.Value,
                                       this.Model.MinLimit.Value,
                                       this.Model.MaxLimit.Value,
                                       this.Model.AllowMinLimitOverride.Value,
                                       this.Model.AllowMaxLimitOverride.Value,
                                       this.Model.MaxVelocity.Value,
                                       this.Model.MaxAcceleration.Value,
                                       this.Model.MaxJerk.Value,
                                       this.Model.AllowTrajParamOverride.Value,
                                       this.Model.JogRequiredHomeAxes.Value,
                                       this.Model.FakeAxis.Value,
                                       this.Model.InvertedAxis.Value,
                                       this.Model.HomingConfig,
                                       engpio,
                                       this.Model.FaultGpio,
                                       this.Model.PositiveLimitGpio,
                                       this.Model.NegativeLimitGpio,
                                       this.Model.StepgenConfig,
                                       this.Model.TandemEnableGpio,
                                       this.Model.TandemStepgenConfig,
                                       this.Model.EthercatAxisConfig,
                                       this.Model.InertiaTable
                                   );
                },
                disposables,
                250);

            // Fault GPIO is argument nineteen.
            this.WatchVmValue(
                this.SchedulerProvider,
                x => x.FaultGpioVm.Model,
                (faultgpio) =>
                {
                    if (faultgpio == this.Model.FaultGpio)
                    {
                        return;
                    }
                    this.Model = new MachineAxisConfig(
                                       this.Model.Index.Value,
                                       this.Model.Coordinate.Value,
                                       this.Model.AxisType.Value,
                                       this.Model.FollowingError.Value,
                                       this.Model.MinFollowingError.Value,
                                       this.Model.MinLimit.Value,
                                       this.Model.MaxLimit.Value,
                                       this.Model.AllowMinLimitOverride.Value,
                                       this.Model.AllowMaxLimitOverride.Value,
                                       this.Model.MaxVelocity.Value,
                                       this.Model.MaxAcceleration.Value,
                                       this.Model.MaxJerk.Value,
                                       this.Model.AllowTrajParamOverride.Value,
                                       this.Model.JogRequiredHomeAxes.Value,
                                       this.Model.FakeAxis.Value,
                                       this.Model.InvertedAxis.Value,
                                       this.Model.HomingConfig,
                                       this.Model.EnableGpio,
                                       faultgpio,
                                       this.Model.PositiveLimitGpio,
                                       this.Model.NegativeLimitGpio,
                                       this.Model.StepgenConfig,
                                       this.Model.TandemEnableGpio,
                                       this.Model.TandemStepgenConfig,
                                       this.Model.EthercatAxisConfig,
                                       this.Model.InertiaTable
                                   );
                },
                disposables,
                250);

            // Positive limit GPIO is argument twenty, followed by the negative limit in slot
            // twenty-one. Positive comes first here, the reverse of the MinLimit and MaxLimit
            // order.
            this.WatchVmValue(
                this.SchedulerProvider,
                x => x.PositiveLimitGpioVm.Model,
                (plimgpio) =>
                {
                    if (plimgpio == this.Model.PositiveLimitGpio)
                    {
                        return;
                    }
                    this.Model = new MachineAxisConfig(
                                       this.Model.Index.Value,
                                       this.Model.Coordinate.Value,
                                       this.Model.AxisType.Value,
                                       this.Model.FollowingError.Value,
                                       this.Model.MinFollowingError.Value,
                                       this.Model.MinLimit.Value,
                                       this.Model.MaxLimit.Value,
                                       this.Model.AllowMinLimitOverride.Value,
                                       this.Model.AllowMaxLimitOverride.Value,
                                       this.Model.MaxVelocity.Value,
                                       this.Model.MaxAcceleration.Value,
                                       this.Model.MaxJerk.Value,
                                       this.Model.AllowTrajParamOverride.Value,
                                       this.Model.JogRequiredHomeAxes.Value,
                                       this.Model.FakeAxis.Value,
                                       this.Model.InvertedAxis.Value,
                                       this.Model.HomingConfig,
                                       this.Model.EnableGpio,
                                       this.Model.FaultGpio,
                                       plimgpio,
                                       this.Model.NegativeLimitGpio,
                                       this.Model.StepgenConfig,
                                       this.Model.TandemEnableGpio,
                                       this.Model.TandemStepgenConfig,
                                       this.Model.EthercatAxisConfig,
                                       this.Model.InertiaTable
                                   );
                },
                disposables,
                250);

            // Negative limit GPIO is argument twenty-one.
            this.WatchVmValue(
                this.SchedulerProvider,
                x => x.NegativeLimitGpioVm.Model,
                (nlimgpio) =>
                {
                    if (nlimgpio == this.Model.NegativeLimitGpio)
                    {
                        return;
                    }
                    this.Model = new MachineAxisConfig(
                                       this.Model.Index.Value,
                                       this.Model.Coordinate.Value,
                                       this.Model.AxisType.Value,
                                       this.Model.FollowingError.Value,
                                       this.Model.MinFollowingError.Value,
                                       this.Model.MinLimit.Value,
                                       this.Model.MaxLimit.Value,
                                       this.Model.AllowMinLimitOverride.Value,
                                       this.Model.AllowMaxLimitOverride.Value,
                                       this.Model.MaxVelocity.Value,
                                       this.Model.MaxAcceleration.Value,
                                       this.Model.MaxJerk.Value,
                                       this.Model.AllowTrajParamOverride.Value,
                                       this.Model.JogRequiredHomeAxes.Value,
                                       this.Model.FakeAxis.Value,
                                       this.Model.InvertedAxis.Value,
                                       this.Model.HomingConfig,
                                       this.Model.EnableGpio,
                                       this.Model.FaultGpio,
                                       this.Model.PositiveLimitGpio,
                                       nlimgpio,
                                       this.Model.StepgenConfig,
                                       this.Model.TandemEnableGpio,
                                       this.Model.TandemStepgenConfig,
                                       this.Model.EthercatAxisConfig,
                                       this.Model.InertiaTable
                                   );
                },
                disposables,
                250);

            // The stepgen section is argument twenty-two. It sits between the limit inputs and the
            // tandem sections rather than next to the tandem stepgen.
            this.WatchVmValue(
                this.SchedulerProvider,
                x => x.StepgenConfigVm.Model,
                (stepgen) =>
                {
                    if (stepgen == this.Model.StepgenConfig)
                    {
                        return;
                    }
                    this.Model = new MachineAxisConfig(
                                       this.Model.Index.Value,
                                       this.Model.Coordinate.Value,
                                       this.Model.AxisType.Value,
                                       this.Model.FollowingError.Value,
                                       this.Model.MinFollowingError.Value,
                                       this.Model.MinLimit.Value,
                                       this.Model.MaxLimit.Value,
                                       this.Model.AllowMinLimitOverride.Value,
                                       this.Model.AllowMaxLimitOverride.Value,
                                       this.Model.MaxVelocity.Value,
                                       this.Model.MaxAcceleration.Value,
                                       this.Model.MaxJerk.Value,
                                       this.Model.AllowTrajParamOverride.Value,
                                       this.Model.JogRequiredHomeAxes.Value,
                                       this.Model.FakeAxis.Value,
                                       this.Model.InvertedAxis.Value,
                                       this.Model.HomingConfig,
                                       this.Model.EnableGpio,
                                       this.Model.FaultGpio,
                                       this.Model.PositiveLimitGpio,
                                       this.Model.NegativeLimitGpio,
                                       stepgen,
                                       this.Model.TandemEnableGpio,
                                       this.Model.TandemStepgenConfig,
                                       this.Model.EthercatAxisConfig,
                                       this.Model.InertiaTable
                                   );
                },
                disposables,
                250);

            // Tandem enable GPIO is argument twenty-three, kept separate from EnableGpio in slot
            // eighteen.
            this.WatchVmValue(
                this.SchedulerProvider,
                x => x.TandemEnableGpioVm.Model,
                (tanden) =>
                {
                    if (tanden == this.Model.TandemEnableGpio)
                    {
                        return;
                    }
                    this.Model = new MachineAxisConfig(
                                       this.Model.Index.Value,
                                       this.Model.Coordinate.Value,
                                       this.Model.AxisType.Value,
                                       this.Model.FollowingError.Value,
                                       this.Model.MinFollowingError.Value,
                                       this.Model.MinLimit.Value,
                                       this.Model.MaxLimit.Value,
                                       this.Model.AllowMinLimitOverride.Value,
                                       this.Model.AllowMaxLimitOverride.Value,
                                       this.Model.MaxVelocity.Value,
                                       this.Model.MaxAcceleration.Value,
                                       this.Model.MaxJerk.Value,
                                       this.Model.AllowTrajParamOverride.Value,
                                       this.Model.JogRequiredHomeAxes.Value,
                                       this.Model.FakeAxis.Value,
                                       this.Model.InvertedAxis.Value,
                                       this.Model.HomingConfig,
                                       this.Model.EnableGpio,
                                       this.Model.FaultGpio,
                                       this.Model.PositiveLimitGpio,
                                       this.Model.NegativeLimitGpio,
                                       this.Model.StepgenConfig,
                                       tanden,
                                       this.Model.TandemStepgenConfig,
                                       this.Model.EthercatAxisConfig,
                                       this.Model.InertiaTable
                                   );
                },
                disposables,
                250);

            // Tandem stepgen is argument twenty-four, separate from StepgenConfig in slot
            // twenty-two.
            this.WatchVmValue(
                this.SchedulerProvider,
                x => x.TandemStepgenConfigVm.Model,
                (tandstep) =>
                {
                    if (tandstep == this.Model.TandemStepgenConfig)
                    {
                        return;
                    }
                    this.Model = new MachineAxisConfig(
                                       this.Model.Index.Value,
                                       this.Model.Coordinate.Value,
                                       this.Model.AxisType.Value,
                                       this.Model.FollowingError.Value,
                                       this.Model.MinFollowingError.Value,
                                       this.Model.MinLimit.Value,
                                       this.Model.MaxLimit.Value,
                                       this.Model.AllowMinLimitOverride.Value,
                                       this.Model.AllowMaxLimitOverride.Value,
                                       this.Model.MaxVelocity.Value,
                                       this.Model.MaxAcceleration.Value,
                                       this.Model.MaxJerk.Value,
                                       this.Model.AllowTrajParamOverride.Value,
                                       this.Model.JogRequiredHomeAxes.Value,
                                       this.Model.FakeAxis.Value,
                                       this.Model.InvertedAxis.Value,
                                       this.Model.HomingConfig,
                                       this.Model.EnableGpio,
                                       this.Model.FaultGpio,
                                       this.Model.PositiveLimitGpio,
                                       this.Model.NegativeLimitGpio,
                                       this.Model.StepgenConfig,
                                       this.Model.TandemEnableGpio,
                                       tandstep,
                                       this.Model.EthercatAxisConfig,
                                       this.Model.InertiaTable
                                   );
                },
                disposables,
                250);

            // The EtherCAT section is argument twenty-five.
            this.WatchVmValue(
                this.SchedulerProvider,
                x => x.EthercatAxisConfigVm.Model,
                (ethercat) =>
                {
                    if (ethercat == this.Model.EthercatAxisConfig)
                    {
                        return;
                    }
                    this.Model = new MachineAxisConfig(
                                       this.Model.Index.Value,
                                       this.Model.Coordinate.Value,
                                       this.Model.AxisType.Value,
                                       this.Model.FollowingError.Value,
                                       this.Model.MinFollowingError.Value,
                                       this.Model.MinLimit.Value,
                                       this.Model.MaxLimit.Value,
                                       this.Model.AllowMinLimitOverride.Value,
                                       this.Model.AllowMaxLimitOverride.Value,
                                       this.Model.MaxVelocity.Value,
                                       this.Model.MaxAcceleration.Value,
                                       this.Model.MaxJerk.Value,
                                       this.Model.AllowTrajParamOverride.Value,
                                       this.Model.JogRequiredHomeAxes.Value,
                                       this.Model.FakeAxis.Value,
                                       this.Model.InvertedAxis.Value,
                                       this.Model.HomingConfig,
                                       this.Model.EnableGpio,
                                       this.Model.FaultGpio,
                                       this.Model.PositiveLimitGpio,
                                       this.Model.NegativeLimitGpio,
                                       this.Model.StepgenConfig,
                                       this.Model.TandemEnableGpio,
                                       this.Model.TandemStepgenConfig,
                                       ethercat,
                                       this.Model.InertiaTable
                                   );
                },
                disposables,
                250);

            // The inertia table is argument twenty-six, the final constructor slot.
            this.WatchVmValue(
                this.SchedulerProvider,
                x => x.InertiaTableVm.Model,
                (inertable) =>
                {
                    if (inertable == this.Model.InertiaTable)
                    {
                        return;
                    }
                    // inertable is the last argument. Adding a new setting to MachineAxisConfig
                    // means extending this call and the 25 others like it, each with the new value
                    // in the same position.
                    this.Model = new MachineAxisConfig(
                                       this.Model.Index.Value,
                                       this.Model.Coordinate.Value,
                                       this.Model.AxisType.Value,
                                       this.Model.FollowingError.Value,
                                       this.Model.MinFollowingError.Value,
                                       this.Model.MinLimit.Value,
                                       this.Model.MaxLimit.Value,
                                       this.Model.AllowMinLimitOverride.Value,
                                       this.Model.AllowMaxLimitOverride.Value,
                                       this.Model.MaxVelocity.Value,
                                       this.Model.MaxAcceleration.Value,
                                       this.Model.MaxJerk.Value,
                                       this.Model.AllowTrajParamOverride.Value,
                                       this.Model.JogRequiredHomeAxes.Value,
                                       this.Model.FakeAxis.Value,
                                       this.Model.InvertedAxis.Value,
                                       this.Model.HomingConfig,
                                       this.Model.EnableGpio,
                                       this.Model.FaultGpio,
                                       this.Model.PositiveLimitGpio,
                                       this.Model.NegativeLimitGpio,
                                       this.Model.StepgenConfig,
                                       this.Model.TandemEnableGpio,
                                       this.Model.TandemStepgenConfig,
                                       this.Model.EthercatAxisConfig,
                                       inertable
                                   );
                },
                disposables,
                250);
        }
    }
}
