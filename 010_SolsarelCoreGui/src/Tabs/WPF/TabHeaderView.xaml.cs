using System.Reactive.Disposables;
using ReactiveUI;

namespace Solsarel.Core.Gui.Tabs.WPF
{
    /// <summary>
    /// Non-generic base so the XAML root element can name a concrete type.
    /// </summary>
    public class TabHeaderViewBase : ReactiveUserControl<TabVm>
    {
    }

    /// <summary>
    /// The header of a tab: its icon and title, with its tooltip.
    /// </summary>
    public partial class TabHeaderView : TabHeaderViewBase
    {
        public TabHeaderView()
        {
            InitializeComponent();
            this.WhenActivated(disposables =>
            {
                this.OneWayBind(ViewModel, vm => vm.Title, view => view.txtTabTitle.Text)
                    .DisposeWith(disposables);
                // IconKey must be a value the icon control's Kind accepts.
                this.OneWayBind(ViewModel, vm => vm.IconKey, view => view.iconImg.Kind)
                    .DisposeWith(disposables);
                // An empty tooltip becomes null so no empty tooltip box is shown.
                this.OneWayBind(ViewModel, vm => vm.Tooltip, view => view.ToolTip,
                                tooltip => string.IsNullOrEmpty(tooltip) ? null : tooltip)
                    .DisposeWith(disposables);
            });
        }
    }
}
