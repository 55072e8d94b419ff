using System.Reactive.Disposables;
using ReactiveUI;

namespace Solsarel.Core.Gui.Controls.WPF
{
    /// <summary>
    /// Non-generic base so the XAML root element can name a concrete type.
    /// </summary>
    public class RadioButtonViewBase : ReactiveUserControl<RadioButtonVm>
    {
    }

    public partial class RadioButtonView : RadioButtonViewBase
    {
        public RadioButtonView()
        {
            InitializeComponent();
            this.WhenActivated(
                disposables =>
                    {
                        this.OneWayBind(this.ViewModel, vm => vm.DisplayValue, view => view.rbValue.Content)
                            .DisposeWith(disposables);
                        // Two-way: checking the button selects its value in the group, and the
                        // group clears the buttons of the other values.
                        this.Bind(this.ViewModel, vm => vm.Selected, view => view.rbValue.IsChecked)
                            .DisposeWith(disposables);
                    });
        }
    }
}
