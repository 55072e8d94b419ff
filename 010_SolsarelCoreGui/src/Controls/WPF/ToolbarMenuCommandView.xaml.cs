/*
 * Toolbar form of a menu command: it binds the icon and title and runs the view model's Execute
 * command from the button. The button's tooltip falls back to the title when the tooltip is blank.
 */
using MahApps.Metro.IconPacks;
using ReactiveUI;
using System.Reactive.Disposables;
using System.Reactive.Linq;

namespace Solsarel.Core.Gui.Controls.WPF
{
    public class ToolbarMenuCommandViewBase : ReactiveUserControl<MenuCommandVm>
    {
    }

    /// <summary>
    /// Interaction logic for ToolbarMenuCommandView.xaml
    /// </summary>
    public partial class ToolbarMenuCommandView : ToolbarMenuCommandViewBase
    {
        #region · Construction and Destruction ·
        public ToolbarMenuCommandView()
        {
            InitializeComponent();
            
            this.WhenActivated(disposables =>
            {
                this.OneWayBind(ViewModel, vm => vm.IconKey, view => view.imgIcon.Kind)
                    .DisposeWith(disposables);

                this.OneWayBind(ViewModel, vm => vm.Title, view => view.txtTitle.Text)
                    .DisposeWith(disposables);

                // Null view models are skipped, so the last tooltip stays. For example, Tooltip "
                // " with Title "Save" gives "Save". The value is computed when ViewModel is
                // assigned, not when either property changes later.
                this.WhenAnyValue(x => x.ViewModel)
                    .Where(x => x != null)
                    .Select(x => string.IsNullOrWhiteSpace(x.Tooltip) ? x.Title : x.Tooltip)
                    .BindTo(this, view => view.btnCmd.ToolTip)
                    .DisposeWith(disposables);

                this.BindCommand(ViewModel, vm => vm.Execute, view => view.btnCmd)
                    .DisposeWith(disposables);

            });
        }
        #endregion
    }
}
