/*
 * Tests two display paths. Controller error messages pass through BellefenNotificationService into
 * LoggingNotificationService, which keeps them in History, and NotificationPopupVm shows the
 * latest one. MdiHistoryDecorator forwards every command to MDI, while MdiHistoryVm lists only the
 * commands that are not hidden, up to MaximumLogLength.
 */
using System.Linq;
using Solsarel.Cnc.Machine.Mdi;
using Solsarel.Cnc.Machine.Notifications;
using Solsarel.Cnc.Machine.Notifications.Gui;
using Solsarel.Core.Translation;
using Solsarel.Tests.Bellefen;
using Xunit;

namespace Solsarel.Tests.Machine
{
    public class NotificationsTests
    {
        [Fact]
        public void ControllerError_LoggedAndPoppedUp()
        {
            using var rig = new MachineRig();
            using var log = new LoggingNotificationService(new BellefenNotificationService(rig.C.Messages));
            var popup = new NotificationPopupVm(rig.Schedulers, new NoTranslationTranslator(), log);
            popup.Activator.Activate();
            // The jog is sent only after the message channel is connected, so the refusal has a
            // channel to arrive on.
            ControllerConnection.WaitUntil(() => rig.C.Messages.CommunicationChannels[0].State == global::Bellefen.Service.Channels.ChannelState.Connected,
                "message channel connected");

            // The machine starts in estop, so the controller refuses a jog.
            rig.C.Send(cb => rig.C.Command.SendEmcAxisJog(0, 10.0, cb, 5000));

            ControllerConnection.WaitUntil(() => log.History.Count == 1, "notification logged");
            var notification = log.History.Items.Single();
            Assert.Equal((NotificationType.Error, "The machine is not on"), (notification.Type, notification.Message));
            Assert.True(popup.Visible);
            // The clipboard text is the message prefixed with its type in brackets.
            Assert.Equal("[Error] The machine is not on", popup.LatestNotification.ClipboardText);
        }

        [Fact]
        public void MdiHistory_KeepsShownCommandsSentToTheMachine()
        {
            using var rig = new MachineRig();
            rig.PowerOnHomed(global::Bellefen.Core.TaskMode.MDI);
            ControllerConnection.WaitUntil(() => rig.Mdi.Enabled, "MDI enabled");
            // Keeps at most two history entries.
            using var history = new MdiHistoryDecorator(rig.Mdi) { MaximumLogLength = 2 };
            var vm = new MdiHistoryVm(rig.Schedulers, new NoTranslationTranslator(), history);
            vm.Activator.Activate();

            history.Execute(new MachineMdiCommand("G0 X1", hideFromHistory: false));
            history.Execute(new MachineMdiCommand("G0 X2"));
            history.Execute(new MachineMdiCommand("G0 X3", hideFromHistory: false));
            history.Execute(new MachineMdiCommand("g0 x1", hideFromHistory: false));
            history.Execute(new MachineMdiCommand("G0 X4", hideFromHistory: false));

            // The result shows that the command left at the default hide setting is not listed,
            // and that the lower-case repeat of G0 X1 adds no entry. G0 X1 and G0 X3 fill the two
            // places, and G0 X4 pushes out G0 X1.
            Assert.Equal(new[] { "G0 X3", "G0 X4" }, vm.Entries.Cast<Solsarel.Cnc.Machine.Mdi.Gui.MdiCommandVm>().Select(e => e.CommandText));
            // All five commands still reach the machine, hidden or not, and X ends at 4.
            ControllerConnection.WaitUntil(() => rig.C.Status.MotionStatusTopic.Position.X == 4.0, "commands sent");
        }
    }
}
