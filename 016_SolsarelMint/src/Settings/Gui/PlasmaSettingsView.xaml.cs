/*
 * Shows the registered Plasma repositories in a list and wires the add and delete buttons to the
 * view model's Register and UnRegister commands, with translated captions. All bindings exist only
 * while the view is active. The list selection is two-way bound, so picking an item sets
 * SelectedRepository, which UnRegister acts on.
 */
namespace Solsarel.Mint.Settings.Gui
{
    using System.Reactive.Disposables;
    using ReactiveUI;

    public partial class PlasmaSettingsView : PlasmaSettingsViewBase
    {
        public PlasmaSettingsView()
        {
            // Creates the named controls (lstPlasmas, btnAdd, btnDelete, grpRegistered) that the
            // bindings target.
            InitializeComponent();

            // Each binding is disposed on deactivation, so reactivating the view rebinds instead
            // of stacking duplicate bindings.
            this.WhenActivated(disposables =>
            {
                // Registered Repositories
                this.OneWayBind(
                    ViewModel,
                    vm => vm.RegisteredRepositories,
                    view => view.lstPlasmas.ItemsSource)
                    .DisposeWith(disposables);

                // Register Command
                this.Bind(ViewModel, vm => vm.SelectedRepository, view => view.lstPlasmas.SelectedItem)
                    .DisposeWith(disposables);
                // BindCommand also drives each button's enabled state from its command's
                // CanExecute.
                this.BindCommand(
                    ViewModel,
                    vm => vm.Register,
                    view => view.btnAdd)
                    .DisposeWith(disposables);
                this.OneWayBind(ViewModel, vm => vm.RegisterRepositoryTitle, view => view.btnAdd.Content)
                    .DisposeWith(disposables);

                // UnRegister Command
                this.BindCommand(
                    ViewModel,
                    vm => vm.UnRegister,
                    view => view.btnDelete)
                    .DisposeWith(disposables);
                this.OneWayBind(ViewModel, vm => vm.RemoveRepositoryTitle, view => view.btnDelete.Content)
                    .DisposeWith(disposables);

                // Registered Title
                this.OneWayBind(ViewModel, vm => vm.RegisteredRepositoriesTitle, view => view.grpRegistered.Header)
                    .DisposeWith(disposables);
            });
        }
    }
}
