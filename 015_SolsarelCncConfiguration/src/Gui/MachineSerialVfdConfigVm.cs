/*
 * Edits a serial VFD configuration by splitting one MachineSerialVfdConfig into separate field
 * editors and rebuilding the config whenever one of them changes. Data flows both ways. While the
 * view is active, each editor is watched, and a changed value produces a new config that copies
 * every other field from the current Model. Any replacement of Model is then observed on the
 * dispatcher and pushed back into all editors by UpdateVmsWithConfig. Each watch handler first
 * compares the incoming value with the matching Model field, and that check stops the write-back
 * from rebuilding the config again. AssignModel loads an existing config from outside.
 */
using System;
using System.Reactive.Disposables;
using System.Reactive.Linq;
using Solsarel.Core.Gui;
using ReactiveUI;
using Splat;

namespace Solsarel.Cnc.Configuration.Gui
{
    /// <summary>
    /// Model is only ever replaced here, never mutated. Every accepted edit constructs a fresh
    /// MachineSerialVfdConfig, so anything watching Model sees one property change per edit.
    /// </summary>
    public class MachineSerialVfdConfigVm : MachineEditableVmBase<MachineSerialVfdConfig>
    {
        #region Subobjects

        /// <summary>
        /// Plain value editors for the two naming fields. The activation watches read their Value
        /// directly.
        /// </summary>
        public TitledValueVm<string> ModuleNameVm { get; private set; }
        public TitledValueVm<string> HalNameVm { get; private set; }

        /// <summary>
        /// Integer fields use text-box editors. The watches read the typed number through
        /// UserInput.Value, and UpdateVmsWithConfig writes it back through SetValue.
        /// </summary>
        public TitledIntTextBoxVm SlaveAddressVm { get; private set; }
        public TitledValueVm<string> SerialDeviceVm { get; private set; }
        public TitledIntTextBoxVm BaudVm { get; private set; }
        public TitledIntTextBoxVm DataBitsVm { get; private set; }
        public TitledValueVm<SerialVfdParityType> ParityVm { get; private set; }
        public TitledIntTextBoxVm StopBitsVm { get; private set; }

        /// <summary>
        /// Wraps a nested GPIO editor behind an on/off option. Its Model is what the watch below
        /// copies into the config's PowerControlGpio.
        /// </summary>
        public OptionalEditableVm<MachineGpioConfig> PowerControlGpioVm { get; private set; }

        #endregion

