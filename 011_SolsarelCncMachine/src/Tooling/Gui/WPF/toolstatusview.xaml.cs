/*
 * Shows the live tool status of a ToolStatusVm inside a titled group: active tool, feed, dwell and
 * spindle speed, each as a header text and a value text. All bindings are made on activation and
 * disposed with it, so they track the view model only while the control is active. Only the
 * spindle pair is shown or hidden, following the view model's ShowSpindleVm flag.
 */
using System;
using System.Windows.Controls;
using System.Reactive.Disposables;
using ReactiveUI;
using System.Windows;
using System.Reactive.Linq;

namespace Solsarel.Cnc.Machine.Tooling.Gui.WPF
{
    /// <summary>
    /// Code-behind base class for <see cref="ToolStatusView"/>.
    /// </summary>
    public class ToolStatusViewBase : ReactiveUserControl<ToolStatusVm>
    {
    }

    /// <summary>
    /// Interaction logic for ToolStatusView.xaml
    /// </summary>
    public partial class ToolStatusView : ToolStatusViewBase
    {
        public ToolStatusView()
        {
            InitializeComponent();

            this.WhenActivated(disposables =>
            {
                this.OneWayBind(ViewModel, vm => vm.Title, view => view.grpToolStatus.Header).DisposeWith(disposables);

                // IdVm
                this.OneWayBind(ViewModel, vm => vm.ActiveToolVm.Title, view => view.hdrActiveTool.Text).DisposeWith(disposables);
                this.OneWayBind(ViewModel, vm => vm.ActiveToolVm.Value, view => view.txtActiveTool.Text).DisposeWith(disposables);

                // FeedrateVm
                this.OneWayBind(ViewModel, vm => vm.CurrentVelocityVm.Title, view => view.hdrFeed.Text).DisposeWith(disposables);
                this.OneWayBind(ViewModel, vm => vm.CurrentVelocityVm.Value, view => view.txtFeed.Text).DisposeWith(disposables);

                // ActiveDwellVm
                this.OneWayBind(ViewModel, vm => vm.ActiveDwellVm.Title, view => view.hdrDwell.Text).DisposeWith(disposables);
                this.OneWayBind(ViewModel, vm => vm.ActiveDwellVm.Value, view => view.txtDwell.Text).DisposeWith(disposables);

                // SpindleRateVm
                this.OneWayBind(ViewModel, vm => vm.SpindleRateVm.Title, view => view.hdrSpindleSpeed.Text).DisposeWith(disposables);
                // Spindle speed shows the formatted DisplayValue of its user input, not a Value as
                // the other rows do.
                this.OneWayBind(ViewModel, vm => vm.SpindleRateVm.UserInput.DisplayValue, view => view.txtSpindleSpeed.Text).DisposeWith(disposables);
                // WhenAnyValue emits the current flag first and then each change, so visibility is
                // right from activation onward. Collapsed also frees the rows' layout space.
                this.WhenAnyValue(view => view.ViewModel.ShowSpindleVm)
                    .Subscribe(show =>
                    {
                        hdrSpindleSpeed.Visibility = show ? Visibility.Visible : Visibility.Collapsed;
                        txtSpindleSpeed.Visibility = show ? Visibility.Visible : Visibility.Collapsed;
                    })
                    .DisposeWith(disposables);
            });
        }
    }
}
