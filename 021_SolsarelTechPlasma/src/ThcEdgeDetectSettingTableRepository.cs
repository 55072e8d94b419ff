/*
 * Keeps an in-memory repository of edge-detect setting tables and ties each table's material,
 * length unit and consumable group to the instances held in three other repositories. The
 * constructor subscribes to each dependency's change stream. A removal there deletes every table
 * that refers to the removed item, and each change set then re-adds all tables so their links are
 * resolved again. Adds and copies go through ResolveTableLinks, and disposing ends the three
 * subscriptions.
 */
using Solsarel.Core.Unique;
using Solsarel.Core.Units;
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Linq;
using System.Reactive.Disposables;
using DynamicData;

namespace Solsarel.Tech.Plasma
{
    public class ThcEdgeDetectSettingTableRepository
        : InMemoryUniqueEntityRepository<ThcEdgeDetectSettingTable>, IDisposable
    {
        private readonly IUniqueEntityRepository<ConsumableGroup> consumableGroupRepo_;
        private readonly IUniqueEntityRepository<Material> materialRepo_;
        private readonly IUniqueEntityRepository<UnitDetail> linearUnitRepo_;
        /// <summary>
        /// Returned by GetDependsOn: the consumable group, material and length unit repositories,
        /// in that order.
        /// </summary>
        private readonly IReadOnlyCollection<IUniqueEntityRepository> dependsList_;
        /// <summary>
        /// Holds the three subscriptions made in the constructor, released together in Dispose.
        /// </summary>
        private readonly IDisposable cleanup_;
        private bool disposed_;

        public override IReadOnlyCollection<IUniqueEntityRepository> GetDependsOn() => dependsList_;

        public ThcEdgeDetectSettingTableRepository(
            IUniqueEntityRepository<ConsumableGroup> consumableGroupRepo,
            IUniqueEntityRepository<Material> materialRepo,
            IUniqueEntityRepository<UnitDetail> linearUnitRepo)
        {
            // A null repository throws before any subscription is made; each repository is checked
            // only just before it is subscribed.
            consumableGroupRepo_ = consumableGroupRepo ?? throw new ArgumentNullException();
            var cleanup0 =
                consumableGroupRepo_
                .Entities.Connect()
                .Subscribe(cs =>
                {
                    foreach (var change in cs)
                    {
                        // Only Remove changes delete tables; every change set, whatever its kind,
                        // still ends in UpdateLinks below.
                        if (change.Reason == ListChangeReason.Remove)
                        {
                            // change.Item.Current is the removed group; tables whose group
                            // compares equal to it are dropped.
                            RemoveTablesByPredicate(
                                x => x.ConsumableGroup == change.Item.Current);
                        }
                    }
                    // Re-adding every table makes ResolveTableLinks point it at the repository's
                    // current instance for each Id.
                    UpdateLinks();
                });

            materialRepo_ = materialRepo ?? throw new ArgumentNullException();
            var cleanup1 =
                materialRepo_.Entities.Connect()
                .Subscribe(cs =>
                {
                    foreach (var change in cs)
                    {
                        if (change.Reason == ListChangeReason.Remove)
                        {
                            RemoveTablesByPredicate(
                                x => x.Material == change.Item.Current);
                        }
                    }
                    UpdateLinks();
                });

            linearUnitRepo_ = linearUnitRepo ?? throw new ArgumentNullException();
            var cleanup2 =
                linearUnitRepo_.Entities.Connect()
                .Subscribe(cs =>
                {
                    foreach (var change in cs)
                    {
                        if (change.Reason == ListChangeReason.Remove)
                        {
                            RemoveTablesByPredicate(
                                x => x.LengthUnit == change.Item.Current);
                        }
                    }
                    UpdateLinks();
                });

            cleanup_ = new CompositeDisposable(cleanup0, cleanup1, cleanup2);

            dependsList_ = new ReadOnlyCollection<IUniqueEntityRepository>(
                new Collection<IUniqueEntityRepository> {
                    consumableGroupRepo_, materialRepo_, linearUnitRepo_
                });
        }

        private void RemoveTablesByPredicate(Func<ThcEdgeDetectSettingTable, bool> pred)
        {
            // All matching tables are removed inside a single Edit call rather than one edit per
            // table.
            EntityList.Edit(
                (innercache) =>
                {
                    // The matches are copied to an array first, so the list is not changed while
                    // Where is still enumerating it.
                    foreach (var t in innercache.Where(pred).ToArray())
                    {
                        innercache.Remove(t);
                    }
                });
        }

        public override int AddOrUpdate(ThcEdgeDetectSettingTable entity)
        {
            return base.AddOrUpdate(ResolveTableLinks(entity));
        }

        public override int AddCopy(ThcEdgeDetectSettingTable entity)
        {
            return base.AddCopy(ResolveTableLinks(entity));
        }

        /// <summary>
        /// Each non-null reference is swapped for the dependency repository's instance with the
        /// same Id. For example, a Material with Id 5 that is a different object from
        /// materialRepo_'s Id 5 entry is replaced by that entry. If GetById finds nothing, the
        /// original reference is kept, and a null reference stays null.
        /// </summary>
        private ThcEdgeDetectSettingTable ResolveTableLinks(ThcEdgeDetectSettingTable cst)
        {
            var mat = cst.Material;
            if (cst.Material != null)
            {
                var maybeMat = materialRepo_.GetById(cst.Material.Id);
                if ((maybeMat != null) && !ReferenceEquals(maybeMat, cst.Material))
                {
                    mat = maybeMat;
                }
            }

            var unit = cst.LengthUnit;
            if (cst.LengthUnit != null)
            {
                var maybeUnit = linearUnitRepo_.GetById(cst.LengthUnit.Id);
                if ((maybeUnit != null) && !ReferenceEquals(maybeUnit, cst.LengthUnit))
                {
                    unit = maybeUnit;
                }
            }

            var cGroup = cst.ConsumableGroup;
            if (cst.ConsumableGroup != null)
            {
                var maybeCGroup = consumableGroupRepo_.GetById(cst.ConsumableGroup.Id);
                if ((maybeCGroup != null) && !ReferenceEquals(maybeCGroup, cst.ConsumableGroup))
                {
                    cGroup = maybeCGroup;
                }
            }

            // The returned table always gets a new settings repository filled with settings built
            // from the input's entries. A null EdgeDetectSettings gives an empty repository.
            var edRepo = new InMemoryUniqueEntityRepository<ThcEdgeDetectSetting>();
            if (cst.EdgeDetectSettings != null)
            {
                foreach (var ed in cst.EdgeDetectSettings.Entities.Items)
                {
                    edRepo.AddOrUpdate(new ThcEdgeDetectSetting(ed));
                }
            }

            // Id, Revision and Name are carried over unchanged; only the links and the settings
            // repository are new.
            return new ThcEdgeDetectSettingTable(
                cst.Id, cst.Revision, cst.Name, unit, mat, cGroup, edRepo);
        }

        internal void UpdateLinks()
        {
            // The snapshot is needed because each AddOrUpdate writes back into the same collection
            // being looped over.
            foreach (var c in Entities.Items.ToArray())
            {
                AddOrUpdate(c);
            }
        }

        public void Dispose()
        {
            Dispose(true);
            GC.SuppressFinalize(this);
        }

        protected virtual void Dispose(bool disposing)
        {
            // The disposed_ flag makes a second Dispose call do nothing. The subscriptions are
            // released only when disposing is true.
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
