using System.Reactive.Disposables;
using ReactiveUI;

namespace Solsarel.Core.Numeric.Gui.WPF
{
    /// <summary>
    /// Non-generic base so the XAML root element can name a concrete type.
    /// </summary>
    public class PositionViewBase : ReactiveUserControl<PositionVm>
    {
    }

    /// <summary>
    /// The axis text boxes of a position, X, Y, Z, A, B, C and W, one below the other.
    /// </summary>
    public partial class PositionView : PositionViewBase
    {
        public PositionView()
        {
            InitializeComponent();
            this.WhenActivated(disposables =>
            {
                this.OneWayBind(ViewModel, vm => vm.XVm, view => view.txtX.ViewModel).DisposeWith(disposables);
                this.OneWayBind(ViewModel, vm => vm.YVm, view => view.txtY.ViewModel).DisposeWith(disposables);
                this.OneWayBind(ViewModel, vm => vm.ZVm, view => view.txtZ.ViewModel).DisposeWith(disposables);
                this.OneWayBind(ViewModel, vm => vm.AVm, view => view.txtA.ViewModel).DisposeWith(disposables);
                this.OneWayBind(ViewModel, vm => vm.BVm, view => view.txtB.ViewModel).DisposeWith(disposables);
                this.OneWayBind(ViewModel, vm => vm.CVm, view => view.txtC.ViewModel).DisposeWith(disposables);
                this.OneWayBind(ViewModel, vm => vm.WVm, view => view.txtW.ViewModel).DisposeWith(disposables);
            });
        }
    }
}
