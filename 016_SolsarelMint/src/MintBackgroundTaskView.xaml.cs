/*
 * Shows one background task. On activation it binds Progress to the progress bar, TaskName to the
 * text block and CancelTaskCommand to the cancel button. All three bindings are disposed when the
 * view deactivates.
 */
using ReactiveUI;
using System.Reactive.Disposables;
using System.Windows.Controls;

namespace Solsarel.Mint
{
    /// <summary>
    /// Interaction logic for MintBackgroundTaskView.xaml
    /// </summary>
    public partial class MintBackgroundTaskView : MintBackgroundTaskViewBase
    {
        public MintBackgroundTaskView()
        {
            this.InitializeComponent();

            this.WhenActivated(disposables =>
            {
                this.OneWayBind(ViewModel, vm => vm.Progress, view => view.prgBar.Value).DisposeWith(disposables);

                this.OneWayBind(ViewModel, vm => vm.TaskName, view => view.txtTaskName.Text).DisposeWith(disposables);

                this.BindCommand(ViewModel, vm => vm.CancelTaskCommand, view => view.btnCancelTask).DisposeWith(disposables);
            });
        }
    }
}
