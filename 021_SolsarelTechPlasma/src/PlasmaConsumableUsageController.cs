/*
 * Tracks consumable wear across plasma cuts. Torch status commands open and close usage entries
 * against the selected consumable group alias. A timer tick flushes the finished entries into the
 * alias repositories as updated pierce counts and cut times. Each flush also passes the flushed
 * entries to the optional usage logger, and after enough flushes it serializes every touched alias
 * repository to file. The pending entries, the open entry, the touched repositories and the active
 * alias wrapper are shared state guarded by stateLock_. A reset finalizes the active alias and
 * selects a fresh zeroed copy, and it is offered only while no cut is open.
 */
using DynamicData;
using Solsarel.Core.Command;
using Solsarel.Core.Reactive;
using ReactiveUI;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Reactive.Disposables;
using System.Reactive.Linq;

namespace Solsarel.Tech.Plasma
{
    /// <summary>
    /// Dispose must be called to end the timer, selection and reset-flag subscriptions made in the
    /// constructor.
    /// </summary>
    public class PlasmaConsumableUsageController : ReactiveUI.ReactiveObject, ICommandHandler<PlasmaTorchStatusUpdateCommand>, IDisposable
    {
        private readonly ISchedulerProvider schedulerProvider_;
        private readonly MultiplePlasmaTechRepositoryManager repoManager_;
        private readonly FileConsumableGroupAliasRepositorySerializer aliasRepoSerializer_;
        private readonly ICommandHandler<LogConsumableUsageCommand> consumableUsageLogger_;
        private readonly IObservable<long> syncTimerTickObs_;
        private readonly IDisposable cleanup_;
        private bool disposed_ = false;
        /// <summary>
        /// Counts flushes that get past the early returns in SyncEntriesToRepo; alias files are
        /// written once it passes 60.
        /// </summary>
        private int fileWriteCounter_ = 0;
        /// <summary>
        /// Held by timer flushes, torch commands, selection changes and file serialization.
        /// </summary>
        private object stateLock_ = new object();
        private bool resetConsumableEnabled_;
        /// <summary>
        /// Alias repositories changed by any flush since construction; it is never cleared, so
        /// every file write re-serializes all of them.
        /// </summary>
        private List<FileConsumableGroupAliasRepository> updatedRepos_ = new List<FileConsumableGroupAliasRepository>();

        /// <summary>
        /// Finished cuts waiting for the next flush; each one carries the repository and alias that
        /// were active when it started.
        /// </summary>
        private readonly List<PlasmaConsumableUsage> usageEntries_ = new List<PlasmaConsumableUsage>();
        private InUseConsumableGroupAlias activeConsumableGroupAlias_;
        /// <summary>
        /// Flipped rather than set, so each flip raises a property change that tells observers the
        /// active alias's live deltas have moved.
        /// </summary>
        private bool activeConsumableGroupAliasChangedInternally_;
        /// <summary>
        /// The cut in progress, from torch on to torch off; while it is non-null, flushing and
        /// reset are held back.
        /// </summary>
        private PlasmaConsumableUsage currentUsageEntry_ = null;

        public IObservable<bool> EnabledObs => Observable.Return(true);

        public bool Enabled => true;

        public bool ResetConsumableEnabled
        {
            get => resetConsumableEnabled_;
            private set => this.RaiseAndSetIfChanged(ref resetConsumableEnabled_, value);
        }

        public IObservable<bool> ResetConsumableEnabledObs { get; }

        public InUseConsumableGroupAlias ActiveConsumableGroupAlias
        {
            get => activeConsumableGroupAlias_;
            private set => this.RaiseAndSetIfChanged(ref activeConsumableGroupAlias_, value);
        }

        public bool ActiveConsumableGroupAliasChangedInternally
        {
            get => activeConsumableGroupAliasChangedInternally_;
            private set => this.RaiseAndSetIfChanged(ref activeConsumableGroupAliasChangedInternally_, value);
        }

