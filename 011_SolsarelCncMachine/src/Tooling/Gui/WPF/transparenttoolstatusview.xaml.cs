/*
 * Shows the same ToolStatusVm values as ToolStatusView (active tool, feed, spindle speed and
 * dwell) but without a group header, so only header and value texts are bound. Bindings are made
 * on each activation and disposed with it. The spindle header and value are shown or collapsed
 * together from ShowSpindleVm, while the other rows are always bound.
 */
using System;
using System.Windows;
using System.Windows.Controls;
using System.Reactive.Disposables;
using ReactiveUI;

namespace Solsarel.Cnc.Machine.Tooling.Gui.WPF
{
    /// <summary>
    /// Code-behind base class for <see cref="TransparentToolStatusView"/>.
    /// </summary>
    public class TransparentToolStatusViewBase : ReactiveUserControl<ToolStatusVm>
    {
    }

    /// <summary>
    /// Interaction logic for TransparentToolStatusView.xaml
    /// </summary>
    public partial class TransparentToolStatusView : TransparentToolStatusViewBase
    {
        public TransparentToolStatusView()
        {
            InitializeComponent();

            this.WhenActivated(disposables =>
            {
                // IdVm
                this.OneWayBind(ViewModel, vm => vm.ActiveToolVm.Title, view => view.hdrActiveTool.Text).DisposeWith(disposables);
                this.OneWayBind(ViewModel, vm => vm.ActiveToolVm.Value, view => view.txtActiveTool.Text).DisposeWith(disposables);

                // FeedrateVm
                this.OneWayBind(ViewModel, vm => vm.CurrentVelocityVm.Title, view => view.hdrFeed.Text).DisposeWith(disposables);
                this.OneWayBind(ViewModel, vm => vm.CurrentVelocityVm.Value, view => view.txtFeed.Text).DisposeWith(disposables);

                // SpindleRateVm
                this.OneWayBind(ViewModel, vm => vm.SpindleRateVm.Title, view => view.hdrSpindleSpeed.Text).DisposeWith(disposables);
                // Spindle speed is bound to the formatted DisplayValue of its user input, not to a
                // Value as the other rows are.
                this.OneWayBind(ViewModel, vm => vm.SpindleRateVm.UserInput.DisplayValue, view => view.txtSpindleSpeed.Text).DisposeWith(disposables);
                // The subscription sets both elements at activation from the current flag and
                // again on every change, until deactivation disposes it.
                this.WhenAnyValue(view => view.ViewModel.ShowSpindleVm)
                    .Subscribe(show =>
                    {
                        hdrSpindleSpeed.Visibility = show ? Visibility.Visible : Visibility.Collapsed;
                        txtSpindleSpeed.Visibility = show ? Visibility.Visible : Visibility.Collapsed;
                    })
                    .DisposeWith(disposables);

                // ActiveDwellVm
                this.OneWayBind(ViewModel, vm => vm.ActiveDwellVm.Title, view => view.hdrDwell.Text).DisposeWith(disposables);
                this.OneWayBind(ViewModel, vm => vm.ActiveDwellVm.Value, view => view.txtDwell.Text).DisposeWith(disposables);
            });
        }
    }
}
