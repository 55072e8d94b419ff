using Solsarel.Cnc.Configuration;
using Solsarel.Core.Command;
using Solsarel.Core.Menus;
using ReactiveUI;
using System;
using System.Collections.Generic;
using System.Reactive.Disposables;

namespace Solsarel.Cnc.Machine.Parking.Gui
{
    /// <summary>
    /// Builds a "Park" menu with an "All" entry plus one entry per non-faked axis, and tracks the
    /// handler's Enabled state.
    /// </summary>
    public class ParkingMenu : Menu, IDisposable
    {

        private bool disposed_;

        /// <summary>
        /// Command handler used in other private methods.
        /// </summary>
        private readonly ICommandHandler<MachineParkingCommand> commandHandler_;

        /// <summary>
        /// Axes configurations.
        /// </summary>
        private readonly IEnumerable<MachineAxisConfig> axes_;

        /// <summary>
        /// Disposal operations to perform on main dispose.
        /// </summary>
        private readonly CompositeDisposable cleanup_ = new CompositeDisposable();

        /// <summary>
        /// Sets up menu item for right click popup menu.
        /// </summary>
        public ParkingMenu(
            IEnumerable<MachineAxisConfig> axes,
            ICommandHandler<MachineParkingCommand> commandHandler)
        {
            // Initialise novals
            axes_ = axes ?? throw new ArgumentNullException(nameof(axes));
            commandHandler_ = commandHandler ?? throw new ArgumentNullException(nameof(commandHandler));

            // Properties
            Title = "Park";
            IconKey = "Parking";
            Tooltip = "Parking Controls";

            MenuGroup parkingMenuGroup = new MenuGroup("Parking");

            parkingMenuGroup.AddMenuItem(
                new ParkingMenuEntry(commandHandler, "All")
            );
            foreach (var axis in axes_)
            {
                if (!axis.AxisIsFaked)
                {
                    parkingMenuGroup.AddMenuItem(
                        new ParkingMenuEntry(commandHandler_, axis.Coordinate.Value.Trim().ToUpperInvariant())
                    );
                }
            }

            // Add menu group
            AddMenuGroup(parkingMenuGroup);

            // Dispose subscription
            this.WhenAnyValue(x => x.commandHandler_.Enabled)
                .Subscribe(en => Enabled = en)
                .DisposeWith(cleanup_);
        }

        #region IDisposble implementation

        /// <summary>
        /// Dispose method for 'proper' disposal.
        /// </summary>
        public void Dispose()
        {
            Dispose(true);
            GC.SuppressFinalize(this);
        } // method

        /// <summary>
        /// Dispose method for proper disposal.
        /// </summary>
        /// <param name="disposing"></param>
        protected virtual void Dispose(bool disposing)
        {
            if (disposed_)
            {
                return;
            } // if

            if (disposing)
            {
                cleanup_.Dispose();
            } // if

            disposed_ = true;
        } // method

        #endregion IDisposble implementation

    } // class
} // namespace
