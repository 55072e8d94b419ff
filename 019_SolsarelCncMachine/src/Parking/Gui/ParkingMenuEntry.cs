/*
 * A menu command that parks one axis, or every axis when given "All", by sending a parking command
 * that carries its coordinate string to the shared parking command handler when the entry is
 * executed.
 */
using Solsarel.Core.Command;
using Solsarel.Core.Menus;
using System;

namespace Solsarel.Cnc.Machine.Parking.Gui
{
    public class ParkingMenuEntry : MenuCommandBase<MachineParkingCommand>
    {
        public string AxisCoordinate { get; }

        public ParkingMenuEntry(ICommandHandler<MachineParkingCommand> commandHandler, string axisCoordinate)
            : base(commandHandler)
        {
            IconKey = "Parking";
            if(axisCoordinate == null)
            {
                throw new ArgumentNullException(nameof(axisCoordinate));
            }
            AxisCoordinate = axisCoordinate;
            // The coordinate is used as passed; the parking menu passes it trimmed and
            // upper-cased, so an X axis gives the title "Park X".
            Title = "Park " + AxisCoordinate;
        }

        /// <summary>
        /// Executes the command by passing the default command
        /// object.
        /// </summary>
        public override void Execute()
        {
            CommandHandler.Execute(new MachineParkingCommand(AxisCoordinate));
        }

    } // class
} // namespace
