/*
 * Pairs a read-only title with a nested integer input view. While the view is active, the title is
 * bound one way and the nested view's view model is bound both ways to the view model's user
 * input.
 */
using System.Reactive.Disposables;
using System.Windows.Controls;
using ReactiveUI;

namespace Solsarel.Core.Gui.Controls.WPF
{
    public class TitledIntTextBoxViewBase : ReactiveUserControl<TitledIntTextBoxVm>
    {
        public TitledIntTextBoxViewBase()
        {
        }
    }

    public partial class TitledIntInputTextBoxView
    {
        public TitledIntInputTextBoxView()
        {
            InitializeComponent();
            this.WhenActivated(
                disposables =>
                    {
                        this.OneWayBind(this.ViewModel, vm => vm.Title, view => view.txtTitle.Text)
                            .DisposeWith(disposables);
                        this.Bind(this.ViewModel, vm => vm.UserInput, view => view.iiUserInput.ViewModel)
                            .DisposeWith(disposables);
                    });
        }
    }
}
