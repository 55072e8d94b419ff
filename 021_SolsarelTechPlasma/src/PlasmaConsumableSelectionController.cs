/*
 * Keeps track of which plasma consumable group is selected and which of its consumable aliases is
 * active, and splits the repository's aliases into available and unavailable lists to match. Each
 * public Select method takes a guard lock, builds a new selection state from the current one and
 * the request, and then has FilterConsumables rebuild both lists and pick the active alias before
 * the state is published through Selection. Changes in the repository's unsaved changes feed the
 * current selection back through SelectMany, so the lists follow edits to the aliases. Dispose
 * ends that subscription.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Reactive.Disposables;
using System.Reactive.Linq;
using Solsarel.Core;
using Solsarel.Core.Reactive;
using Newtonsoft.Json.Linq;
using DynamicData;
using ReactiveUI;

namespace Solsarel.Tech.Plasma
{
    public class PlasmaConsumableSelectionController : ReactiveObject, IPlasmaConsumableSelectionController
    {
        private readonly object settingLock_ = new object();
        private readonly IDisposable cleanup_;
        /// <summary>
        /// Starts with no group and no alias, so the first Select call has nothing earlier to carry
        /// over.
        /// </summary>
        private PlasmaConsumableSelectionState selection_ = 
            new PlasmaConsumableSelectionState(null, null);
        private readonly SourceList<ConsumableGroupAlias> availableConsumableGroupAliases_ = new SourceList<ConsumableGroupAlias>();
        private readonly SourceList<ConsumableGroupAlias> unavailableConsumableGroupAliases_ = new SourceList<ConsumableGroupAlias>();
        private bool disposed_;

        #region Observable Properties

        public PlasmaConsumableSelectionState Selection {
            get { return selection_; }
            private set { this.RaiseAndSetIfChanged(ref selection_, value); }
        }

        public FileConsumableGroupAliasRepository AliasRepository { get; }

        public IObservableList<ConsumableGroupAlias> AvailableConsumableGroupAliases {
            get { return availableConsumableGroupAliases_.AsObservableList(); }
        }

        public IObservableList<ConsumableGroupAlias> UnavailableConsumableGroupAliases {
            get { return unavailableConsumableGroupAliases_.AsObservableList(); }
        }

        #endregion

        public PlasmaConsumableSelectionController
            (FileConsumableGroupAliasRepository aliasRepo)
        {
            AliasRepository = aliasRepo ?? throw new ArgumentNullException(nameof(aliasRepo));

            // Reruns the current selection whenever the repository reports unsaved changes and an
            // alias is already active. The lists are then rebuilt from the edited aliases, and the
            // active alias is swapped for its current instance.
            var disposeUnsavedChangesObsSub = AliasRepository.UnsavedChangesObs.Subscribe(x => {

                if (Selection?.ActiveConsumables != null && AliasRepository.UnsavedChanges)
                {
                    SelectMany(Selection);
                }
            });

            // Holds the subscription so that Dispose can end it.
            var cleanup = new CompositeDisposable();
            cleanup.Add(disposeUnsavedChangesObsSub);
            this.cleanup_ = cleanup;
        }

        public void SelectMany(PlasmaConsumableSelectionState selections)
        {
            using (var @lock = new DisposableLock(settingLock_)) {

                // If HasLock is false, the call returns and the selection stays as it was.
                if (!@lock.HasLock || selections == null)
                    return;

                var tsels = selections;

                // The alias is left null here so that FilterConsumables takes its carry-over
                // branch. It keeps the incoming state's alias if that alias is still available for
                // the group.
                var sel = new PlasmaConsumableSelectionState(selections.ActiveConsumableGroup, null);

                FilterConsumables(sel, tsels);

                this.Selection = sel;
            }
        }

        public void SelectConsumableGroup(ConsumableGroup group)
        {
            using (var @lock = new DisposableLock(settingLock_)) {

                if (!@lock.HasLock)
                    return;

                // Choosing the group that is already active does nothing, so the active alias is
                // not reset.
                if (Selection != null && Selection.ActiveConsumableGroup == group)
                    return;

                var tsel = Selection;

                var sel = new PlasmaConsumableSelectionState(group, null);

                FilterConsumables(sel, tsel);

                this.Selection = sel;
            }
        }

        public void SelectConsumables(ConsumableGroupAlias consumables)
        {
            using (var @lock = new DisposableLock(settingLock_)) {

                if (!@lock.HasLock)
                    return;

                if (Selection != null && Selection.ActiveConsumables == consumables)
                    return;

                var tsel = Selection;

                // Keeps the current group and asks for the given alias. If that alias is not
                // available for the group, FilterConsumables falls back to the first available
                // one.
                var sel = new PlasmaConsumableSelectionState(tsel.ActiveConsumableGroup, consumables);

                FilterConsumables(sel, tsel);

                this.Selection = sel;
            }
        }



        /// <summary>
        /// Fills in sel.ActiveConsumables, choosing from the rebuilt available list. A requested
        /// alias wins first, then the alias from oldstate, then the lowest Id, and null when the
        /// list is empty.
        /// </summary>
        private void FilterConsumables(
            PlasmaConsumableSelectionState sel,
            PlasmaConsumableSelectionState oldstate)
        {
            // With no aliases at all, both lists are emptied and no alias can be active.
            if (AliasRepository.Aliases.Count == 0) {
                availableConsumableGroupAliases_.Clear();
                unavailableConsumableGroupAliases_.Clear();
                sel.ActiveConsumables = null;
                return;
            }

            // An alias is available only if it belongs to the selected group and is not finalized.
            // For example, if the group has aliases with Ids 3, 1 and 2 and alias 2 is finalized,
            // the available list is [1, 3] and 2 goes to the unavailable list.
            var availableAliases = AliasRepository.Aliases.Entities.Items
                .Where(cga => cga.AliasedGroup != null && (cga.AliasedGroup.Id == sel.ActiveConsumableGroup.Id && !cga.Finalized))
                .OfType<ConsumableGroupAlias>()
                .OrderBy(cg => cg.Id);

            // Every alias that is not available counts as unavailable, including aliases of other
            // groups. Both lists are sorted by Id.
            var unavailableAliases = AliasRepository.Aliases.Entities.Items
                .Select(cga => {

                    if (availableAliases.Contains(cga))
                        return null;

                    return cga;
                })
                .OfType<ConsumableGroupAlias>()
                .OrderBy(cg => cg.Id);


            availableConsumableGroupAliases_.Edit(innercache => {
                innercache.Clear();
                innercache.AddRange(availableAliases);
            });

            unavailableConsumableGroupAliases_.Edit(innercache => {
                innercache.Clear();
                innercache.AddRange(unavailableAliases);
            });

            if (sel.ActiveConsumables != null) {

                if (availableConsumableGroupAliases_.Items.Contains(sel.ActiveConsumables)) {

                    // Its already in the items list. However, the comparison
                    // is failing.

                    sel.ActiveConsumables = availableConsumableGroupAliases_.Items
                        .First(cg => cg.Id == sel.ActiveConsumables.Id);

                } else {

                    // When the requested alias is not available, the first available alias is
                    // used. In the example above, a request for 2 ends with 1.
                    sel.ActiveConsumables = availableConsumableGroupAliases_.Items
                        .FirstOrDefault();
                }

            } else {

                // With no alias requested, the previous state's alias is kept if it is still
                // available.
                if (oldstate != null && oldstate.ActiveConsumables != null
                    && availableConsumableGroupAliases_.Items
                        .Contains(oldstate.ActiveConsumables)) {

                    // Its already in the items list. However, the comparison
                    // is failing.

                    sel.ActiveConsumables = availableConsumableGroupAliases_.Items
                        .First(cg => cg.Id == oldstate.ActiveConsumables.Id);
                } else {

                    sel.ActiveConsumables = availableConsumableGroupAliases_.Items
                        .FirstOrDefault();
                }
            }
        }

        // Boilerplate Dispose Method
        public void Dispose()
        {
            Dispose(true);
            GC.SuppressFinalize(this);
        }

        protected virtual void Dispose(bool disposing)
        {
            // Guarded so that calling Dispose twice disposes the subscription only once.
            if (!disposed_) {
                if (disposing) {
                    cleanup_.Dispose();
                }

                disposed_ = true;
            }
        }
    }
}
