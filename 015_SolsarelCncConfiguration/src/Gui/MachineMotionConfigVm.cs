/*
 * Edits a MachineMotionConfig through titled text-box and value view models, starting from the
 * default config. While the view is active, the four numeric editors and the kinematics editor are
 * watched. A value that differs from the model builds a new MachineMotionConfig with that one
 * field replaced and the others copied from the current Model. Every Model change, from an edit or
 * from AssignModel, is pushed back into the editors by UpdateVmsWithConfig. The equality checks in
 * each watcher end that loop, because a value written back already equals the model.
 */
using System;
using System.Collections.ObjectModel;
using System.Reactive.Disposables;
using System.Reactive.Linq;
using Solsarel.Core;
using Solsarel.Core.Gui;
using Solsarel.Core.Reactive;
using Solsarel.Core.Translation;
using ReactiveUI;

namespace Solsarel.Cnc.Configuration.Gui
{
    public class MachineMotionConfigVm : MachineEditableVmBase<MachineMotionConfig>, IHierarchicalVm
    {
        private IHierarchicalVm selectedChild_;

        /// <summary>
        /// Returns null while Model is null.
        /// </summary>
        public string HierarchicalName => Model?.ComponentConfigTitle;

        /// <summary>
        /// Null rather than an empty collection; this node never has child nodes.
        /// </summary>
        public ReadOnlyObservableCollection<IHierarchicalVm> Children => null;

        public IHierarchicalVm SelectedChild
        {
            get => selectedChild_;
            set => this.RaiseAndSetIfChanged(ref selectedChild_, value);
        }

        public TitledValueVm<string> MotionVm
        {
            get;
            private set;
        }

        public TitledValueVm<string> KinematicsVm
        {
            get;
            private set;
        }

        public TitledDoubleTextBoxVm CommunicationTimeoutVm
        {
            get;
            private set;
        }

        public TitledDoubleTextBoxVm CommunicationWaitVm
        {
            get;
            private set;
        }

        public TitledIntTextBoxVm PeriodNsVm
        {
            get;
            private set;
        }

        public TitledIntTextBoxVm NumDioVm
        {
            get;
            private set;
        }

