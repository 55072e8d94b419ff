/*
 * Lets the user edit consumable groups using two read-only consumable lists: one holds the
 * consumables the edited model depends on, the other holds the members of the currently selected
 * group. Choosing a group swaps the member list's repository, and changing the edited model swaps
 * the available list's repository. The add and remove commands move the selected consumables into
 * or out of the selected group's repository, then notify the edited model once. Whether each
 * command is enabled is recomputed from selection and model changes and published on the
 * dispatcher scheduler.
 */
using System;
using System.Linq;
using System.Reactive.Linq;
using DynamicData.Binding;
using Solsarel.Core.Unique;
using ReactiveUI;

namespace Solsarel.Tech.Plasma.Gui.Editing
{
    public class ConsumableGroupEntryVm : UniqueEntityEntryVm<ConsumableGroup>
    {
        public UniqueEntityRepositoryVm<Consumable> AvailableConsumablesVm { get; }

        public UniqueEntityRepositoryVm<Consumable> SelectedConsumableGroupMembersVm { get; }

        public ReactiveCommand<System.Reactive.Unit,System.Reactive.Unit> AddGroupMembers { get; }

        public ReactiveCommand<System.Reactive.Unit,System.Reactive.Unit> RemoveGroupMembers { get; }

        public ConsumableGroupEntryVm(PlasmaTechEditingVmCommonServices vmScope) : base(vmScope)
        {
            Title = Translator.Translate("Consumable Groups");

            AvailableConsumablesVm=new UniqueEntityRepositoryVm<Consumable>(vmScope)
            {
                Title = Translator.Translate("Available Consumables"),
                IsReadOnly = true
            };
            SelectedConsumableGroupMembersVm=new UniqueEntityRepositoryVm<Consumable>(vmScope)
            {
                Title = Translator.Translate("Group Members"),
                IsReadOnly = true
            };

            AddGroupMembers = ReactiveCommand.Create(() =>
                {
                    // Without a selected group or a selection there is nothing to change, so the
                    // command returns without notifying the model.
                    if (SelectedConsumableGroupMembersVm.Model == null || AvailableConsumablesVm.SelectedVms == null)
                        return;

                    foreach (var l in AvailableConsumablesVm.SelectedVms)
                    {
                        // Only selected items that are ConsumableVm are added; any other item is
                        // skipped.
                        if (l is ConsumableVm vm)
                            SelectedConsumableGroupMembersVm.Model.AddOrUpdate(vm.Model);
                    }

                    // Called once after the loop, not once per consumable, so listeners see a
                    // single change per command run.
                    Model?.NotifyEntitiesChanged();
                },
                this
                    .WhenPropertyChanged(x=>x.AvailableConsumablesVm.SelectedVms,true)
                    .Select(_=>true)
                    .Merge(
                        this.WhenAnyValue(x=>x.SelectedConsumableGroupMembersVm.Model)
                            .Select(_ => false)
                    )
                    .Select(_=>AvailableConsumablesVm?.SelectedVms!=null && AvailableConsumablesVm.SelectedVms.Count>0 && SelectedConsumableGroupMembersVm?.Model!=null)
                    .ObserveOn(SchedulerProvider.Dispatcher));
            
            
            RemoveGroupMembers = ReactiveCommand.Create(() =>
                {
                    if (SelectedConsumableGroupMembersVm.Model == null || SelectedConsumableGroupMembersVm.SelectedVms == null)
                        return;

                    // Removes each selected member that is a ConsumableVm from the selected
                    // group's repository; other items are skipped.
                    foreach (var l in SelectedConsumableGroupMembersVm.SelectedVms)
                    {
                        if (l is ConsumableVm vm)
                            SelectedConsumableGroupMembersVm.Model.Remove(vm.Model);
                    }

                    Model?.NotifyEntitiesChanged();
                },
                this
                    .WhenPropertyChanged(x=>x.SelectedConsumableGroupMembersVm.SelectedVms,true)
                    .Select(_=>SelectedConsumableGroupMembersVm.SelectedVms!=null && SelectedConsumableGroupMembersVm.SelectedVms.Count>0 && SelectedConsumableGroupMembersVm?.Model!=null)
                    .ObserveOn(SchedulerProvider.Dispatcher));
            
            
            this.WhenAnyValue(x=>x.SelectedVm)
                .ObserveOn(SchedulerProvider.Dispatcher)
                .Subscribe(vm =>
            {
               IUniqueEntityRepository<Consumable> c = null;
                // Any selection that is not a ConsumableGroupVm, including null, leaves c null, so
                // the member list is given null.
                if (vm is ConsumableGroupVm sv)
                {
                    c = sv.Model.GroupMembers;
                }
                SelectedConsumableGroupMembersVm.AssignModel(c);
            });             
            
            
            this.WhenAnyValue(x=>x.Model)
                .ObserveOn(SchedulerProvider.Dispatcher)
                .Subscribe(model =>
                {
                    IUniqueEntityRepository<Consumable> c = null;
                    if (model != null)
                    {
                        // The first dependency of the model that implements
                        // IUniqueEntityRepository<Consumable> becomes the source of available
                        // consumables. If the model is null or has no such dependency, null is
                        // assigned.
                        var c2 = model.GetDependsOn()
                            .FirstOrDefault(x => typeof(IUniqueEntityRepository<Consumable>).IsAssignableFrom(
                                x.GetType())) as IUniqueEntityRepository<Consumable>;
                        if (c2!=null)
                        {
                            c = c2;
                        }                        
                    }
                    AvailableConsumablesVm.AssignModel(c);
                });                      
        }
    }
}
