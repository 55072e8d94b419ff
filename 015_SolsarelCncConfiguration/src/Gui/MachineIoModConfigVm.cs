/*
 * Edits an IO module configuration, with cycle time and tool table as editable fields and a
 * translated IO title. While the view is active, each watcher replaces Model with a new config
 * when the edited value differs from the model. A Model subscription writes the editable fields
 * back on the dispatcher. Cycle time is compared with a tolerance, not exact equality, so small
 * floating-point differences in the text box round trip do not create a new model.
 */
using System;
using System.Collections.ObjectModel;
using System.Linq.Expressions;
using System.Reactive.Disposables;
using System.Reactive.Linq;
using Solsarel.Core;
using Solsarel.Core.Gui;
using ReactiveUI;

namespace Solsarel.Cnc.Configuration.Gui
{
    public class MachineIoModConfigVm : MachineEditableVmBase<MachineIoModConfig>, IHierarchicalVm
    {
        private IHierarchicalVm selectedChild_;

        public string HierarchicalName
        {
            get
            {
                return Model?.ComponentConfigTitle;
            }
        }

        public ReadOnlyObservableCollection<IHierarchicalVm> Children
        {
            get
            {
                return null;
            }
        }

        public IHierarchicalVm SelectedChild
        {
            get
            {
                return selectedChild_;
            }

            set
            {
                this.RaiseAndSetIfChanged(ref selectedChild_, value);
            }
        }

        public TitledValueVm<string> IoVm { get; private set; }
        public TitledDoubleTextBoxVm CycleTimeVm { get; private set; }
        public TitledValueVm<string> ToolTableVm { get; private set; }

        public MachineIoModConfigVm(EditingVmCommonServices services) : base(services)
        {
            Model = MachineIoModConfig.GetDefaultConfig();

            // IoVm gets its title and value only here. Neither the watchers nor
            // UpdateVmsWithConfig read or write it.
            IoVm = new TitledValueVm<string> { Title = Translator.Translate(Model.Io.Title), Value = Model.Io.Value };
            // Cycle time input is limited to the range 0 through double.MaxValue.
            CycleTimeVm = new TitledDoubleTextBoxVm(Translator.Translate(Model.CycleTime.Title), SchedulerProvider, Translator, 0,  double.MaxValue);
            // The format shows at least one decimal and up to twelve.
            CycleTimeVm.SetValueFormat("0.0###########", 12);
            ToolTableVm = new TitledValueVm<string>() { Title = Translator.Translate(Model.ToolTable.Title) };

            this.WhenActivated(disposables =>
            {
                UpdateVmsWithConfig(Model);

                this.WatchVmValue(SchedulerProvider, x => x.CycleTimeVm.UserInput.Value, cycle =>
                {
                    // Equality uses IsEqual with the tolerance constant from the model class. A
                    // value that differs by less than that tolerance keeps the current model.
                    if (cycle.IsEqual(Model.CycleTime.Value, MachineIoModConfig.CYCLE_SCALED_VAR))
                    {
                        return;
                    }

                    // The constructor takes only cycle time and tool table, so a rebuild carries
                    // over just these two values.
                    Model = new MachineIoModConfig(cycle, Model.ToolTable.Value);
                }, disposables);

                this.WatchVmValue(SchedulerProvider, x => x.ToolTableVm.Value, tooltable =>
                {
                    if (tooltable == Model.ToolTable.Value)
                    {
                        return;
                    }

                    Model = new MachineIoModConfig(Model.CycleTime.Value, tooltable);
                }, disposables);

                this.WhenAnyValue(x => x.Model)
                    .ObserveOn(SchedulerProvider.Dispatcher)
                    .Subscribe(model => { UpdateVmsWithConfig(model); })
                    .DisposeWith(disposables);
            });
        }

        public override void AssignModel(MachineIoModConfig model)
        {
            if (model == null)
            {
                throw new ArgumentNullException(nameof(model));
            }
            
            base.AssignModel(model);

            UpdateVmsWithConfig(Model);
        }

        private void UpdateVmsWithConfig(MachineIoModConfig config)
        {
            if (config != null)
            {
                // SetValue is used because the cycle time is held in a text box view model with
                // its own formatted input.
                CycleTimeVm.SetValue(config.CycleTime.Value);
                ToolTableVm.Value = config.ToolTable.Value;
            }
        }
    }
}
