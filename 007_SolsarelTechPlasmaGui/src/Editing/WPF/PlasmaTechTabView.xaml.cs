/*
 * Renders one tab header, showing the view model's Title as text and its IconKey as the icon kind,
 * both one-way and released on deactivation.
 */
namespace Solsarel.Tech.Plasma.Gui.Editing.WPF;

using System.Reactive.Disposables;
using ReactiveUI;

public class PlasmaTechTabViewBase
: ReactiveUserControl<PlasmaTechTabVm>
{
}

/// <summary>
/// Interaction logic for PlasmaTechTabView.xaml
/// </summary>
public partial class PlasmaTechTabView
: PlasmaTechTabViewBase
{
    public PlasmaTechTabView()
    {
        this.InitializeComponent();

        this.WhenActivated(
            disposables => 
            {
                this.OneWayBind( this.ViewModel, vm => vm.Title, view => view.txtTabTitle.Text )
                    .DisposeWith( disposables );
                this.OneWayBind( this.ViewModel, vm => vm.IconKey, view => view.iconImg.Kind )
                    .DisposeWith( disposables );
            });
    }
}
