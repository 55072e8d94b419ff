/*
 * WPF view for a consumable group entry: it hands its view model to the entryCgs control and,
 * while active, binds two child list views and the add and remove buttons to the view model,
 * releasing those bindings on deactivation. It also declares a non-generic base type over
 * MaterialEntryVm.
 */
using ReactiveUI;
using System;
using System.Reactive.Disposables;
using MahApps.Metro.IconPacks;

namespace Solsarel.Tech.Plasma.Gui.Editing.WPF {
    /// <summary>
    /// Interaction logic for ConsumableGroupEntryView.xaml
    /// </summary>
    public partial class ConsumableGroupEntryView : ConsumableGroupEntryViewBase {

        public ConsumableGroupEntryView() {
            InitializeComponent();

            // Runs for the view's whole lifetime, outside activation, passing the current and each
            // later ViewModel, null included, to entryCgs.
            this.WhenAnyValue(x => x.ViewModel)
                .Subscribe(vm => entryCgs.ViewModel = vm);

            // Each binding is added to disposables so deactivation tears it down.
            this.WhenActivated(disposables => {
                this.OneWayBind(ViewModel, vm => vm.AvailableConsumablesVm, view => view.viewConsumables.ViewModel)
                    .DisposeWith(disposables);
                this.OneWayBind(ViewModel, vm => vm.SelectedConsumableGroupMembersVm, view => view.viewGroupMembers.ViewModel)
                    .DisposeWith(disposables);
                this.BindCommand(ViewModel, vm => vm.AddGroupMembers, view => view.btnAddCons)
                    .DisposeWith(disposables);
                this.BindCommand(ViewModel, vm => vm.RemoveGroupMembers, view => view.btnRemCons)
                    .DisposeWith(disposables);
            });         
        }
    }

    public class MaterialEntryViewBase : ReactiveUserControl<MaterialEntryVm> { }
}