        /// <summary>
        /// Only the usage logger may be null; the other dependencies throw when null.
        /// </summary>
        public PlasmaConsumableUsageController(ISchedulerProvider schedulerProvider,
            MultiplePlasmaTechRepositoryManager repoManager,
            FileConsumableGroupAliasRepositorySerializer aliasRepoSerializer,
            IObservable<long> syncTimerTickObs, 
            ICommandHandler<LogConsumableUsageCommand> consumableUsageLogger)
        {
            schedulerProvider_ = schedulerProvider ?? throw new ArgumentNullException(nameof(schedulerProvider));
            repoManager_ = repoManager ?? throw new ArgumentNullException(nameof(repoManager));
            aliasRepoSerializer_ = aliasRepoSerializer ?? throw new ArgumentNullException(nameof(aliasRepoSerializer));
            syncTimerTickObs_ = syncTimerTickObs ?? throw new ArgumentNullException(nameof(syncTimerTickObs));
            consumableUsageLogger_ = consumableUsageLogger;

            // Each timer tick flushes pending entries without finalizing the active alias.
            var syncSub = syncTimerTickObs_
                .Subscribe((_) =>
                {
                    SyncEntriesToRepo(false);
                });

            // A change of selected consumables refreshes the active alias wrapper only while no
            // cut is open, so an open cut keeps the alias it started with.
            var activeConsumeUpdateSub = this.WhenAnyValue(x => x.repoManager_.SelectedConsumables)
                .Subscribe(x =>
                {
                    if (currentUsageEntry_ == null)
                    {
                        lock (stateLock_)
                        {
                            UpdateActiveConsumables();
                        }
                    }
                });

            // Sends changes on the dispatcher and drops repeats; Publish with an initial value
            // replays the current flag, and the connection made below is ended in Dispose.
            var resetEnabledObs = this.WhenAnyValue(x => x.ResetConsumableEnabled)
                .ObserveOn(schedulerProvider_.Dispatcher)
                .StartWith(new[] { ResetConsumableEnabled })
                .DistinctUntilChanged()
                .Publish(ResetConsumableEnabled);
            ResetConsumableEnabledObs = resetEnabledObs;

            var disp = new CompositeDisposable();
            disp.Add(syncSub);
            disp.Add(activeConsumeUpdateSub);
            disp.Add(resetEnabledObs.Connect());
            cleanup_ = disp;
        }

        public void SyncAliasesToFile()
        {
            lock (stateLock_)
            {
                foreach (var repo in updatedRepos_)
                {
                    aliasRepoSerializer_.Serialize(repo);
                }
                return;
            }
        }