        public MachineMotionConfigVm(EditingVmCommonServices services)
            : base(services)
        {
            // Model must be set before the editors are built, because their titles are read from
            // Model's field titles.
            Model = MachineMotionConfig.GetDefaultConfig();

            MotionVm = new TitledValueVm<string>
            {
                Title = Translator.Translate(Model.Motion.Title),
                Value = Model.Motion.Value,
            };

            KinematicsVm = new TitledValueVm<string>
            {
                Title = Translator.Translate(Model.Kinematics.Title),
                Value = Model.Kinematics.Value,
            };

            CommunicationTimeoutVm = new TitledDoubleTextBoxVm(
                Translator.Translate(Model.CommunicationTimeout.Title),
                SchedulerProvider,
                Translator,
                0.0,
                double.MaxValue);

            // This format keeps at least one decimal and up to twelve: 2 shows as "2.0" and 0.125
            // as "0.125".
            CommunicationTimeoutVm.SetValueFormat("0.0###########", 12);

            CommunicationWaitVm = new TitledDoubleTextBoxVm(
                Translator.Translate(Model.CommunicationWait.Title),
                SchedulerProvider,
                Translator,
                0.0,
                double.MaxValue);

            CommunicationWaitVm.SetValueFormat("0.0###########", 12);

            PeriodNsVm = new TitledIntTextBoxVm(
                Translator.Translate(Model.PeriodNs.Title),
                SchedulerProvider,
                Translator,
                0,
                int.MaxValue);

            NumDioVm = new TitledIntTextBoxVm(
                Translator.Translate(Model.NumDio.Title),
                SchedulerProvider,
                Translator,
                0,
                int.MaxValue);

            // Everything registered here is tied to the activation's disposables, so the watches
            // stop when the view deactivates. The first call shows the current model before any
            // watch starts.
            this.WhenActivated(disposables =>
            {
                UpdateVmsWithConfig(Model);

                this.WatchVmValue(SchedulerProvider, x => x.CommunicationTimeoutVm.UserInput.Value, commtimeout =>
                {
                    // The comparison is made within the editor's ScaledVariance, not exactly. A
                    // difference inside that tolerance leaves the model untouched, so no new
                    // config is created.
                    if (commtimeout.IsEqual(Model.CommunicationTimeout.Value, CommunicationTimeoutVm.ScaledVariance))
                    {
                        return;
                    }

                    // The config is replaced with a new instance, never mutated, so the Model
                    // change notification fires and the WhenAnyValue subscription below refreshes
                    // the editors.
                    Model = new MachineMotionConfig(
                        commtimeout,
                        Model.CommunicationWait.Value,
                        Model.PeriodNs.Value,
                        Model.NumDio.Value,
                        Model.Kinematics.Value);
                }, disposables, 250.0);

                this.WatchVmValue(SchedulerProvider, x => x.CommunicationWaitVm.UserInput.Value, commwait =>
                {
                    if (commwait.IsEqual(Model.CommunicationWait.Value, CommunicationWaitVm.ScaledVariance))
                    {
                        return;
                    }

                    Model = new MachineMotionConfig(
                        Model.CommunicationTimeout.Value,
                        commwait,
                        Model.PeriodNs.Value,
                        Model.NumDio.Value,
                        Model.Kinematics.Value);
                }, disposables, 250.0);

                this.WatchVmValue(SchedulerProvider, x => x.PeriodNsVm.UserInput.Value, periodns =>
                {
                    // Integer values are compared exactly; an equal value returns without building
                    // a new config.
                    if (periodns == Model.PeriodNs.Value)
                    {
                        return;
                    }

                    Model = new MachineMotionConfig(
                        Model.CommunicationTimeout.Value,
                        Model.CommunicationWait.Value,
                        periodns,
                        Model.NumDio.Value,
                        Model.Kinematics.Value);
                }, disposables, 250.0);

                this.WatchVmValue(SchedulerProvider, x => x.NumDioVm.UserInput.Value, numdio =>
                {
                    if (numdio == Model.NumDio.Value)
                    {
                        return;
                    }

                    Model = new MachineMotionConfig(
                        Model.CommunicationTimeout.Value,
                        Model.CommunicationWait.Value,
                        Model.PeriodNs.Value,
                        numdio,
                        Model.Kinematics.Value);
                }, disposables, 250.0);

                // Kinematics is watched on Value directly rather than on a UserInput, and strings
                // are compared with ordinal equality.
                this.WatchVmValue(SchedulerProvider, x => x.KinematicsVm.Value, kinematics =>
                {
                    if (kinematics == Model.Kinematics.Value)
                    {
                        return;
                    }

                    Model = new MachineMotionConfig(
                        Model.CommunicationTimeout.Value,
                        Model.CommunicationWait.Value,
                        Model.PeriodNs.Value,
                        Model.NumDio.Value,
                        kinematics);
                }, disposables, 250.0);

                // Writes each new model back into the editors on the dispatcher. Writing the same
                // values triggers the watchers again, but their equality checks then return early.
                this.WhenAnyValue(x => x.Model)
                    .ObserveOn(SchedulerProvider.Dispatcher)
                    .Subscribe(model => UpdateVmsWithConfig(model))
                    .DisposeWith(disposables);
            });
        }

        /// <summary>
        /// Refreshes the editors directly, because the Model subscription above exists only while
        /// the view is active. A null model throws before the base class sees it.
        /// </summary>
        public override void AssignModel(MachineMotionConfig model)
        {
            if (model == null)
            {
                throw new ArgumentNullException(nameof(model));
            }

            base.AssignModel(model);

            UpdateVmsWithConfig(Model);
        }

        /// <summary>
        /// A null config is ignored and leaves the editors as they are.
        /// </summary>
        private void UpdateVmsWithConfig(MachineMotionConfig config)
        {
            if (config != null)
            {
                CommunicationTimeoutVm.SetValue(config.CommunicationTimeout.Value);
                CommunicationWaitVm.SetValue(config.CommunicationWait.Value);
                PeriodNsVm.SetValue(config.PeriodNs.Value);
                NumDioVm.SetValue(config.NumDio.Value);
                KinematicsVm.Value = config.Kinematics.Value;
            }
        }
    }
}
