/*
 * Menu item titled "All" that switches the override of every lifter entry at once, based on how
 * many entries are currently checked.
 */
using System;
using Solsarel.Core.Command;
using Solsarel.Core.Menus;
using System.Collections.Generic;

namespace Solsarel.Cnc.Machine.Lifter.Gui
{

    public class AllLifterOverrideMenuEntry :
        MenuCommandBase<MachineLifterSettingCommand>
    {
        public IEnumerable<LifterOverrideMenuEntry> Entries { get; }

        public AllLifterOverrideMenuEntry(
            ICommandHandler<MachineLifterSettingCommand> commandHandler,
            IEnumerable<LifterOverrideMenuEntry> entries)
            : base(commandHandler)
        {
            IconKey = "Parking";

            Entries = entries ?? throw new ArgumentNullException(nameof(entries));

            Title = "All";
        }

        public override void Execute()
        {
            int overriddenCt = 0;
            int unoverriddenCt = 0;
            foreach(var entry in Entries)
            {
                if (entry.Checked)
                {
                    overriddenCt++;
                }
                else
                {
                    unoverriddenCt++;
                }
            }

            // If we have more unoverridden outputs than overridden...
            // Override them all.
            // Otherwise, set all of them to their default values.
            foreach(var entry in Entries)
            {
                // Ties clear the overrides. With 3 entries and 1 checked, 2 > 1, so all three are
                // overridden; with 2 checked and 2 unchecked, every override is cleared. Entries
                // is enumerated twice, once to count and once to apply.
                entry.SetOverride(unoverriddenCt > overriddenCt);
            }
        }
    }
}
