/*
 * Shows one menu command as an icon, a title and a button that runs the view model's Execute
 * command. All bindings are created when the view activates and are disposed when it deactivates.
 * The tooltip binding is made only if the view model present at activation has a non-empty
 * tooltip.
 */
using System.Windows;
using ReactiveUI;
using System.Reactive;
using System.Reactive.Disposables;
using MahApps.Metro.IconPacks;

namespace Solsarel.Core.Gui.Controls.WPF
{
    /// <summary>
    /// Fixes the view model type to MenuCommandVm for the partial view below.
    /// </summary>
    public class MenuCommandViewBase : ReactiveUserControl<MenuCommandVm>
    {
    }

    /// <summary>
    /// Interaction logic for MenuCommandView.xaml
    /// </summary>
    public partial class MenuCommandView : MenuCommandViewBase
    {
        #region · Construction and Destruction ·
        public MenuCommandView()
        {
            InitializeComponent();

            this.WhenActivated(disposables =>
            {
                this.OneWayBind(ViewModel, vm => vm.IconKey, view => view.imgIcon.Kind)
                    .DisposeWith(disposables);

                // This is checked once per activation, so a view model assigned later, or one
                // whose tooltip starts empty, gets no tooltip binding.
                if (!string.IsNullOrEmpty(ViewModel?.Tooltip))
                {
                    this.OneWayBind(ViewModel, vm => vm.Tooltip, view => view.ToolTip)
                        .DisposeWith(disposables);
                }

                this.OneWayBind(ViewModel, vm => vm.Title, view => view.txtTitle.Text)
                    .DisposeWith(disposables);

                this.BindCommand(ViewModel, vm => vm.Execute, view => view.btnCmd)
                    .DisposeWith(disposables);

            });
        }
        #endregion
    }
}
