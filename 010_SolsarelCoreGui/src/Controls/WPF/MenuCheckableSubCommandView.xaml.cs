using System.Reactive.Disposables;
using ReactiveUI;

namespace Solsarel.Core.Gui.Controls.WPF
{
    /// <summary>
    /// Non-generic base class so XAML can name it as the root element type.
    /// </summary>
    public class MenuCheckableSubCommandViewBase : ReactiveUserControl<MenuCheckableSubCommandVm>
    {
    }

    /// <summary>
    /// A command with a check mark inside a drop-down menu. The button runs the command, which
    /// decides the new state; the check mark only shows Checked.
    /// </summary>
    public partial class MenuCheckableSubCommandView : MenuCheckableSubCommandViewBase
    {
        public MenuCheckableSubCommandView()
        {
            InitializeComponent();

            this.WhenActivated(disposables =>
            {
                this.OneWayBind(ViewModel, vm => vm.Checked, view => view.chkChecked.IsChecked)
                    .DisposeWith(disposables);

                this.OneWayBind(ViewModel, vm => vm.IconKey, view => view.imgIcon.Kind)
                    .DisposeWith(disposables);

                this.OneWayBind(ViewModel, vm => vm.Title, view => view.txtTitle.Text)
                    .DisposeWith(disposables);

                // An empty tooltip becomes null so no empty tooltip box is shown.
                this.OneWayBind(ViewModel, vm => vm.Tooltip, view => view.ToolTip,
                                tooltip => string.IsNullOrEmpty(tooltip) ? null : tooltip)
                    .DisposeWith(disposables);

                this.BindCommand(ViewModel, vm => vm.Execute, view => view.btnCmd)
                    .DisposeWith(disposables);
            });
        }
    }
}
