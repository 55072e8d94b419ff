/*
 * Checkable menu item for one lifter, titled by its index, that forces or clears that lifter's
 * output override. Execute toggles the override from the current check state.
 */
using System;
using Solsarel.Core.Command;
using Solsarel.Core.Menus;

namespace Solsarel.Cnc.Machine.Lifter.Gui
{

    public class LifterOverrideMenuEntry :
        MenuCheckableCommandBase<MachineLifterSettingCommand>
    {
        public LifterConfig Config { get; }

        public LifterOverrideMenuEntry(
            ICommandHandler<MachineLifterSettingCommand> commandHandler,
            LifterConfig config)
            : base(commandHandler)
        {
            IconKey = "ArrowUpDownBold";

            Config = config ?? throw new ArgumentNullException(nameof(config));

            Title = $"Lifter {config.Index.Value}";
        }

        public override void Execute()
        {
            SetOverride(!Checked);
        }

        /// <summary>
        /// Checked follows the requested state once the command is sent. LifterController ignores
        /// an override for a lifter with no matching output, and in that case the check mark still
        /// changes.
        /// </summary>
        public void SetOverride(bool val)
        {
            if (val)
            {
                CommandHandler.Execute(new MachineLifterSettingCommand(
                    MachineLifterCommandType.ForceOverride,
                    Config, MachineLifterMeasurementType.None));
            }
            else
            {
                CommandHandler.Execute(new MachineLifterSettingCommand(
                    MachineLifterCommandType.ClearOverride,
                    Config, MachineLifterMeasurementType.None));
            }

            Checked = val;
        }
    }
}