        public MachineSerialVfdConfigVm(EditingVmCommonServices services) : base(services)
        {
            // Starts from the default config, so the titles below and the first
            // UpdateVmsWithConfig call have a non-null Model to read; AssignModel replaces it
            // later.
            Model = MachineSerialVfdConfig.GetDefaultConfig();

            ModuleNameVm = new TitledValueVm<string>() { Title = Translator.Translate(Model.ModuleName.Title) };
            HalNameVm = new TitledValueVm<string>() { Title = Translator.Translate(Model.HalName.Title) };

            // The bounds passed are the full int range, so the box itself accepts any 32-bit
            // integer. The same bounds are used for baud, data bits and stop bits.
            SlaveAddressVm = new TitledIntTextBoxVm(Translator.Translate(Model.SlaveAddress.Title),
                                                    SchedulerProvider, Translator,
                                                    int.MinValue, int.MaxValue);
            SerialDeviceVm = new TitledValueVm<string>() { Title = Translator.Translate(Model.SerialDevice.Title) };
            BaudVm = new TitledIntTextBoxVm(Translator.Translate(Model.Baud.Title),
                                            SchedulerProvider, Translator,
                                            int.MinValue, int.MaxValue);
            DataBitsVm = new TitledIntTextBoxVm(Translator.Translate(Model.DataBits.Title),
                                                SchedulerProvider, Translator,
                                                int.MinValue, int.MaxValue);
            StopBitsVm = new TitledIntTextBoxVm(Translator.Translate(Model.StopBits.Title),
                                                SchedulerProvider, Translator,
                                                int.MinValue, int.MaxValue);
            ParityVm = new TitledValueVm<SerialVfdParityType>() { Title = Translator.Translate(Model.Parity.Title) };


            // The option label is passed as a literal string, and the nested GPIO editor receives
            // the same services as this editor.
            PowerControlGpioVm = new OptionalEditableVm<MachineGpioConfig>(SchedulerProvider, Translator,
                                                                           new MachineGpioConfigVm(services),
                                                                           "Use VFD Contactor GPIO");
            // Fills the editors right away so they show the default values even before the view
            // activates.
            UpdateVmsWithConfig(Model);

            this.WhenActivated(disposables =>
            {
                // Re-syncs the editors with the current Model on every activation, before any
                // watch is attached. If a watch then reports an editor's current value, its
                // equality check returns early instead of rebuilding the config.
                UpdateVmsWithConfig(Model);

                // Every field is watched the same way. The trailing 250 and the activation
                // disposables are passed to WatchVmValue for each field, and disposing that scope
                // ends all of the watches together.
                this.WatchVmValue(SchedulerProvider, x => x.PowerControlGpioVm.Model,
                                  pwr =>
                                  {
                                      // This early return breaks the feedback loop. Setting Model
                                      // below triggers UpdateVmsWithConfig, which writes the same
                                      // value back into the editor, and on the next pass this
                                      // check finds the value equal.
                                      if (pwr == Model.PowerControlGpio)
                                      {
                                          return;
                                      }

                                      // Rebuilds the whole config, copying the eight other fields
                                      // from the current Model and substituting only the new GPIO
                                      // config. Each handler below follows the same pattern and
                                      // changes exactly one constructor argument.
                                      Model = new MachineSerialVfdConfig(Model.ModuleName.Value, Model.HalName.Value,
                                                                         Model.SlaveAddress.Value,
                                                                         Model.SerialDevice.Value,
                                                                         Model.Baud.Value,
                                                                         Model.DataBits.Value,
                                                                         Model.Parity.Value,
                                                                         Model.StopBits.Value,
                                                                         pwr);
                                  }, disposables, 250);

                this.WatchVmValue(SchedulerProvider, x => x.ModuleNameVm.Value,
                                  module =>
                                  {
                                      if (module == Model.ModuleName.Value)
                                      {
                                          return;
                                      }

                                      Model = new MachineSerialVfdConfig(module, Model.HalName.Value,
                                                                         Model.SlaveAddress.Value,
                                                                         Model.SerialDevice.Value,
                                                                         Model.Baud.Value,
                                                                         Model.DataBits.Value,
                                                                         Model.Parity.Value,
                                                                         Model.StopBits.Value,
                                                                         Model.PowerControlGpio);
                                  }, disposables, 250);

                this.WatchVmValue(SchedulerProvider, x => x.HalNameVm.Value,
                                  halname =>
                                  {
                                      if (halname == Model.HalName.Value)
                                      {
                                          return;
                                      }

                                      Model = new MachineSerialVfdConfig(Model.ModuleName.Value, halname,
                                                                         Model.SlaveAddress.Value,
                                                                         Model.SerialDevice.Value,
                                                                         Model.Baud.Value,
                                                                         Model.DataBits.Value,
                                                                         Model.Parity.Value,
                                                                         Model.StopBits.Value,
                                                                         Model.PowerControlGpio);
                                  }, disposables, 250);


                // For example, with Model.SlaveAddress at 1, typing 3 builds a config with address
                // 3. The write-back then calls SetValue(3), the watch sees 3 again, the value
                // matches the Model, and the handler returns.
                this.WatchVmValue(SchedulerProvider, x => x.SlaveAddressVm.UserInput.Value,
                                  addr =>
                                  {
                                      if (addr == Model.SlaveAddress.Value)
                                      {
                                          return;
                                      }

                                      Model = new MachineSerialVfdConfig(Model.ModuleName.Value, Model.HalName.Value,
                                                                         addr,
                                                                         Model.SerialDevice.Value,
                                                                         Model.Baud.Value,
                                                                         Model.DataBits.Value,
                                                                         Model.Parity.Value,
                                                                         Model.StopBits.Value,
                                                                         Model.PowerControlGpio);
                                  }, disposables, 250);

                this.WatchVmValue(SchedulerProvider, x => x.SerialDeviceVm.Value,
                                  device =>
                                  {
                                      if (device == Model.SerialDevice.Value)
                                      {
                                          return;
                                      }

                                      Model = new MachineSerialVfdConfig(Model.ModuleName.Value, Model.HalName.Value,
                                                                         Model.SlaveAddress.Value,
                                                                         device,
                                                                         Model.Baud.Value,
                                                                         Model.DataBits.Value,
                                                                         Model.Parity.Value,
                                                                         Model.StopBits.Value,
                                                                         Model.PowerControlGpio);
                                  }, disposables, 250);

                // Only the baud argument changes here. Every other value, including
                // PowerControlGpio, is taken from the Model at the moment the handler runs, so
                // earlier accepted edits are kept.
                this.WatchVmValue(SchedulerProvider, x => x.BaudVm.UserInput.Value,
                                  baud =>
                                  {
                                      if (baud == Model.Baud.Value)
                                      {
                                          return;
                                      }

                                      Model = new MachineSerialVfdConfig(Model.ModuleName.Value, Model.HalName.Value,
                                                                         Model.SlaveAddress.Value,
                                                                         Model.SerialDevice.Value,
                                                                         baud,
                                                                         Model.DataBits.Value,
                                                                         Model.Parity.Value,
                                                                         Model.StopBits.Value,
                                                                         Model.PowerControlGpio);
                                  }, disposables, 250);
                this.WatchVmValue(SchedulerProvider, x => x.DataBitsVm.UserInput.Value,
                                  data =>
                                  {
                                      if (data == Model.DataBits.Value)
                                      {
                                          return;
                                      }

                                      Model = new MachineSerialVfdConfig(Model.ModuleName.Value, Model.HalName.Value,
                                                                         Model.SlaveAddress.Value,
                                                                         Model.SerialDevice.Value,
                                                                         Model.Baud.Value,
                                                                         data,
                                                                         Model.Parity.Value,
                                                                         Model.StopBits.Value,
                                                                         Model.PowerControlGpio);
                                  }, disposables, 250);

                // Parity is an enum, so the equality check compares enum values directly.
                this.WatchVmValue(SchedulerProvider, x => x.ParityVm.Value,
                                  parity =>
                                  {
                                      if (parity == Model.Parity.Value)
                                      {
                                          return;
                                      }

                                      Model = new MachineSerialVfdConfig(Model.ModuleName.Value, Model.HalName.Value,
                                                                         Model.SlaveAddress.Value,
                                                                         Model.SerialDevice.Value,
                                                                         Model.Baud.Value,
                                                                         Model.DataBits.Value,
                                                                         parity,
                                                                         Model.StopBits.Value,
                                                                         Model.PowerControlGpio);
                                  }, disposables, 250);
                this.WatchVmValue(SchedulerProvider, x => x.StopBitsVm.UserInput.Value,
                                  stop =>
                                  {
                                      if (stop == Model.StopBits.Value)
                                      {
                                          return;
                                      }

                                      Model = new MachineSerialVfdConfig(Model.ModuleName.Value, Model.HalName.Value,
                                                                         Model.SlaveAddress.Value,
                                                                         Model.SerialDevice.Value,
                                                                         Model.Baud.Value,
                                                                         Model.DataBits.Value,
                                                                         Model.Parity.Value,
                                                                         stop,
                                                                         Model.PowerControlGpio);
                                  }, disposables, 250);

                // Closes the loop from Model back to the editors. Any replacement of Model,
                // whether from a watch above or from AssignModel, is observed on the dispatcher
                // and copied into the editor values.
                this.WhenAnyValue(x => x.Model)
                    .ObserveOn(SchedulerProvider.Dispatcher)
                    .Subscribe(model => { UpdateVmsWithConfig(model); })
                    .DisposeWith(disposables);
            });
        }

