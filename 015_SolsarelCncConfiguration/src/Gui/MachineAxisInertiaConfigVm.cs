/*
 * Edits one axis's inertia and servo-tuning settings. Twelve text-box view models mirror the
 * fields of an immutable MachineAxisInertiaConfig held in Model. While the view is active, each
 * user edit builds a whole new config with only that field replaced, and every change to Model is
 * written back into all twelve boxes on the dispatcher scheduler. Each watcher returns early when
 * the box already matches Model, so writing Model's values back into the boxes does not cause
 * another rebuild. AssignModel brings in a config from outside and refreshes the boxes at once,
 * even when the view is not active.
 */
using DynamicData;
using Solsarel.Core;
using Solsarel.Core.Gui;
using Newtonsoft.Json;
using ReactiveUI;
using System;
using System.Reactive.Concurrency;
using System.Reactive.Disposables;
using System.Reactive.Linq;
using Newtonsoft.Json.Linq;

namespace Solsarel.Cnc.Configuration.Gui
{
    /// <summary>
    /// Model is never mutated field by field; every edit replaces it with a newly constructed
    /// config.
    /// </summary>
    public class MachineAxisInertiaConfigVm : MachineEditableVmBase<MachineAxisInertiaConfig>
    {
        /// <summary>
        /// The three double boxes are assigned only in the constructor, like the nine integer boxes
        /// below.
        /// </summary>
        public TitledDoubleTextBoxVm MaxInertiaVm { get; private set; }
        public TitledDoubleTextBoxVm MaxVelocityVm { get; private set; }
        public TitledDoubleTextBoxVm MaxAccelerationVm { get; private set; }
        /// <summary>
        /// The nine integer tuning boxes share one accepted range, YASK_TUNE_MIN through 65535,
        /// which the constructor sets on each of them.
        /// </summary>
        public TitledIntTextBoxVm SpeedKVm { get; }
        public TitledIntTextBoxVm SpeedIVm { get; }
        public TitledIntTextBoxVm PositionKVm { get; }
        public TitledIntTextBoxVm InertiaVm { get; }
        public TitledIntTextBoxVm FrictionVm { get; }
        public TitledIntTextBoxVm FeedForwardVm { get; }
        public TitledIntTextBoxVm FirstTorqueTimeVm { get; }
        public TitledIntTextBoxVm ForwardTorqueLimitVm { get; }
        public TitledIntTextBoxVm ReverseTorqueLimitVm { get; }

        /// <summary>
        /// Lower bound shared by every integer tuning box; the upper bound 65535 is set per box
        /// next to it.
        /// </summary>
        private const int YASK_TUNE_MIN = -1;

