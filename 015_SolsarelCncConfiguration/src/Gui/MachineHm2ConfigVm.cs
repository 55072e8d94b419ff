/*
 * Edits an HM2 board configuration as a leaf hierarchical node with five titled field view models.
 * While the view is active, each field watcher builds a new MachineHm2Config with just that field
 * replaced. It does nothing when the value already equals the model's. A Model subscription writes
 * each new config back into the fields on the dispatcher. The equality guards make that write-back
 * end without another model change. AssignModel sets the base model and then refreshes the fields
 * directly, which also works while the view is inactive.
 */
using System;
using System.Collections.ObjectModel;
using System.Linq.Expressions;
using System.Reactive.Disposables;
using System.Reactive.Linq;
using Solsarel.Core.Gui;
using ReactiveUI;

namespace Solsarel.Cnc.Configuration.Gui
{
    public class MachineHm2ConfigVm : MachineEditableVmBase<MachineHm2Config>, IHierarchicalVm
    {
        /// <summary>
        /// Stores the child selected in the hierarchy view and raises change notification when it
        /// is set. This node offers no children to select.
        /// </summary>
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
                // Always returns null, so the hierarchy treats this node as a leaf.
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

        public TitledValueVm<string> BoardVm { get; private set; }
        public TitledValueVm<string> ConfigurationVm { get; private set; }
        public TitledValueVm<string> DeviceNameVm { get; private set; }
        public TitledValueVm<string> DriverVm { get; private set; }
        public TitledValueVm<bool> DefaultGpioProviderVm { get; private set; }

        public MachineHm2ConfigVm(EditingVmCommonServices services) : base(services)
        {
            // The default config is created before the field view models because their translated
            // titles are taken from its fields.
            Model = MachineHm2Config.GetDefaultConfig();

            BoardVm = new TitledValueVm<string> { Title = Translator.Translate(Model.Board.Title) };
            ConfigurationVm = new TitledValueVm<string> { Title = Translator.Translate(Model.Configuration.Title) };
            DeviceNameVm = new TitledValueVm<string> { Title = Translator.Translate(Model.DeviceName.Title) };
            DriverVm = new TitledValueVm<string> { Title = Translator.Translate(Model.Driver.Title) };
            DefaultGpioProviderVm = new TitledValueVm<bool> { Title = Translator.Translate(Model.DefaultGpioProvider.Title) };

            this.WhenActivated(disposables =>
            {
                // The field watchers only exist while the view is active, so the fields are
                // re-read from Model on each activation.
                UpdateVmsWithConfig(Model);

                this.WatchVmValue(SchedulerProvider, x => x.BoardVm.Value, board =>
                {
                    // This early return keeps the view-to-model and model-to-view updates from
                    // feeding each other after a change.
                    if (board == Model.Board.Value)
                    {
                        return;
                    }

                    // The constructor order is board, configuration, device name, driver, default
                    // GPIO provider. Each watcher passes the current model values for the other
                    // four.
                    Model = new MachineHm2Config(board, Model.Configuration.Value, Model.DeviceName.Value, Model.Driver.Value, Model.DefaultGpioProvider.Value);
                }, disposables);

                this.WatchVmValue(SchedulerProvider, x => x.ConfigurationVm.Value, config =>
                {
                    if (config == Model.Configuration.Value)
                    {
                        return;
                    }

                    Model = new MachineHm2Config(Model.Board.Value, config, Model.DeviceName.Value, Model.Driver.Value, Model.DefaultGpioProvider.Value);
                }, disposables);

                this.WatchVmValue(SchedulerProvider, x => x.DeviceNameVm.Value, device =>
                {
                    if (device == Model.DeviceName.Value)
                    {
                        return;
                    }

                    Model = new MachineHm2Config(Model.Board.Value, Model.Configuration.Value, device, Model.Driver.Value, Model.DefaultGpioProvider.Value);
                }, disposables);

                this.WatchVmValue(SchedulerProvider, x => x.DriverVm.Value, driver =>
                {
                    if (driver == Model.Driver.Value)
                    {
                        return;
                    }

                    Model = new MachineHm2Config(Model.Board.Value, Model.Configuration.Value, Model.DeviceName.Value, driver, Model.DefaultGpioProvider.Value);
                }, disposables);

                this.WatchVmValue(SchedulerProvider, x => x.DefaultGpioProviderVm.Value, defaultGpio =>
                {
                    if (defaultGpio == Model.DefaultGpioProvider.Value)
                    {
                        return;
                    }

                    // The flag is bool, so the guard above compares values. Toggling it back and
                    // forth creates a new model on each change.
                    Model = new MachineHm2Config(Model.Board.Value, Model.Configuration.Value, Model.DeviceName.Value, Model.Driver.Value, defaultGpio);
                }, disposables);

                // A new Model from any source, such as these watchers or AssignModel, is reflected
                // in the fields on the dispatcher.
                this.WhenAnyValue(x => x.Model)
                    .ObserveOn(SchedulerProvider.Dispatcher)
                    .Subscribe(model => { UpdateVmsWithConfig(model); })
                    .DisposeWith(disposables);
            });
        }

        public override void AssignModel(MachineHm2Config model)
        {
            if (model == null)
            {
                throw new ArgumentNullException(nameof(model));
            }

            base.AssignModel(model);

            // The fields are refreshed from Model right after the base assignment rather than from
            // the argument.
            UpdateVmsWithConfig(Model);
        }

        private void UpdateVmsWithConfig(MachineHm2Config config)
        {
            // A null config leaves the fields unchanged.
            if (config != null)
            {
                BoardVm.Value = config.Board.Value;
                ConfigurationVm.Value = config.Configuration.Value;
                DeviceNameVm.Value = config.DeviceName.Value;
                DriverVm.Value = config.Driver.Value;
                DefaultGpioProviderVm.Value = config.DefaultGpioProvider.Value;
            }
        }
    }
}