        /// <summary>
        /// Merges finished cuts into their alias repositories; with finalizeActive true it then
        /// closes out the active alias and selects a fresh zeroed copy.
        /// </summary>
        private void SyncEntriesToRepo(bool finalizeActive)
        {
            // Collects the merged entries so the logger can receive them after the lock is
            // released.
            List<PlasmaConsumableUsage> logList = new List<PlasmaConsumableUsage>(usageEntries_.Count);
            lock (stateLock_)
            {
                // During an open cut only the live elapsed time is published for display; nothing
                // is flushed and the file counter does not advance.
                if (currentUsageEntry_ != null)
                {
                    if (ActiveConsumableGroupAlias != null)
                    {
                        ActiveConsumableGroupAlias.CutTimeMsDisplayDelta = (long)(DateTime.UtcNow - currentUsageEntry_.StartTimestamp).TotalMilliseconds;
                        ActiveConsumableGroupAliasChangedInternally = !ActiveConsumableGroupAliasChangedInternally;
                    }
                    return;
                }

                if (usageEntries_.Count == 0 && !finalizeActive)
                {
                    return;
                }

                // Entries are grouped by repository and alias so each alias is replaced once per
                // flush.
                foreach (var group in usageEntries_.GroupBy(x => new { x.RepositoryId, x.AliasId }))
                {
                    // A group whose controller or alias cannot be found is cleared below without
                    // being merged or logged.
                    var controller = repoManager_.ConsumableControllers.Items.FirstOrDefault(x => x.AliasRepository.ParentRepositoryId == group.Key.RepositoryId);
                    if (controller != null)
                    {
                        var aliasRepo = controller.AliasRepository;
                        if (aliasRepo != null)
                        {
                            var alias = aliasRepo.Aliases.GetById(group.Key.AliasId);
                            if (alias != null)
                            {
                                // Starts from the stored totals and adds one pierce per entry plus
                                // each entry's duration: an alias at 10 pierces and 5000 ms with
                                // cuts of 1500 and 2500 ms becomes 12 pierces and 9000 ms.
                                int pierceCountDelta = alias.PierceCount;
                                long cutTimeMsDelta = alias.CutTimeMs;
                                foreach (var entry in group)
                                {
                                    pierceCountDelta++;
                                    cutTimeMsDelta += (long)(entry.EndTimestamp - entry.StartTimestamp).TotalMilliseconds;
                                    logList.Add(entry);
                                }
                                // The alias is replaced by a new instance that carries the totals,
                                // not changed in place.
                                var aliasCopy = new ConsumableGroupAlias(alias.Id, alias.Revision, alias.Name, alias.Uuid, alias.Finalized, pierceCountDelta, cutTimeMsDelta, alias.AliasedGroup);
                                aliasRepo.Aliases.AddOrUpdate(aliasCopy);
                                if (!updatedRepos_.Contains(aliasRepo))
                                {
                                    updatedRepos_.Add(aliasRepo);
                                }
                            }
                        }
                    }
                }
                usageEntries_.Clear();
                InUseConsumableGroupAlias inUseActiveConsumableGroupAlias = ActiveConsumableGroupAlias;

                // Finalizing marks the active alias finished in its repository, then adds a copy
                // with id -1, a new GUID and zero counts. The id returned by AddOrUpdate is used
                // to fetch that copy and select it through the active controller.
                if (finalizeActive)
                {
                    if (inUseActiveConsumableGroupAlias?.RepoAlias != null)
                    {
                        if (inUseActiveConsumableGroupAlias?.Repository != null)
                        {
                            ConsumableGroupAlias activeCopy = inUseActiveConsumableGroupAlias.RepoAlias;
                            ConsumableGroupAlias finalizedCopy = new ConsumableGroupAlias(activeCopy.Id, activeCopy.Revision, activeCopy.Name, activeCopy.Uuid, true, activeCopy.PierceCount, activeCopy.CutTimeMs, activeCopy.AliasedGroup);
                            inUseActiveConsumableGroupAlias.Repository.Aliases.AddOrUpdate(finalizedCopy);
                            ConsumableGroupAlias newCopy = new ConsumableGroupAlias(-1, activeCopy.Revision, activeCopy.Name, Guid.NewGuid().ToString(), false, 0, 0, activeCopy.AliasedGroup);
                            var newAliasId = inUseActiveConsumableGroupAlias.Repository.Aliases.AddOrUpdate(newCopy);
                            var newAlias = repoManager_.ActiveConsumableController.AliasRepository.Aliases.GetById(newAliasId);
                            repoManager_.ActiveConsumableController.SelectConsumables(newAlias);
                        }
                    }
                }

                // Refreshes the wrapper so it follows the replaced or newly selected alias, and
                // re-enables reset.
                UpdateActiveConsumables();
            }
            // Runs outside the lock, and runs even when the list is empty.
            consumableUsageLogger_?.Execute(new LogConsumableUsageCommand(logList));
            // The post-increment compares the old value: starting from 0, the 62nd qualifying
            // flush sees 61, resets the counter and writes the files.
            if (fileWriteCounter_++ > 60)
            {
                fileWriteCounter_ = 0;
                SyncAliasesToFile();
            }
        }

