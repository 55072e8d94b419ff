/*
 * Shows a titled group that hosts a graphic display and a code display, each fed its own child
 * view model taken from NcDisplayVm. The code area's visibility follows a view model flag. The
 * bindings live only while the view is activated.
 */
using System.Reactive.Disposables;
using ReactiveUI;

namespace Solsarel.Cnc.Interp.Gui.WPF;

public class NcDisplayViewBase : ReactiveUserControl<NcDisplayVm>
{
    public NcDisplayViewBase()
    {
    }
}

public partial class NcDisplayView : NcDisplayViewBase
{
    public NcDisplayView()
    {
        InitializeComponent();

        this.WhenActivated(disposables =>
        {
            this.OneWayBind(ViewModel,

                            vm => vm.Title,

                            view => view.grpNcDisplay.Header)

                .DisposeWith(disposables);

            // Replacing the child view model on NcDisplayVm rebinds the hosted view without
            // recreating this control.
            this.OneWayBind(ViewModel,

                            vm => vm.NcGraphicDisplayVm,

                            view => view.hostGraph.ViewModel)

                .DisposeWith(disposables);

            this.OneWayBind(ViewModel,

                            vm => vm.NcCodeDisplayVm,

                            view => view.hostCode.ViewModel)

                .DisposeWith(disposables);

            // A boolean-to-Visibility conversion is used here: true shows the code border and
            // false collapses it, so the graphic display can use the freed space.
            this.OneWayBind(ViewModel,

                            vm => vm.NcCodeVisible,

                            view => view.bdrCode.Visibility)

                .DisposeWith(disposables);
        });
    }
}
