/*
 * Edits a HAL GUI pin configuration by keeping one titled value view model per model field, plus
 * an optional child GPIO editor, in sync with Model. While the view is active, each field watcher
 * replaces Model with a new config in which only that field differs. It returns early when the
 * value already matches the model. A subscription to Model writes every new config back into the
 * field view models on the dispatcher. Because of the early return, that write-back stops instead
 * of creating another model. AssignModel gives the child GPIO to its editor before the base
 * assignment and then refreshes the fields.
 */
using System;
using System.Linq.Expressions;
using System.Reactive.Disposables;
using System.Reactive.Linq;
using Solsarel.Core.Gui;
using ReactiveUI;

namespace Solsarel.Cnc.Configuration.Gui
{
    public class MachineHalGuiPinConfigVm : MachineEditableVmBase<MachineHalGuiPinConfig>
    {
        public TitledValueVm<string> NameVm { get; private set; }
        public TitledValueVm<bool> IsOutputVm { get; private set; }
        public TitledValueVm<string> PinTypeVm { get; private set; }
        public TitledValueVm<string> NetVm { get; private set; }
        public TitledValueVm<string> ChildOverrideVm { get; private set; }
        public OptionalEditableVm<MachineGpioConfig> ChildGpioVm { get; private set; }

        public MachineHalGuiPinConfigVm(EditingVmCommonServices services) : base(services)
        {
            // The default config is created first because the titles of the field view models
            // below are read from it.
            Model = MachineHalGuiPinConfig.GetDefaultConfig();

            NameVm = new TitledValueVm<string> { Title = Translator.Translate(Model.Name.Title) };
            IsOutputVm = new TitledValueVm<bool> { Title = Translator.Translate(Model.IsOutput.Title) };
            PinTypeVm = new TitledValueVm<string> { Title = Translator.Translate(Model.PinType.Title) };
            NetVm = new TitledValueVm<string> { Title = Translator.Translate(Model.Net.Title) };
            ChildOverrideVm = new TitledValueVm<string> { Title = Translator.Translate(Model.ChildOverride.Title) };
            // The GPIO editor wraps a MachineGpioConfigVm, and its Model property is the value
            // watched further down to rebuild this config.
            ChildGpioVm = new OptionalEditableVm<MachineGpioConfig>(SchedulerProvider, Translator, new MachineGpioConfigVm(Services), Translator.Translate("Child GPIO"));

            this.WhenActivated(disposables =>
            {
				// The watchers are disposed while the view is inactive, so the fields are
				// refreshed from Model again each time the view is activated.
				UpdateVmsFromConfig(Model);

                // The child editor is re-seeded with the current model's GPIO on each activation,
                // as well as in AssignModel.
                ChildGpioVm.AssignModel(Model.ChildGpio);

                this.WatchVmValue(SchedulerProvider, x => x.NameVm.Value, name =>
                {
                    // This guard ends the cycle of Model change, write-back to NameVm, and watcher
                    // call once the value already matches.
                    if (name == Model.Name.Value)
                    {
                        return;
                    }

                    // The constructor takes its arguments as name, net, pin type, is-output, child
                    // GPIO, child override. This order differs from the order of the properties,
                    // so every rebuild below must keep to it.
                    Model = new MachineHalGuiPinConfig(name,
                        Model.Net.Value, Model.PinType.Value, Model.IsOutput.Value, Model.ChildGpio, Model.ChildOverride.Value);
                }, disposables);

                this.WatchVmValue(SchedulerProvider, x => x.IsOutputVm.Value, isout =>
                {
                    if (isout == Model.IsOutput.Value)
                    {
                        return;
                    }

                    Model = new MachineHalGuiPinConfig(Model.Name.Value,
                        Model.Net.Value, Model.PinType.Value, isout, Model.ChildGpio, Model.ChildOverride.Value);
                }, disposables);

                this.WatchVmValue(SchedulerProvider, x => x.PinTypeVm.Value, pintype =>
                {
                    if (pintype == Model.PinType.Value)
                    {
                        return;
                    }

                    Model = new MachineHalGuiPinConfig(Model.Name.Value,
                        Model.Net.Value, pintype, Model.IsOutput.Value, Model.ChildGpio, Model.ChildOverride.Value);
                }, disposables);

                this.WatchVmValue(SchedulerProvider, x => x.NetVm.Value, net =>
                {
                    if (net == Model.Net.Value)
                    {
                        return;
                    }

                    Model = new MachineHalGuiPinConfig(Model.Name.Value,
                        net, Model.PinType.Value, Model.IsOutput.Value, Model.ChildGpio, Model.ChildOverride.Value);
                }, disposables);

                this.WatchVmValue(SchedulerProvider, x => x.ChildOverrideVm.Value, childover =>
                {
                    if (childover == Model.ChildOverride.Value)
                    {
                        return;
                    }

                    Model = new MachineHalGuiPinConfig(Model.Name.Value,
                        Model.Net.Value, Model.PinType.Value, Model.IsOutput.Value, Model.ChildGpio, childover);
                }, disposables);

                this.WatchVmValue(SchedulerProvider, x => x.ChildGpioVm.Model, gpio =>
                {
                    // The GPIO config is compared with ==, not by a Value field, because the whole
                    // child model is held and passed along as one object.
                    if (gpio == Model.ChildGpio)
                    {
                        return;
                    }

                    Model = new MachineHalGuiPinConfig(Model.Name.Value,
                        Model.Net.Value, Model.PinType.Value, Model.IsOutput.Value, gpio, Model.ChildOverride.Value);
                }, disposables);

                // This is the model-to-view path: any new Model, whether from a watcher or from
                // AssignModel, is pushed into the field view models on the dispatcher.
                this.WhenAnyValue(x => x.Model)
                    .ObserveOn(SchedulerProvider.Dispatcher)
                    .Subscribe(model => { UpdateVmsFromConfig(model); })
                    .DisposeWith(disposables);
            });
        }

        public override void AssignModel(MachineHalGuiPinConfig model)
        {
            if(model == null)
            {
                throw new ArgumentNullException(nameof(model));
            }

			// The child editor is updated before the base assignment, so that it already shows the
			// new GPIO when Model changes.
			ChildGpioVm.AssignModel(model.ChildGpio);

            base.AssignModel(model);

            UpdateVmsFromConfig(Model);
        }

		/// <summary>
		/// Only the five plain fields are copied here. The child GPIO editor is updated separately,
		/// by AssignModel and on activation.
		/// </summary>
		private void UpdateVmsFromConfig(MachineHalGuiPinConfig config)
		{
			NameVm.Value = config.Name.Value;
			IsOutputVm.Value = config.IsOutput.Value;
            PinTypeVm.Value = config.PinType.Value;
            NetVm.Value = config.Net.Value;
            ChildOverrideVm.Value = config.ChildOverride.Value;
		}
    }
}