        public MachineAxisInertiaConfigVm(EditingVmCommonServices services) : base(services)
        {
            // Model must exist before the boxes are built, because each box title is translated
            // from the matching field's Title.
            Model = MachineAxisInertiaConfig.GetDefaultConfig();

            // No limits beyond the full double range are applied to the three double boxes here.
            MaxInertiaVm = new TitledDoubleTextBoxVm(Translator.Translate(Model.MaxInertia.Title), SchedulerProvider, Translator, double.MinValue, double.MaxValue);
            // With the custom format "0.0###########", 2 shows as "2.0" and 0.125 as "0.125": one
            // integer digit and one decimal are always shown, and up to twelve decimals at most.
            MaxInertiaVm.SetValueFormat("0.0###########", DoubleTextFormat.PROGR_SIG_FIGS_MIN_LEN);
            MaxVelocityVm = new TitledDoubleTextBoxVm(Translator.Translate(Model.MaxVelocity.Title), SchedulerProvider, Translator, double.MinValue, double.MaxValue);
            MaxVelocityVm.SetValueFormat("0.0###########", DoubleTextFormat.PROGR_SIG_FIGS_MIN_LEN);
            MaxAccelerationVm = new TitledDoubleTextBoxVm(Translator.Translate(Model.MaxAcceleration.Title), SchedulerProvider, Translator, double.MinValue, double.MaxValue);
            MaxAccelerationVm.SetValueFormat("0.0###########", DoubleTextFormat.PROGR_SIG_FIGS_MIN_LEN);

            SpeedKVm = new TitledIntTextBoxVm(Translator.Translate(Model.SpeedK.Title), SchedulerProvider, Translator);
                // Example: 0 and 65535 are inside the accepted range, while -2 and 65536 are
                // outside it.
                SpeedKVm.UserInput.MinValue = YASK_TUNE_MIN; 
                SpeedKVm.UserInput.MaxValue = 65535;
            SpeedIVm = new TitledIntTextBoxVm(Translator.Translate(Model.SpeedI.Title), SchedulerProvider, Translator);
                SpeedIVm.UserInput.MinValue = YASK_TUNE_MIN; 
                SpeedIVm.UserInput.MaxValue = 65535;
            PositionKVm = new TitledIntTextBoxVm(Translator.Translate(Model.PositionK.Title), SchedulerProvider, Translator);
                PositionKVm.UserInput.MinValue = YASK_TUNE_MIN; 
                PositionKVm.UserInput.MaxValue = 65535;
            InertiaVm = new TitledIntTextBoxVm(Translator.Translate(Model.Inertia.Title), SchedulerProvider, Translator);
                InertiaVm.UserInput.MinValue = YASK_TUNE_MIN; 
                InertiaVm.UserInput.MaxValue = 65535;
            FrictionVm = new TitledIntTextBoxVm(Translator.Translate(Model.Friction.Title), SchedulerProvider, Translator);
                FrictionVm.UserInput.MinValue = YASK_TUNE_MIN; 
                FrictionVm.UserInput.MaxValue = 65535;
            FeedForwardVm = new TitledIntTextBoxVm(Translator.Translate(Model.FeedForward.Title), SchedulerProvider, Translator);
                FeedForwardVm.UserInput.MinValue = YASK_TUNE_MIN; 
                FeedForwardVm.UserInput.MaxValue = 65535;
            FirstTorqueTimeVm = new TitledIntTextBoxVm(Translator.Translate(Model.FirstTorqueTime.Title), SchedulerProvider, Translator);
                FirstTorqueTimeVm.UserInput.MinValue = YASK_TUNE_MIN; 
                FirstTorqueTimeVm.UserInput.MaxValue = 65535;
            ForwardTorqueLimitVm = new TitledIntTextBoxVm(Translator.Translate(Model.ForwardTorqueLimit.Title), SchedulerProvider, Translator);
                ForwardTorqueLimitVm.UserInput.MinValue = YASK_TUNE_MIN; 
                ForwardTorqueLimitVm.UserInput.MaxValue = 65535;
            ReverseTorqueLimitVm = new TitledIntTextBoxVm(Translator.Translate(Model.ReverseTorqueLimit.Title), SchedulerProvider, Translator);
                ReverseTorqueLimitVm.UserInput.MinValue = YASK_TUNE_MIN; 
                ReverseTorqueLimitVm.UserInput.MaxValue = 65535;

            // Fills the boxes right away, so they show the default values before the first
            // activation.
            UpdateVmsWithConfig(Model);
            // ReactiveUI runs this block on every activation and disposes everything added to
            // disposables on deactivation, so the watchers and the Model subscription exist only
            // while the view is active.
            this.WhenActivated((CompositeDisposable disposables) =>
            {
                // Refreshes again, because Model may have changed while the Model subscription
                // below was not attached.
                UpdateVmsWithConfig(Model);

                // Each watcher compares its box with the matching Model field. Only when they
                // differ does it replace Model with a new config that copies the other eleven
                // fields.
                this.WatchVmValue(SchedulerProvider, x => x.MaxInertiaVm.UserInput.Value, (maxinertia) =>
                {
                    // Doubles are compared within LIMIT_SCALED_VARIANCE rather than exactly, so a
                    // box value inside that tolerance of the current field counts as unchanged and
                    // leaves Model alone.
                    if (maxinertia.IsEqual(Model.MaxInertia.Value, MachineAxisInertiaConfig.LIMIT_SCALED_VARIANCE))
                    {
                        return;
                    }

                    // The constructor order is max inertia, max velocity, max acceleration, then
                    // the nine integer fields. Each watcher puts its own value in its own slot,
                    // and a misplaced argument would store the edit in the wrong field.
                    Model = new MachineAxisInertiaConfig(maxinertia, Model.MaxVelocity.Value, Model.MaxAcceleration.Value,
                        Model.SpeedK.Value, Model.SpeedI.Value, Model.PositionK.Value,
                        Model.Inertia.Value, Model.Friction.Value, Model.FeedForward.Value,
                        Model.FirstTorqueTime.Value, Model.ForwardTorqueLimit.Value, Model.ReverseTorqueLimit.Value);
                }, disposables);
                // Max acceleration is the third constructor argument, even though this watcher is
                // registered before the velocity one.
                this.WatchVmValue(SchedulerProvider, x => x.MaxAccelerationVm.UserInput.Value, (maxaccel) =>
                {
                    if (maxaccel.IsEqual(Model.MaxAcceleration.Value, MachineAxisInertiaConfig.LIMIT_SCALED_VARIANCE))
                    {
                        return;
                    }

                    Model = new MachineAxisInertiaConfig(Model.MaxInertia.Value, Model.MaxVelocity.Value, maxaccel,
                        Model.SpeedK.Value, Model.SpeedI.Value, Model.PositionK.Value,
                        Model.Inertia.Value, Model.Friction.Value, Model.FeedForward.Value,
                        Model.FirstTorqueTime.Value, Model.ForwardTorqueLimit.Value, Model.ReverseTorqueLimit.Value);
                }, disposables);
                // Max velocity goes in the second slot; the order of watcher registration does not
                // matter.
                this.WatchVmValue(SchedulerProvider, x => x.MaxVelocityVm.UserInput.Value, (maxv) =>
                {
                    if (maxv.IsEqual(Model.MaxVelocity.Value, MachineAxisInertiaConfig.LIMIT_SCALED_VARIANCE))
                    {
                        return;
                    }

                    Model = new MachineAxisInertiaConfig(Model.MaxInertia.Value, maxv, Model.MaxAcceleration.Value,
                        Model.SpeedK.Value, Model.SpeedI.Value, Model.PositionK.Value,
                        Model.Inertia.Value, Model.Friction.Value, Model.FeedForward.Value,
                        Model.FirstTorqueTime.Value, Model.ForwardTorqueLimit.Value, Model.ReverseTorqueLimit.Value);
                }, disposables);

                // Integer fields are compared exactly. The early return also swallows the echo
                // when UpdateVmsWithConfig writes Model's own value back into this box.
                this.WatchVmValue(SchedulerProvider, x => x.SpeedKVm.UserInput.Value, (int speedK) =>
                {
                    if (speedK == Model.SpeedK.Value)
                    {
                        return;
                    }

                    Model = new MachineAxisInertiaConfig(Model.MaxInertia.Value, Model.MaxVelocity.Value, Model.MaxAcceleration.Value,
                        speedK, Model.SpeedI.Value, Model.PositionK.Value,
                        Model.Inertia.Value, Model.Friction.Value, Model.FeedForward.Value,
                        Model.FirstTorqueTime.Value, Model.ForwardTorqueLimit.Value, Model.ReverseTorqueLimit.Value);
                }, disposables);
                // Same pattern: speedI replaces only the fifth argument.
                this.WatchVmValue(SchedulerProvider, x => x.SpeedIVm.UserInput.Value, (int speedI) =>
                {
                    if (speedI == Model.SpeedI.Value)
                    {
                        return;
                    }

                    Model = new MachineAxisInertiaConfig(Model.MaxInertia.Value, Model.MaxVelocity.Value, Model.MaxAcceleration.Value,
                        Model.SpeedK.Value, speedI, Model.PositionK.Value,
                        Model.Inertia.Value, Model.Friction.Value, Model.FeedForward.Value,
                        Model.FirstTorqueTime.Value, Model.ForwardTorqueLimit.Value, Model.ReverseTorqueLimit.Value);
                }, disposables);
                // posK replaces only the sixth argument, PositionK.
                this.WatchVmValue(SchedulerProvider, x => x.PositionKVm.UserInput.Value, (int posK) =>
                {
                    if (posK == Model.PositionK.Value)
                    {
                        return;
                    }

                    Model = new MachineAxisInertiaConfig(Model.MaxInertia.Value, Model.MaxVelocity.Value, Model.MaxAcceleration.Value,
                        Model.SpeedK.Value, Model.SpeedI.Value, posK,
                        Model.Inertia.Value, Model.Friction.Value, Model.FeedForward.Value,
                        Model.FirstTorqueTime.Value, Model.ForwardTorqueLimit.Value, Model.ReverseTorqueLimit.Value);
                }, disposables);
                // inertia replaces only the seventh argument.
                this.WatchVmValue(SchedulerProvider, x => x.InertiaVm.UserInput.Value, (int inertia) =>
                {
                    if (inertia == Model.Inertia.Value)
                    {
                        return;
                    }

                    Model = new MachineAxisInertiaConfig(Model.MaxInertia.Value, Model.MaxVelocity.Value, Model.MaxAcceleration.Value,
                        Model.SpeedK.Value, Model.SpeedI.Value, Model.PositionK.Value,
                        inertia, Model.Friction.Value, Model.FeedForward.Value,
                        Model.FirstTorqueTime.Value, Model.ForwardTorqueLimit.Value, Model.ReverseTorqueLimit.Value);
                }, disposables);
                // friction replaces only the eighth argument.
                this.WatchVmValue(SchedulerProvider, x => x.FrictionVm.UserInput.Value, (int friction) =>
                {
                    if (friction == Model.Friction.Value)
                    {
                        return;
                    }

                    Model = new MachineAxisInertiaConfig(Model.MaxInertia.Value, Model.MaxVelocity.Value, Model.MaxAcceleration.Value,
                        Model.SpeedK.Value, Model.SpeedI.Value, Model.PositionK.Value,
                        Model.Inertia.Value, friction, Model.FeedForward.Value,
                        Model.FirstTorqueTime.Value, Model.ForwardTorqueLimit.Value, Model.ReverseTorqueLimit.Value);
                }, disposables);
                // feedforward replaces only the ninth argument.
                this.WatchVmValue(SchedulerProvider, x => x.FeedForwardVm.UserInput.Value, (int feedforward) =>
                {
                    if (feedforward == Model.FeedForward.Value)
                    {
                        return;
                    }

                    Model = new MachineAxisInertiaConfig(Model.MaxInertia.Value, Model.MaxVelocity.Value, Model.MaxAcceleration.Value,
                        Model.SpeedK.Value, Model.SpeedI.Value, Model.PositionK.Value,
                        Model.Inertia.Value, Model.Friction.Value, feedforward,
                        Model.FirstTorqueTime.Value, Model.ForwardTorqueLimit.Value, Model.ReverseTorqueLimit.Value);
                }, disposables);
                // firstTorqueTime replaces only the tenth argument.
                this.WatchVmValue(SchedulerProvider, x => x.FirstTorqueTimeVm.UserInput.Value, (int firstTorqueTime) =>
                {
                    if (firstTorqueTime == Model.FirstTorqueTime.Value)
                    {
                        return;
                    }

                    Model = new MachineAxisInertiaConfig(Model.MaxInertia.Value, Model.MaxVelocity.Value, Model.MaxAcceleration.Value,
                        Model.SpeedK.Value, Model.SpeedI.Value, Model.PositionK.Value,
                        Model.Inertia.Value, Model.Friction.Value, Model.FeedForward.Value,
                        firstTorqueTime, Model.ForwardTorqueLimit.Value, Model.ReverseTorqueLimit.Value);
                }, disposables);
                // forwardTorque replaces only the eleventh argument.
                this.WatchVmValue(SchedulerProvider, x => x.ForwardTorqueLimitVm.UserInput.Value, (int forwardTorque) =>
                {
                    if (forwardTorque == Model.ForwardTorqueLimit.Value)
                    {
                        return;
                    }

                    Model = new MachineAxisInertiaConfig(Model.MaxInertia.Value, Model.MaxVelocity.Value, Model.MaxAcceleration.Value,
                        Model.SpeedK.Value, Model.SpeedI.Value, Model.PositionK.Value,
                        Model.Inertia.Value, Model.Friction.Value, Model.FeedForward.Value,
                        Model.FirstTorqueTime.Value, forwardTorque, Model.ReverseTorqueLimit.Value);
                }, disposables);
                // reverseTorque replaces only the last argument.
                this.WatchVmValue(SchedulerProvider, x => x.ReverseTorqueLimitVm.UserInput.Value, (int reverseTorque) =>
                {
                    if (reverseTorque == Model.ReverseTorqueLimit.Value)
                    {
                        return;
                    }

                    Model = new MachineAxisInertiaConfig(Model.MaxInertia.Value, Model.MaxVelocity.Value, Model.MaxAcceleration.Value,
                        Model.SpeedK.Value, Model.SpeedI.Value, Model.PositionK.Value,
                        Model.Inertia.Value, Model.Friction.Value, Model.FeedForward.Value,
                        Model.FirstTorqueTime.Value, Model.ForwardTorqueLimit.Value, reverseTorque);
                }, disposables);

                // Any assignment to Model, whether from a watcher above or from AssignModel, is
                // pushed into all twelve boxes on the dispatcher. The box that was just edited
                // already holds the new value, so its watcher sees no difference and stops.
                this.WhenAnyValue(x => x.Model)
                    .ObserveOn(SchedulerProvider.Dispatcher)
                    .Subscribe((MachineAxisInertiaConfig config) =>
                    {
                        UpdateVmsWithConfig(config);
                    })
                    .DisposeWith(disposables);
            });
        }

