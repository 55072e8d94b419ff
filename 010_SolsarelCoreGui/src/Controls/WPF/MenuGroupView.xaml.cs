using System.Reactive.Disposables;
using System.Windows;
using ReactiveUI;

namespace Solsarel.Core.Gui.Controls.WPF
{
    /// <summary>
    /// Non-generic base class over MenuGroupVm so XAML can name it as a root element type; the
    /// group views share it.
    /// </summary>
    public class MenuGroupViewBase : ReactiveUserControl<MenuGroupVm>
    {
    }

    /// <summary>
    /// A group inside a drop-down menu: its title, when it has one, over its entries one below
    /// the other, each shown by the view registered for its view model.
    /// </summary>
    public partial class MenuGroupView : MenuGroupViewBase
    {
        public MenuGroupView()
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
