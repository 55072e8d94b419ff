/*
 * Presents read-only machine information and a command to edit the flash configuration. The
 * constructor copies each value once from the config scope and firmware descriptor into read-only
 * titled value view models, so they are a snapshot and do not follow later changes.
 * EditFlashConfiguration sends the current flash config to a command handler and, if the handler
 * leaves a different config on the command, hands it to the remote machine; the page text tells
 * the user a restart is needed.
 */
using System;
using System.Reactive;
using System.Reactive.Concurrency;
using System.Reactive.Disposables;
using Solsarel.Cnc.Configuration;
using Solsarel.Cnc.Machine.Launching;
using Solsarel.Cnc.Machine.Launching.Gui;
using Solsarel.Core.Command;
using Solsarel.Core.Gui;
using Solsarel.Core.Reactive;
using Solsarel.Core.Translation;
using Solsarel.Mint.Scopes;
using ReactiveUI;

namespace Solsarel.Mint.Settings.Gui
{
    public class MachineInfoVm : VmBase, ISettingsVm
    {
        private readonly MachineConfigScope configScope_;
        private readonly ICommandHandler<MachineFlashEditCommand> selectionHandler_;
        private readonly RemoteMachine remoteMachine_;
        private readonly ControlFirmwareDescriptor controlFirmware_;

        public TitledValueVm<String> MachineNameVm { get; }
        public TitledValueVm<String> MachineDescriptionVm { get; }
        public TitledValueVm<String> UuidVm { get; }
        public TitledValueVm<String> MachineSerialVm { get; }
        public TitledValueVm<String> ControlSerialVm { get; }
        public TitledValueVm<String> ControlFirmwareVm { get; }
        public TitledValueVm<String> TintFirmwareVm { get; }
        public TitledValueVm<String> OptionsVm { get; }
        public String EditTitle { get; }
        public String EditMemo { get; }

        public ReactiveCommand<Unit, Unit> EditFlashConfiguration { get; }

        public MachineInfoVm(ISchedulerProvider schedulerProvider,
                             ITranslationProvider translator,
                             MachineConfigScope configScope,
                             ICommandHandler<MachineFlashEditCommand> machineSelectionHandler,
                             RemoteMachine remoteMachine,
                             ControlFirmwareDescriptor controlFirmware) : base(schedulerProvider, translator)
        {
            configScope_ = configScope ?? throw new ArgumentNullException(nameof(configScope));
            selectionHandler_ = machineSelectionHandler ?? throw new ArgumentNullException(nameof(machineSelectionHandler));
            remoteMachine_ = remoteMachine ?? throw new ArgumentNullException(nameof(remoteMachine));
            controlFirmware_ = controlFirmware ?? throw new ArgumentNullException(nameof(controlFirmware));

            EditFlashConfiguration = ReactiveCommand.Create(() =>
            {
                // The result is read from the command's NewConfig right after Execute returns, so
                // the handler has to set it before returning.
                MachineFlashEditCommand command = new MachineFlashEditCommand(configScope_.FlashConfig);
                selectionHandler_.Execute(command);
                // A null NewConfig leaves the machine untouched, as does getting back the current
                // config itself.
                if (command.NewConfig != null && command.NewConfig != configScope_.FlashConfig)
                {
                    // Swapping does not refresh the fields below, which keep showing the config
                    // read at construction.
                    remoteMachine_.SwapFlashConfig(command.NewConfig);
                }
            });


            Title = Translator.Translate("Machine Information");
            EditTitle = Translator.Translate("Edit Flash Configuration");
            EditMemo = Translator.Translate("Any changes made to flash configuration require program restart.");

            // Every field is marked read-only; only the flash configuration command changes
            // anything from this page.
            MachineNameVm = new TitledValueVm<string>
            {
                Title = Translator.Translate("Machine Type"),
                Value = configScope_.RawConfig.MachineName.Value,
                IsReadonly = true
            };

            MachineDescriptionVm = new TitledValueVm<string>
            {
                Title = Translator.Translate("Machine Description"),
                Value = configScope_.RawConfig.Description.Value,
                IsReadonly = true
            };

            // Uuid and both serials come from the flash config, while machine type and description
            // come from the raw config.
            UuidVm = new TitledValueVm<string>
            {
                Title = Translator.Translate("UUID"),
                Value = configScope_.FlashConfig.Uuid,
                IsReadonly = true
            };


            MachineSerialVm = new TitledValueVm<string>
            {
                Title = Translator.Translate("Machine Serial"),
                Value = configScope_.FlashConfig.MachineSerial,
                IsReadonly = true
            };

            ControlSerialVm = new TitledValueVm<string>
            {
                Title = Translator.Translate("Controller Serial"),
                Value = configScope_.FlashConfig.ControlSerial,
                IsReadonly = true
            };

            ControlFirmwareVm = new TitledValueVm<string>
            {
                Title = Translator.Translate("Controller Firmware"),
                Value = controlFirmware_.ControllerVersion.VersionString,
                IsReadonly = true
            };

            // When the descriptor names no required torch interface version, the field shows the
            // translated "Not required" instead.
            TintFirmwareVm = new TitledValueVm<string>
            {
                Title = Translator.Translate("Torch Interface Firmware"),
                Value = controlFirmware_.RequiredTorchInterfaceVersion?.VersionString ?? Translator.Translate("Not required"),
                IsReadonly = true
            };

            // Joins the options' string forms with ", " and trims the trailing separator: options
            // A and B build "A, B, " and end as "A, B", and no options give an empty string.
            // TrimEnd also strips any commas or spaces that end the last option itself.
            System.Text.StringBuilder sb = new System.Text.StringBuilder();
            foreach (ConfigKvp opt in configScope_.FlashConfig.Options)
            {
                sb.Append($"{opt}, ");
            }
            String optStr = sb.ToString().TrimEnd(new char[] { ' ', ',' });

            OptionsVm = new TitledValueVm<string>
            {
                Title = Translator.Translate("Options"),
                Value = optStr,
                IsReadonly = true
            };
        }
    }
}
