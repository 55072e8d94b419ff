using System.Reactive.Disposables;
using ReactiveUI;

namespace Solsarel.Core.Gui.Controls.WPF
{
    /// <summary>
    /// Non-generic base class so XAML can name it as the root element type.
    /// </summary>
    public class MenuSubCommandViewBase : ReactiveUserControl<MenuSubCommandVm>
    {
    }

    /// <summary>
    /// A command line inside a drop-down menu: icon and title on a button that runs the command.
    /// </summary>
    public partial class MenuSubCommandView : MenuSubCommandViewBase
    {
        public MenuSubCommandView()
        {
            InitializeComponent();

            this.WhenActivated(disposables =>
            {
                this.OneWayBind(ViewModel, vm => vm.IconKey, view => view.imgIcon.Kind)
                    .DisposeWith(disposables);

                this.OneWayBind(ViewModel, vm => vm.Title, view => view.txtTitle.Text)
                    .DisposeWith(disposables);

                // An empty tooltip becomes null so no empty tooltip box is shown.
                this.OneWayBind(ViewModel, vm => vm.Tooltip, view => view.ToolTip,
                                tooltip => string.IsNullOrEmpty(tooltip) ? null : tooltip)
                    .DisposeWith(disposables);

                // Binds the button's command and enabled state to the view model's Execute.
                this.BindCommand(ViewModel, vm => vm.Execute, view => view.btnCmd)
                    .DisposeWith(disposables);
            });
        }
    }
}
