/*
 * Edits a repository's description. The view model gives each of the name, manufacturer and id
 * fields a title and a value. On activation each title feeds a header one-way, and the name and
 * manufacturer boxes write back to their values. The id's UserInput object becomes the view model
 * of a nested view, and every binding is disposed on deactivation.
 */
namespace Solsarel.Tech.Plasma.Gui.Editing.WPF;

using System.Reactive.Disposables;
using ReactiveUI;

public class PlasmaTechRepositoryDescriptionViewBase
: ReactiveUserControl<PlasmaTechRepositoryDescriptionVm>
{
}

/// <summary>
/// Interaction logic for PlasmaTechRepositoryDescriptionView.xaml
/// </summary>
public partial class PlasmaTechRepositoryDescriptionView
: PlasmaTechRepositoryDescriptionViewBase
{
    public PlasmaTechRepositoryDescriptionView()
    {
        this.InitializeComponent();
        this.WhenActivated(
            disposables => 
            {
                this.OneWayBind(
                        this.ViewModel,
                        vm => vm.NameVm.Title,
                        view => view.hdrName.Text )
                    .DisposeWith( disposables );
                // Two-way, so typing in the box updates NameVm.Value and a change to the value
                // refreshes the box; the ManufacturerVm pair below works the same way.
                this.Bind(
                        this.ViewModel, 
                        vm => vm.NameVm.Value, 
                        view => view.txtName.Text)
                    .DisposeWith( disposables );

                this.OneWayBind(
                        this.ViewModel,
                        vm => vm.ManufacturerVm.Title,
                        view => view.hdrManufacturer.Text )
                    .DisposeWith( disposables );
                this.Bind(
                        this.ViewModel, 
                        vm => vm.ManufacturerVm.Value, 
                        view => view.txtManufacturer.Text)
                    .DisposeWith( disposables );

                this.OneWayBind(
                        this.ViewModel,
                        vm => vm.IdVm.Title,
                        view => view.hdrId.Text )
                    .DisposeWith( disposables );
                // One-way: the nested control receives the UserInput object and edits it itself,
                // so nothing is written back through this binding.
                this.OneWayBind(
                        this.ViewModel,
                        vm => vm.IdVm.UserInput,
                        view => view.txtId.ViewModel )
                    .DisposeWith( disposables );
            });
    }
}
