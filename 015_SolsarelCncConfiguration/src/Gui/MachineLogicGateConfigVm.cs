/*
 * Edits one logic gate configuration through six field view models and keeps them in step with
 * Model in both directions. The constructor builds the field vms with translated titles and fills
 * them from a default config. While the view is active, a watcher on each field replaces Model
 * with a new config that differs only in that field, skipping values that already match. A Model
 * subscription on the dispatcher then writes every field back. AssignModel replaces the config
 * from outside and refreshes the fields directly.
 */
using System;
using System.Collections.ObjectModel;
using System.Reactive.Disposables;
using System.Reactive.Linq;
using Solsarel.Core.Gui;
using ReactiveUI;

namespace Solsarel.Cnc.Configuration.Gui
{
    public class MachineLogicGateConfigVm : MachineEditableVmBase<MachineLogicGateConfig>, IHierarchicalVm
    {
        #region IHierarchicalVm

        private string hierarchicalName_;
        private IHierarchicalVm selectedChild_;

        /// <inheritdoc />
        public string HierarchicalName
        {
            get => hierarchicalName_;
            set => this.RaiseAndSetIfChanged(ref hierarchicalName_, value);
        }

        /// <inheritdoc />
        public ReadOnlyObservableCollection<IHierarchicalVm> Children => null;

        /// <inheritdoc />
        /// <see cref="SelectedChild"/>
        public IHierarchicalVm SelectedChild
        {
            get => selectedChild_;
            set => this.RaiseAndSetIfChanged(ref selectedChild_, value);
        }

        #endregion IHierarchicalVm

        #region Config Vms

        /// <summary>
        /// Each field vm mirrors one field of Model; they are created once in the constructor, and
        /// afterwards only their values change.
        /// </summary>
        public TitledIntTextBoxVm PriorityVm { get; private set; }
        public TitledValueVm<string> InstanceNameOverrideVm { get; private set; }
        public TitledValueVm<string> InputNet1NameVm { get; private set; }
        public TitledValueVm<string> InputNet2NameVm { get; private set; }
        public TitledValueVm<string> OutputNetNameVm { get; private set; }
        public TitledValueVm<MachineLogicOperator> LogicOperatorVm { get; private set; }

        #endregion Config Vms

        #region Constructors

