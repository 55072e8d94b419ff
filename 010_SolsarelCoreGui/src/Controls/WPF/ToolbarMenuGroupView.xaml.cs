using System.Reactive.Disposables;
using System.Windows;
using ReactiveUI;

namespace Solsarel.Core.Gui.Controls.WPF
{
    /// <summary>
    /// A group on the toolbar: its entries side by side, each shown by the view registered for
    /// its view model under the "ToolbarChild" contract (the plain one when there is none), the
    /// group title below them when it has one, and a separator after the group.
    /// </summary>
    public partial class ToolbarMenuGroupView : MenuGroupViewBase
    {
        public ToolbarMenuGroupView()
        {
            InitializeComponent();

            this.WhenActivated(disposables =>
            {
                this.OneWayBind(ViewModel, vm => vm.Title, view => view.txtTitle.Text)
                    .DisposeWith(disposables);

                this.OneWayBind(ViewModel, vm => vm.Title, view => view.txtTitle.Visibility,
                                title => string.IsNullOrEmpty(title) ? Visibility.Collapsed : Visibility.Visible)
                    .DisposeWith(disposables);

                this.OneWayBind(ViewModel, vm => vm.MenuItems, view => view.lstMenuItems.ItemsSource)
                    .DisposeWith(disposables);

                this.OneWayBind(ViewModel, vm => vm.Enabled, view => view.IsEnabled)
                    .DisposeWith(disposables);
            });
        }
    }
}