        /// <summary>
        /// Callers hold stateLock_. The in-use wrapper is rebuilt only when the selected alias
        /// object differs from the wrapped one, so its running deltas survive while the same
        /// instance stays selected.
        /// </summary>
        private void UpdateActiveConsumables()
        {
            IPlasmaConsumableSelectionController activeController = repoManager_.ActiveConsumableController;
            FileConsumableGroupAliasRepository activeFile = activeController?.AliasRepository;
            ConsumableGroupAlias activeProfile = activeController?.Selection?.ActiveConsumables;
            if (activeProfile != null)
            {
                if (ActiveConsumableGroupAlias == null || !ReferenceEquals(ActiveConsumableGroupAlias.RepoAlias, activeProfile))
                {
                    ActiveConsumableGroupAlias = new InUseConsumableGroupAlias(activeFile, activeProfile);
                }
            }
            else
            {
                ActiveConsumableGroupAlias = null;
            }

            // Reset is offered only when an alias is active and no cut is open.
            ResetConsumableEnabled = ActiveConsumableGroupAlias != null && currentUsageEntry_ == null;
        }

        /// <summary>
        /// Does nothing without an active alias; otherwise it flushes pending entries and then
        /// finalizes, in one locked pass.
        /// </summary>
        public void ResetActiveConsumable()
        {
            if (ActiveConsumableGroupAlias != null)
            {
                SyncEntriesToRepo(true);
            }
        }

        /// <summary>
        /// Torch on opens an entry and counts a pierce; torch off closes the entry, adds its
        /// duration and queues it. A second torch on during a cut, or a torch off with no open cut,
        /// changes only the toggle.
        /// </summary>
        public void Execute(PlasmaTorchStatusUpdateCommand command)
        {
            if (command == null)
            {
                return;
            }
            lock (stateLock_)
            {
                if (command.TorchOn && currentUsageEntry_ == null)
                {
                    // Refreshes the selection so the entry records the alias selected at ignition;
                    // with no alias no entry opens, and the matching torch off is ignored.
                    UpdateActiveConsumables();
                    if (ActiveConsumableGroupAlias != null)
                    {
                        currentUsageEntry_ = new PlasmaConsumableUsage()
                        {
                            RepositoryId = ActiveConsumableGroupAlias.Repository.ParentRepositoryId,
                            AliasId = ActiveConsumableGroupAlias.RepoAlias.Id,
                            StartTimestamp = command.TimeStamp
                        };
                        ActiveConsumableGroupAlias.PierceCountDelta++;
                    }
                    // Reset stays off until UpdateActiveConsumables runs again with no cut open,
                    // for example in the next flush.
                    ResetConsumableEnabled = false;
                }
                else if (currentUsageEntry_ != null && !command.TorchOn)
                {
                    currentUsageEntry_.EndTimestamp = command.TimeStamp;
                    if (ActiveConsumableGroupAlias != null)
                    {
                        // Moves the cut's duration into the committed delta and clears the live
                        // display delta that the timer set.
                        ActiveConsumableGroupAlias.CutTimeMsDelta += (long)(currentUsageEntry_.EndTimestamp - currentUsageEntry_.StartTimestamp).TotalMilliseconds;
                        ActiveConsumableGroupAlias.CutTimeMsDisplayDelta = 0;
                    }
                    usageEntries_.Add(currentUsageEntry_);
                    currentUsageEntry_ = null;
                }
                // Flipped on every non-null command so observers re-read the alias deltas.
                ActiveConsumableGroupAliasChangedInternally = !ActiveConsumableGroupAliasChangedInternally;
            }
        }

        public void Dispose()
        {
            Dispose(true);
            GC.SuppressFinalize(this);
        }

        /// <summary>
        /// Disposes the subscriptions once, and only when called through Dispose().
        /// </summary>
        protected virtual void Dispose(bool disposing)
        {
            if (!disposed_)
            {
                if (disposing)
                {
                    cleanup_.Dispose();
                }
                disposed_ = true;
            }
        }
    }
}
