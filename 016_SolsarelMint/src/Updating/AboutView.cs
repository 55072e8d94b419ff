/*
 * Displays the about and update panel. Once the control is activated, each label, header and list
 * is bound one way from AboutVm, and the check-for-updates button is bound to its command. All
 * shown text, including the titles of the version rows, comes from the view model.
 */
using System.Reactive.Disposables;
using ReactiveUI;

namespace Solsarel.Mint.Updating;

/// <summary>
/// Closes the generic ReactiveUserControl over AboutVm, which gives the partial view its typed
/// ViewModel property for the bindings.
/// </summary>
public class AboutViewBase : ReactiveUserControl<AboutVm> { }

public partial class AboutView : AboutViewBase
{
    public AboutView()
    {
        InitializeComponent();

        // The bindings are created on each activation and disposed with the disposables on
        // deactivation, so an unloaded view stops tracking the view model.
        this.WhenActivated(disposables =>
        {
            this.OneWayBind(ViewModel, vm => vm.AboutTitle, view => view.txtTitle.Text)
                .DisposeWith(disposables);
            this.OneWayBind(ViewModel, vm => vm.Copyright, view => view.txtCopyright.Text)
                .DisposeWith(disposables);
            // Nested paths watch both the sub view model and its property, so replacing
            // InstalledVersionVm or changing its Title updates this text.
            this.OneWayBind(ViewModel, vm => vm.InstalledVersionVm.Title, view => view.hdrBuild.Text)
                .DisposeWith(disposables);
            this.OneWayBind(ViewModel, vm => vm.InstalledVersionVm.Value, view => view.txtBuild.Text)
                .DisposeWith(disposables);
            this.OneWayBind(ViewModel, vm => vm.UpdateGroupTitle, view => view.grpUpdate.Header)
                .DisposeWith(disposables);
            this.OneWayBind(ViewModel, vm => vm.CheckForUpdatesTitle, view => view.btnCheckForUpdate.Content)
                .DisposeWith(disposables);
            // Binding the command lets the command execute on click, and its CanExecute drives
            // whether the button is enabled.
            this.BindCommand(ViewModel, vm => vm.CheckForUpdatesCommand, view => view.btnCheckForUpdate)
                .DisposeWith(disposables);
            this.OneWayBind(ViewModel, vm => vm.AvailableUpdateVersionVm.Title, view => view.hdrAvailableUpdate.Text)
                .DisposeWith(disposables);
            this.OneWayBind(ViewModel, vm => vm.AvailableUpdateVersionVm.Value, view => view.txtAvailableUpdate.Text)
                .DisposeWith(disposables);
            this.OneWayBind(ViewModel, vm => vm.LastCheckedVm.Title, view => view.hdrLastChecked.Text)
                .DisposeWith(disposables);
            this.OneWayBind(ViewModel, vm => vm.LastCheckedVm.Value, view => view.txtLastChecked.Text)
                .DisposeWith(disposables);
            this.OneWayBind(ViewModel, vm => vm.ChangeLogTitle, view => view.hdrChanges.Text)
                .DisposeWith(disposables);
            this.OneWayBind(ViewModel, vm => vm.ChangeLogEntries, view => view.lstChanges.ItemsSource)
                .DisposeWith(disposables);
        });
    }
}
