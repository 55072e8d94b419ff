using System.Reactive.Disposables;
using ReactiveUI;

namespace Solsarel.Core.Gui.Controls.WPF
{
    /// <summary>
    /// Non-generic base so the XAML root element can name a concrete type.
    /// </summary>
    public class RadioButtonGroupViewBase : ReactiveUserControl<RadioButtonGroupVm>
    {
    }

    /// <summary>
    /// Shows one radio button per value of the group; each button is the view registered for
    /// RadioButtonVm.
    /// </summary>
    public partial class RadioButtonGroupView : RadioButtonGroupViewBase
    {
        public RadioButtonGroupView()
        {
            InitializeComponent();
            this.WhenActivated(
                disposables =>
                    {
                        this.OneWayBind(this.ViewModel, vm => vm.Buttons, view => view.lstButtons.ItemsSource)
                            .DisposeWith(disposables);
                    });
        }
    }
}
