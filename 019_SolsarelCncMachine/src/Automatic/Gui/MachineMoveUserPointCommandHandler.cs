/*
 * Moves the machine to the point the user has selected in the NC display, through the base class's
 * ExecuteMove. Enablement combines the user selection stream with the MDI handler's enabled stream
 * and copies each value into Enabled. The stream is published with the current Enabled value as
 * its start value, and its connection is kept in Cleanup.
 */
using Solsarel.Cnc.Interp.Gui;
using Solsarel.Cnc.Machine.Mdi;
using Solsarel.Core.Command;
using Solsarel.Core.Reactive;
using System;
using System.Collections.Generic;
using System.Reactive.Linq;

namespace Solsarel.Cnc.Machine.Automatic.Gui
{
    public class MachineMoveUserPointCommandHandler : MachineMoveCommandHandlerBase
    {
        private readonly INcDisplayUserSelectionProvider userSelectionProvider_;

        public MachineMoveUserPointCommandHandler(
            ISchedulerProvider schedulerProvider,
            ICommandHandler<MachineMdiCommand> mdiHandler,
            IEnumerable<Configuration.MachineAxisConfig> axes,
            INcDisplayUserSelectionProvider userSelectionProvider)
            :
            base(schedulerProvider, MachineMoveType.ToUserPoint, mdiHandler, axes)
        {
            userSelectionProvider_ = userSelectionProvider ?? throw new ArgumentNullException(nameof(userSelectionProvider));

            var enabledObs = userSelectionProvider_.UserNcSelectionObs
                .CombineLatest(MdiHandler.EnabledObs, (user, mdi) => user != null && user.XyzNearFeed != null && mdi)
                .ObserveOn(SchedulerProvider.Dispatcher)
                .Do(en => Enabled = en)
                .Publish(Enabled);

            EnabledObs = enabledObs;
            Cleanup.Add(enabledObs.Connect());
        }

        public override IObservable<bool> EnabledObs { get; }

        public override void Execute(MachineMoveCommand command)
        {
            // Without a selected block nothing is sent. Otherwise the block's origin index and the
            // selection's machine position are passed to ExecuteMove.
            if (userSelectionProvider_.UserNcSelection?.Block == null)
                return;

            var originIndex = userSelectionProvider_.UserNcSelection.Block.OriginIndex;
            var pos = userSelectionProvider_.UserNcSelection.GetMachinePosition();
            ExecuteMove(originIndex, pos);
        }
    }
}
