/*
 * Renders a full notification from NotificationVm: the icon, the message, the type text and an
 * expander holding the details, all bound one way while the view is active. The icon colour
 * follows the notification type. When there are no details, the expander is collapsed rather than
 * hidden, so it takes no layout space.
 */
using System.Windows.Media;
using System.Reactive.Disposables;
using System.Windows;
using Solsarel.Cnc.Machine.Notifications;
using ReactiveUI;

namespace Solsarel.Cnc.Machine.Notifications.Gui.WPF
{
    public partial class NotificationView : NotificationViewBase
    {
        public NotificationView()
        {
            InitializeComponent();

            this.WhenActivated(disposables =>
            {
                this.OneWayBind(ViewModel, vm => vm.IconKind, view => view.iconNote.Kind)
                    .DisposeWith(disposables);

                this.OneWayBind(ViewModel, vm => vm.Message, view => view.txtMessage.Text)
                    .DisposeWith(disposables);

                this.OneWayBind(ViewModel, vm => vm.Details, view => view.txtDetails.Text)
                    .DisposeWith(disposables);

                this.OneWayBind(ViewModel, vm => vm.DetailsTitle, view => view.expDetails.Header)
                    .DisposeWith(disposables);

                // A bool-to-Visibility lambda stands in for a converter: true gives Visible and
                // false gives Collapsed.
                this.OneWayBind(ViewModel, vm => vm.HasDetails, view => view.expDetails.Visibility, value => value ? Visibility.Visible : Visibility.Collapsed)
                    .DisposeWith(disposables);

                this.OneWayBind(ViewModel, vm => vm.TypeString, view => view.txtNoteType.Text)
                    .DisposeWith(disposables);

                this.OneWayBind(ViewModel, vm => vm.Type, view => view.iconNote.Foreground, TypeToBrushConverter)
                    .DisposeWith(disposables);
            });
        }

        /// <summary>
        /// Same mapping as in the popup item view: Worning gives red, and anything else gives
        /// black.
        /// </summary>
        private Brush TypeToBrushConverter(NotificationType value)
        {
            if (value == NotificationType.Worning)
                return System.Windows.Media.Brushes.Red;
            return System.Windows.Media.Brushes.Black;
        }
    }

    public class NotificationViewBase : ReactiveUserControl<NotificationVm> { }
}