        /// <summary>
        /// Copies every field of config into its box. A null config is ignored and leaves the boxes
        /// unchanged.
        /// </summary>
        private void UpdateVmsWithConfig(MachineAxisInertiaConfig? config)
        {
            if (null != config)
            {
                MaxInertiaVm.SetValue(config.MaxInertia.Value);
                MaxVelocityVm.SetValue(config.MaxVelocity.Value);
                MaxAccelerationVm.SetValue(config.MaxAcceleration.Value);
                SpeedKVm.SetValue(config.SpeedK.Value);
                SpeedIVm.SetValue(config.SpeedI.Value);
                PositionKVm.SetValue(config.PositionK.Value);
                InertiaVm.SetValue(config.Inertia.Value);
                FrictionVm.SetValue(config.Friction.Value);
                FeedForwardVm.SetValue(config.FeedForward.Value);
                FirstTorqueTimeVm.SetValue(config.FirstTorqueTime.Value);
                ForwardTorqueLimitVm.SetValue(config.ForwardTorqueLimit.Value);
                ReverseTorqueLimitVm.SetValue(config.ReverseTorqueLimit.Value);
            }
        }

        /// <summary>
        /// Unlike the table view model, this one rejects null. It refreshes the boxes directly
        /// instead of waiting for the Model subscription, which exists only while the view is
        /// active.
        /// </summary>
        public override void AssignModel(MachineAxisInertiaConfig model)
        {
            if (null == model)
            {
                throw new ArgumentNullException(nameof(model));
            }

            // The refresh below reads Model, not the argument, so it shows whatever this base call
            // left in Model.
            base.AssignModel(model);

            UpdateVmsWithConfig(Model);
        }
    }
}