        /// <summary>
        /// A null model is ignored silently, leaving the current Model and editors unchanged.
        /// </summary>
        public override void AssignModel(MachineSerialVfdConfig model)
        {
            if (model == null)
            {
                return;
            }
            // The GPIO option has to be assigned here because UpdateVmsWithConfig never touches
            // PowerControlGpioVm. It is done before the base call so the nested editor already
            // holds the new GPIO config.
            PowerControlGpioVm.AssignModel(model.PowerControlGpio);

            base.AssignModel(model);
            // Called directly rather than left to the Model subscription. That subscription exists
            // only while the view is active and delivers through the dispatcher, so this call
            // keeps the editors in step even when the view is inactive.
            UpdateVmsWithConfig(model);
        }

        /// <summary>
        /// Copies every field except PowerControlGpio from the config into its editor. The int
        /// editors are set through SetValue and the others through Value. A null config leaves all
        /// editors as they are.
        /// </summary>
        private void UpdateVmsWithConfig(MachineSerialVfdConfig config)
        {
            if (config != null)
            {
                ModuleNameVm.Value = config.ModuleName.Value;
                HalNameVm.Value = config.HalName.Value;

                SlaveAddressVm.SetValue(config.SlaveAddress.Value);
                SerialDeviceVm.Value = config.SerialDevice.Value;
                BaudVm.SetValue(config.Baud.Value);
                DataBitsVm.SetValue(config.DataBits.Value);
                ParityVm.Value = config.Parity.Value;
                StopBitsVm.SetValue(config.StopBits.Value);
            }
        }
    }
}
