/*
 * Binds the notification popup to its view model while the control is active. The latest
 * notification feeds a nested host control, the view model's Visible value drives the popup's
 * Visibility, and the Close command runs from the popup button.
 */
using System.Reactive.Disposables;
using System.Windows;
using System.Windows.Controls;
using ReactiveUI;
using Solsarel.Cnc.Machine.Notifications;

namespace Solsarel.Cnc.Machine.Notifications.Gui.WPF;

public class NotificationPopupViewBase : ReactiveUserControl<NotificationPopupVm>
{
}

public partial class NotificationPopupView
{
    public NotificationPopupView()
    {
        this.InitializeComponent();
        // These bindings are made on each activation and released through the composite on
        // deactivation, so none outlive the shown view.
        this.WhenActivated((CompositeDisposable disposables) =>
        {
            this.OneWayBind(this.ViewModel, vm => vm.LatestNotification, view => view.noteHost.ViewModel).DisposeWith(disposables);
            this.OneWayBind(this.ViewModel, vm => vm.Visible, view => view.Visibility).DisposeWith(disposables);
            this.BindCommand(this.ViewModel, vm => vm.Close, view => view.btnPopup).DisposeWith(disposables);
        });
    }
}