        public MachineLogicGateConfigVm(EditingVmCommonServices services)
            : base(services)
        {
            // The default config supplies both the starting values and the title keys translated
            // for each field vm, so Model has to be set before the vms are built.
            Model = MachineLogicGateConfig.GetDefaultConfig();

            // Priority accepts the full int range, so no entered number is rejected as out of
            // bounds.
            PriorityVm = new TitledIntTextBoxVm(
                Translator.Translate(Model.Priority.Title),
                SchedulerProvider,
                Translator,
                int.MinValue,
                int.MaxValue);
            InstanceNameOverrideVm = new TitledValueVm<string>()
            {
                Title = Translator.Translate(Model.InstanceNameOverride.Title),
            };
            InputNet1NameVm = new TitledValueVm<string>()
            {
                Title = Translator.Translate(Model.InputNet1Name.Title),
            };
            InputNet2NameVm = new TitledValueVm<string>()
            {
                Title = Translator.Translate(Model.InputNet2Name.Title),
            };
            OutputNetNameVm = new TitledValueVm<string>()
            {
                Title = Translator.Translate(Model.OutputNetName.Title),
            };
            LogicOperatorVm = new TitledValueVm<MachineLogicOperator>()
            {
                Title = Translator.Translate(Model.LogicOperator.Title),
            };

            // Fills the field vms right away so they hold the default values before the view first
            // activates.
            UpdateVmsWithConfig(Model);

            this.WhenActivated((disposables) =>
            {
                // Re-syncs on every activation: the subscriptions below are disposed on
                // deactivation, so a Model change made in the meantime did not reach the fields
                // through them.
                UpdateVmsWithConfig(Model);

                // Update model from UI
                this.WatchVmValue(
                    SchedulerProvider,
                    x => x.PriorityVm.UserInput.Value,
                    (priority) =>
                    {
                        // Skipping an unchanged priority avoids a new Model, which would otherwise
                        // push every field back through UpdateVmsWithConfig.
                        if (priority == Model.Priority.Value)
                        {
                            return;
                        }
                        // The constructor takes override name, priority, operator and the three
                        // net names in that order; each watcher copies the other five fields from
                        // the current Model and replaces only its own.
                        Model = new MachineLogicGateConfig(Model.InstanceNameOverride.Value, priority, Model.LogicOperator.Value, Model.InputNet1Name.Value, Model.InputNet2Name.Value, Model.OutputNetName.Value);
                    },
                    disposables);

                this.WatchVmValue(
                    SchedulerProvider,
                    x => x.InstanceNameOverrideVm.Value,
                    (name) =>
                    {
                        // Names are stored trimmed, and null stays null. Typing ' Gate1 ' builds a
                        // Model with 'Gate1'. The Model subscription then sets the vm to 'Gate1',
                        // and this watcher fires again. It finds the trimmed value equal to Model
                        // and returns, which ends the loop.
                        var trimmedName = name?.Trim();
                        if (trimmedName == Model.InstanceNameOverride.Value)
                        {
                            return;
                        }
                        Model = new MachineLogicGateConfig(trimmedName, Model.Priority.Value, Model.LogicOperator.Value, Model.InputNet1Name.Value, Model.InputNet2Name.Value, Model.OutputNetName.Value);
                    },
                    disposables);

                this.WatchVmValue(
                    SchedulerProvider,
                    x => x.LogicOperatorVm.Value,
                    (op) =>
                    {
                        // Reselecting the current operator leaves Model untouched.
                        if (op == Model.LogicOperator.Value)
                        {
                            return;
                        }
                        Model = new MachineLogicGateConfig(Model.InstanceNameOverride.Value, Model.Priority.Value, op, Model.InputNet1Name.Value, Model.InputNet2Name.Value, Model.OutputNetName.Value);
                    },
                    disposables);

                this.WatchVmValue(
                    SchedulerProvider,
                    x => x.InputNet1NameVm.Value,
                    (name) =>
                    {
                        var trimmedName = name?.Trim();
                        if (trimmedName == Model.InputNet1Name.Value)
                        {
                            return;
                        }
                        Model = new MachineLogicGateConfig(Model.InstanceNameOverride.Value, Model.Priority.Value, Model.LogicOperator.Value, trimmedName, Model.InputNet2Name.Value, Model.OutputNetName.Value);
                    },
                    disposables);

                this.WatchVmValue(
                    SchedulerProvider,
                    x => x.InputNet2NameVm.Value,
                    (name) =>
                    {
                        var trimmedName = name?.Trim();
                        if (trimmedName == Model.InputNet2Name.Value)
                        {
                            return;
                        }
                        Model = new MachineLogicGateConfig(Model.InstanceNameOverride.Value, Model.Priority.Value, Model.LogicOperator.Value, Model.InputNet1Name.Value, trimmedName, Model.OutputNetName.Value);
                    },
                    disposables);

                this.WatchVmValue(
                    SchedulerProvider,
                    x => x.OutputNetNameVm.Value,
                    (name) =>
                    {
                        var trimmedName = name?.Trim();
                        if (trimmedName == Model.OutputNetName.Value)
                        {
                            return;
                        }
                        Model = new MachineLogicGateConfig(Model.InstanceNameOverride.Value, Model.Priority.Value, Model.LogicOperator.Value, Model.InputNet1Name.Value, Model.InputNet2Name.Value, trimmedName);
                    },
                    disposables);

                // Update Vms from model
                this.WhenAnyValue(x => x.Model).ObserveOn(SchedulerProvider.Dispatcher)
                    .Subscribe((model) =>
                    {
                        // Every Model replacement made while active lands here, whether it comes
                        // from a watcher or from AssignModel, and is written back to the fields on
                        // the dispatcher.
                        UpdateVmsWithConfig(model);
                    }).DisposeWith(disposables);
            });
        }

        public override void AssignModel(MachineLogicGateConfig model)
        {
            // A null model is rejected here, whereas UpdateVmsWithConfig silently ignores null.
            if(model == null)
            {
                throw new ArgumentNullException(nameof(model));
            }
            base.AssignModel(model);
            // Refreshes from Model after the base call rather than from the argument, so the
            // fields show whatever the base assignment left in Model.
            UpdateVmsWithConfig(Model);
        }

        private void UpdateVmsWithConfig(MachineLogicGateConfig config)
        {
            if(config != null)
            {
                // The tree shows 'New Gate' when the override is null or empty, and otherwise the
                // override itself.
                HierarchicalName = string.IsNullOrEmpty(config.InstanceNameOverride.Value) ? "New Gate" : config.InstanceNameOverride.Value;
                // While active, each assignment here can fire the matching watcher; the equality
                // checks there stop it from building yet another Model.
                InstanceNameOverrideVm.Value = config.InstanceNameOverride.Value;
                PriorityVm.SetValue(config.Priority.Value);
                LogicOperatorVm.Value = config.LogicOperator.Value;
                InputNet1NameVm.Value = config.InputNet1Name.Value;
                InputNet2NameVm.Value = config.InputNet2Name.Value;
                OutputNetNameVm.Value = config.OutputNetName.Value;
            }
        }
        #endregion Constructors
    }
}
