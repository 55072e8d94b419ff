/*
 * Shows an optional settings group. A check box bound both ways to the view model's flag decides
 * whether the group holding the editable view is visible, and the label shows the flag's title.
 */
using System.Reactive.Disposables;
using System.Windows;
using System.Windows.Controls;
using ReactiveUI;

namespace Solsarel.Core.Gui.Controls.WPF
{
    public class OptionalEditableViewBase : ReactiveUserControl<IOptionalEditableVm>
    {
        public OptionalEditableViewBase()
        {
        }
    }

    public partial class OptionalEditableView
    {
        public OptionalEditableView()
        {
            InitializeComponent();
            this.WhenActivated(
                disposables =>
                    {
                        this.OneWayBind(this.ViewModel, vm => vm.HasEditableVm.Title, view => view.txtOpt.Text)
                            .DisposeWith(disposables);
                        this.Bind(this.ViewModel, vm => vm.HasEditableVm.Value, view => view.chkHasOpt.IsChecked)
                            .DisposeWith(disposables);
                        // The same flag drives visibility through ReactiveUI's binding type
                        // conversion, so unchecking hides the group while its view model stays
                        // bound.
                        this.OneWayBind(this.ViewModel, vm => vm.HasEditableVm.Value, view => view.grpOpt.Visibility)
                            .DisposeWith(disposables);
                        this.OneWayBind(this.ViewModel, vm => vm.EditableVmObject, view => view.configView.ViewModel)
                            .DisposeWith(disposables);
                    });
        }
    }
}
