using System.Reactive.Disposables;
using ReactiveUI;

namespace Solsarel.Core.Gui.Controls.WPF
{
    /// <summary>
    /// Non-generic base so the XAML root element can name a concrete type.
    /// </summary>
    public class TitledDoubleInputTextBoxViewBase : ReactiveUserControl<TitledDoubleTextBoxVm>
    {
    }

    /// <summary>
    /// The title, the numeric box of UserInput and the units shown beside it.
    /// </summary>
    public partial class TitledDoubleInputTextBoxView : TitledDoubleInputTextBoxViewBase
    {
        public TitledDoubleInputTextBoxView()
        {
            InitializeComponent();
            this.WhenActivated(
                disposables =>
                    {
                        this.OneWayBind(this.ViewModel, vm => vm.Title, view => view.txtTitle.Text)
                            .DisposeWith(disposables);
                        this.OneWayBind(this.ViewModel, vm => vm.UserInput, view => view.iiUserInput.ViewModel)
                            .DisposeWith(disposables);
                        this.OneWayBind(this.ViewModel, vm => vm.DisplayUnits, view => view.txtUnits.Text)
                            .DisposeWith(disposables);
                    });
        }
    }
}
