/*
 * Shows the jog increment radio selection inside a titled group, binding the view model's radio
 * view model and title one way into the child view and group header.
 */
#region

using System.Diagnostics.CodeAnalysis;
using System.Reactive.Disposables;
using Solsarel.Core.Gui;
using ReactiveUI;

#endregion

namespace Solsarel.Cnc.Machine.Jogging.Gui.WPF;

[ExcludeFromCodeCoverage]
public class JogIncrementSelectionViewBase : ReactiveUserControl<JogIncrementSelectionVm>
{
}

public partial class JogIncrementSelectionView
{
    public JogIncrementSelectionView()
    {
        InitializeComponent();

        // Bindings exist only while the view is active and are disposed on deactivation, so an old
        // view model is no longer tracked.
        this.WhenActivated(disposables =>
        {
            this.OneWayBind(ViewModel, vm => vm.JogIncrementsRadioVm, view => view.viewJogIncrements.ViewModel)
                .DisposeWith(disposables);

            this.OneWayBind(ViewModel, vm => vm.Title, view => view.grpInc.Header)
                .DisposeWith(disposables);
        });
    }
}
