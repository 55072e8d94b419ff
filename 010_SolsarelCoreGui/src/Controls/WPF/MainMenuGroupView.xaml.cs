using System.Reactive.Disposables;
using ReactiveUI;

namespace Solsarel.Core.Gui.Controls.WPF
{
    /// <summary>
    /// The main menu bar: the entries of the main group side by side, each shown by the view
    /// registered for its view model under the "Toolbar" contract (the plain one when there is
    /// none).
    /// </summary>
    public partial class MainMenuGroupView : MenuGroupViewBase
    {
        public MainMenuGroupView()
        {
            InitializeComponent();

            this.WhenActivated(disposables =>
            {
                this.OneWayBind(ViewModel, vm => vm.MenuItems, view => view.lstMenuItems.ItemsSource)
                    .DisposeWith(disposables);

                this.OneWayBind(ViewModel, vm => vm.Enabled, view => view.IsEnabled)
                    .DisposeWith(disposables);
            });
        }
    }
}
