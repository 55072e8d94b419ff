/*
 * Renders one notification as a popup item. The icon kind, message and type text flow one way from
 * NotificationVm, and the icon colour follows the notification type through a converter. Bindings
 * exist only while the view is active.
 */
using System.Windows.Media;
using System.Reactive.Disposables;
using Solsarel.Cnc.Machine.Notifications;
using ReactiveUI;

namespace Solsarel.Cnc.Machine.Notifications.Gui.WPF
{
    public partial class NotificationPopupItemView : NotificationPopupItemViewBase
    {
        public NotificationPopupItemView()
        {
            InitializeComponent();

            this.WhenActivated(disposables =>
            {
                this.OneWayBind(ViewModel, vm => vm.IconKind, view => view.iconNote.Kind)
                    .DisposeWith(disposables);

                this.OneWayBind(ViewModel, vm => vm.Message, view => view.txtMessage.Text)
                    .DisposeWith(disposables);

                this.OneWayBind(ViewModel, vm => vm.TypeString, view => view.txtNoteType.Text)
                    .DisposeWith(disposables);

                this.OneWayBind(ViewModel, vm => vm.Type, view => view.iconNote.Foreground, TypeToBrushConverter)
                    .DisposeWith(disposables);
            });
        }

        /// <summary>
        /// Worning maps to red, and every other NotificationType value falls back to black.
        /// </summary>
        private Brush TypeToBrushConverter(NotificationType value)
        {
            if (value == NotificationType.Worning)
                return System.Windows.Media.Brushes.Red;
            return System.Windows.Media.Brushes.Black;
        }
    }

    public class NotificationPopupItemViewBase : ReactiveUserControl<NotificationVm> { }
}
