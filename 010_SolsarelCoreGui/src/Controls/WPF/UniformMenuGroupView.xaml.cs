using System.Reactive.Disposables;
using ReactiveUI;

namespace Solsarel.Core.Gui.Controls.WPF
{
    /// <summary>
    /// A group whose entries share one row in cells of equal width, each shown by the view
    /// registered for its view model.
    /// </summary>
    public partial class UniformMenuGroupView : MenuGroupViewBase
    {
        public UniformMenuGroupView()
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
