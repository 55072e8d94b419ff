/*
 * Shows a PreRunChecksVm's prompt text and its Issues collection in an items control, binding both
 * only while the view is active.
 */
using System.Reactive.Disposables;
using System.Windows;
using ReactiveUI;

namespace Solsarel.Cnc.Machine.Automatic.Gui.WPF
{
    public class PreRunChecksViewBase : ReactiveUserControl<PreRunChecksVm>
    {
        public PreRunChecksViewBase()
        {
        }
    }

    public partial class PreRunChecksView : PreRunChecksViewBase
    {
        public PreRunChecksView()
        {
            InitializeComponent();

            this.WhenActivated(disposables =>
            {
                this.OneWayBind(ViewModel, vm => vm.Prompt, view => view.txtPrompt.Text)
                    .DisposeWith(disposables);
                // The collection object itself becomes ItemsSource, so if it raises change
                // notifications, the list updates in place without rebinding.
                this.OneWayBind(ViewModel, vm => vm.Issues, view => view.itemsIssues.ItemsSource)
                    .DisposeWith(disposables);
            });
        }
    }
}
