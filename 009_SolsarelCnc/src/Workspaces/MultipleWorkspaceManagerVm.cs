/*
 * Manages workspace tabs and keeps the menus in step with whichever tab is active. On each change
 * of ActiveTabVm it swaps the newly active view model's menu contribution sets into the shared
 * composer. It then asks every tab's view model that has menu entries to remove them, and lets
 * only the active one append its entries again. It also handles SelectWorkspaceCommand by
 * activating the tab whose view model is the command's workspace, which is how WorkspaceMenuEntry
 * switches tabs.
 */
namespace Solsarel.Cnc.Workspaces
{
    using System;
    using System.Collections.Generic;
    using System.Linq;
    using System.Reactive.Linq;
    using Solsarel.Cnc.Gui.Workspaces;
    using Solsarel.Core.Command;
    using Solsarel.Core.Gui;
    using Solsarel.Core.Gui.Tabs;
    using Solsarel.Core.Menus;
    using Solsarel.Core.Reactive;
    using Solsarel.Core.Translation;
    using ReactiveUI;

    public class MultipleWorkspaceManagerVm : TabManagerVm, ICommandHandler<SelectWorkspaceCommand>
    {
        /// <summary>
        /// Shared menu holder, passed to every IHasMenuEntries call; its composer applies and
        /// removes contribution sets.
        /// </summary>
        private readonly WorkspaceMenuScope menuScope_;
        
        public MultipleWorkspaceManagerVm(
            ISchedulerProvider schedulerProvider,
            ITranslationProvider translator,
            WorkspaceMenuScope menuScope)
            : base(schedulerProvider, translator)
        {
            this.menuScope_ = menuScope ?? throw new ArgumentNullException(nameof(menuScope));

            // WhenAnyValue also emits the current value on subscription, so this runs once during
            // construction and again with null when no tab is active, which clears all applied
            // sets.
            this.WhenAnyValue(x => x.ActiveTabVm)
                .Subscribe(active =>
                    {
                        this.UpdateActiveMenuContributions(active?.ViewModel as IHasMenuContributions);

                        // Removal runs for every tab, the active one included, before appending,
                        // so the active view model's entries are removed and re-added rather than
                        // appended twice.
                        foreach (var workspaceVm in this.TabVms.Items)
                        {
                            if (workspaceVm.ViewModel is IHasMenuEntries vmWithMenuEntries)
                            {
                                vmWithMenuEntries.RemoveMenuEntries(this.menuScope_);
                            }
                        }
                        
                        if (this.ActiveTabVm?.ViewModel is IHasMenuEntries vmWithMenuEntries2)
                        {
                            vmWithMenuEntries2.AppendMenuEntries(this.menuScope_);
                        }
                    });
        }

        public IObservable<bool> EnabledObs => Observable.Return(true);
        public bool Enabled => true;

        /// <summary>
        /// Sets currently applied to the composer, keyed by Id ignoring case, the same comparison
        /// used to build the new sets.
        /// </summary>
        private readonly Dictionary<string, MenuContributionSet> activeContributionSets_ =
            new Dictionary<string, MenuContributionSet>(StringComparer.OrdinalIgnoreCase);

        /// <summary>
        /// Diffs the new sets against the applied ones: with A1 and B1 applied and new sets a (the
        /// same A1 instance, key differs only in case) and C1, A1 stays, B1 is removed and C1 is
        /// applied. A set with the same Id but a different instance is removed and then applied
        /// again.
        /// </summary>
        private void UpdateActiveMenuContributions(IHasMenuContributions activeContributions)
        {
            // Null sets are skipped, and when several share an Id ignoring case the last one wins.
            var newSets = (activeContributions?.MenuContributionSets ?? Enumerable.Empty<MenuContributionSet>())
                .Where(set => set != null)
                .GroupBy(set => set.Id, StringComparer.OrdinalIgnoreCase)
                .ToDictionary(group => group.Key, group => group.Last(), StringComparer.OrdinalIgnoreCase);

            // ToList takes a snapshot so entries can be removed from the dictionary inside the
            // loop.
            foreach (var currentContribution in activeContributionSets_.ToList())
            {
                if (!newSets.TryGetValue(currentContribution.Key, out var newContribution) ||
                    !ReferenceEquals(currentContribution.Value, newContribution))
                {
                    // If the composer is null, the bookkeeping still updates but nothing reaches
                    // the menu.
                    this.menuScope_.MenuContributionComposer?.Remove(currentContribution.Value);
                    activeContributionSets_.Remove(currentContribution.Key);
                }
            }

            foreach (var newContribution in newSets.Values)
            {
                if (!activeContributionSets_.TryGetValue(newContribution.Id, out var currentContribution) ||
                    !ReferenceEquals(currentContribution, newContribution))
                {
                    this.menuScope_.MenuContributionComposer?.Apply(newContribution);
                    activeContributionSets_[newContribution.Id] = newContribution;
                }
            }
        }

        /// <summary>
        /// The tab title comes from the view model, and the tooltip is passed through the
        /// translator, null included when omitted.
        /// </summary>
        public void AddWorkspaceVm(VmBase vm, string iconkey, string tooltip = null)
        {
            this.AddTabVm(new TabVm(vm) { Title = vm.Title, IconKey = iconkey, Tooltip = this.Translator.Translate(tooltip) });
        }

        public void AddWorkspaceVm(TabVm tab)
        {
            this.AddTabVm(tab);
        }

        public void Execute(SelectWorkspaceCommand command)
        {
            // A null command and a command with a null workspace both throw, naming command.
            if (command?.Workspace == null)
            {
                throw new ArgumentNullException(nameof(command));
            }

            // Matched by reference; if no tab holds this view model, the active tab stays
            // unchanged.
            var workspaceTab = this.TabVms.Items.FirstOrDefault(x => ReferenceEquals(x?.ViewModel, command.Workspace));
            if (workspaceTab != null)
            {
                this.ActiveTabVm = workspaceTab;
            }
        }
    }
}
