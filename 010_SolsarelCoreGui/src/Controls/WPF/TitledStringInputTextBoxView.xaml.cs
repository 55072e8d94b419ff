using System.Reactive.Disposables;
using ReactiveUI;

namespace Solsarel.Core.Gui.Controls.WPF
{
    /// <summary>
    /// Non-generic base so the XAML root element can name a concrete type.
    /// </summary>
    public class TitledStringInputTextBoxViewBase : ReactiveUserControl<TitledValueVm<string>>
    {
    }

    public partial class TitledStringInputTextBoxView : TitledStringInputTextBoxViewBase
    {
        public TitledStringInputTextBoxView()
        {
            InitializeComponent();
            this.WhenActivated(
                disposables =>
                    {
                        this.OneWayBind(this.ViewModel, vm => vm.Title, view => view.txtTitle.Text)
                            .DisposeWith(disposables);
                        // Two-way, so the typed text is the view model's Value.
                        this.Bind(this.ViewModel, vm => vm.Value, view => view.txtValue.Text)
                            .DisposeWith(disposables);
                        this.OneWayBind(this.ViewModel, vm => vm.IsReadonly, view => view.txtValue.IsReadOnly)
                            .DisposeWith(disposables);
                    });
        }
    }
}
