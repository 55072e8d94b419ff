/*
 * Declares a non-generic ReactiveUserControl base typed to NotificationVm.
 */
using ReactiveUI;
using Solsarel.Cnc.Machine.Notifications;

namespace Solsarel.Cnc.Machine.Notifications.Gui.WPF;

public class NotificationPopupItemViewBase : ReactiveUserControl<NotificationVm>
{
}
