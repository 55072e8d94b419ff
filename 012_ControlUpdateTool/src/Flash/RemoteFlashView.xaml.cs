/*
 * WPF view for flash preparation: one button bound to PrepareFlash with its translated caption,
 * plus a header and a Yes/No text showing whether the flash is prepared. These bindings exist only
 * while the control is active.
 */
using System.Reactive.Disposables;
using System.Windows.Controls;
using System.Windows.Markup;
using Solsarel.Cnc.Gui.Machine;
using ReactiveUI;

namespace ControlUpdateTool.Flash
{
    /// <summary>
    /// Empty non-generic base so the XAML partial class can derive from ReactiveUserControl of
    /// RemoteFlashVm.
    /// </summary>
    public class RemoteFlashViewBase : ReactiveUserControl<RemoteFlashVm>
    {
    }

    /// <summary>
    /// Interaction logic for RemoteFlashView.xaml
    /// </summary>
    public partial class RemoteFlashView : RemoteFlashViewBase
    {
        public RemoteFlashView()
        {
            InitializeComponent();
            this.WhenActivated(disposables =>
            {
                this.BindCommand(ViewModel, vm => vm.PrepareFlash, view => view.btnPrepareFlash)
                    .DisposeWith(disposables);
                this.OneWayBind(ViewModel, vm => vm.PrepareFlashTitle, view => view.btnPrepareFlash.Content).DisposeWith(disposables);
                
                this.OneWayBind(ViewModel, vm => vm.FlashPreparedTitle, view => view.hdrIsPrepared.Text).DisposeWith(disposables);
                this.OneWayBind(ViewModel, vm => vm.FlashPrepared, view => view.txtIsPrepared.Text).DisposeWith(disposables);
            });
        }
    }
}
