/*
 * Keeps cut setting tables pointing at the same instances that the consumable group, material,
 * unit, gas and plasma process repositories hold. The constructor subscribes to each of those
 * repositories. When an entity is removed there, every table that refers to it is dropped; a
 * removed consumable group is instead taken out of each table's group list. After each change set,
 * UpdateLinks re-adds every table through AddOrUpdate. AddOrUpdate and AddCopy pass each incoming
 * table through ResolveTableLinks, so stored tables always get their references swapped for the
 * repository instances.
 */
using Solsarel.Core.Unique;
using Solsarel.Core.Units;
using DynamicData;
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Linq;
using System.Reactive.Disposables;

namespace Solsarel.Tech.Plasma
{
	/// <remarks>This data model isn't final until all CutSettingTables are created. Call UpdateLinks after any modification to CutSettingTable.</remarks>
	public class CutSettingTableRepository : InMemoryUniqueEntityRepository<CutSettingTable>, IDisposable
	{
		private readonly IUniqueEntityRepository<ConsumableGroup> consumableGroupRepo_;
		private readonly IUniqueEntityRepository<Material> materialRepo_;
		private readonly IUniqueEntityRepository<UnitDetail> linearUnitRepo_;
		private readonly IUniqueEntityRepository<Gas> assistGasRepo_;
		private readonly IUniqueEntityRepository<PlasmaProcess> plasmaProcessRepo_;
		/// <summary>
		/// Built once in the constructor and returned unchanged by GetDependsOn, listing the five
		/// source repositories in constructor order.
		/// </summary>
		private readonly IReadOnlyCollection<IUniqueEntityRepository> dependsList_;
		/// <summary>
		/// Holds the five subscriptions so that Dispose can end them together.
		/// </summary>
		private readonly IDisposable cleanup_;
		private bool disposed_;


		/// <summary>
		/// Gets the entities that this one depends upon.
		/// </summary>
		public override IReadOnlyCollection<IUniqueEntityRepository> GetDependsOn()
		{
			return dependsList_;
		}


		/// <summary>
		/// Creates a CutSettingTableRepository.
		/// </summary>
		/// <param name="consumableGroupRepo">The ConsumableGroup repository used by this repository.</param>
		/// <param name="materialRepo">The Material repository used by this repository.</param>
		/// <param name="linearUnitRepo">The LinearUnit repository used by this repository.</param>
		/// <param name="assistGasRepo">The AssistGas repository used by this repository.</param>
		public CutSettingTableRepository(
			IUniqueEntityRepository<ConsumableGroup> consumableGroupRepo, 
			IUniqueEntityRepository<Material> materialRepo, 
			IUniqueEntityRepository<UnitDetail> linearUnitRepo, 
			IUniqueEntityRepository<Gas> assistGasRepo,
			IUniqueEntityRepository<PlasmaProcess> plasmaProcessRepo
			)
		{
			consumableGroupRepo_ = consumableGroupRepo ?? throw new ArgumentNullException();
			var observable1 = consumableGroupRepo_.Entities.Connect(null).Subscribe(
				cs =>
				{
					// A removed group does not drop the table that uses it. Each table's
					// ConsumableGroups has that Id removed, and tables whose ConsumableGroups is
					// null are skipped.
					foreach (var item in cs)
					{
						if (item.Reason == ListChangeReason.Remove)
						{
							foreach (var table in EntityList.Items)
							{
								table.ConsumableGroups?.RemoveById(item.Item.Current.Id);
							}
						}
					}
					// Runs for every change set, including ones with no removals, so each table is
					// rebuilt against the current repository contents.
					UpdateLinks();
				}
			);

			materialRepo_ = materialRepo ?? throw new ArgumentNullException();
			var observable2 = materialRepo_.Entities.Connect(null).Subscribe(
				cs =>
				{
					foreach (var change in cs)
					{
						if (change.Reason == ListChangeReason.Remove)
						{
							// Materials are matched by reference, so only a table holding the
							// exact removed instance is dropped. This works because
							// ResolveTableLinks has already rerouted stored tables to the
							// repository's instances.
							RemoveTablesByPredicate(x => x.Material == change.Item.Current);
						}
					}
					UpdateLinks();
				}
			);

			linearUnitRepo_ = linearUnitRepo ?? throw new ArgumentNullException();
			var observable3 = linearUnitRepo_.Entities.Connect(null).Subscribe(
				cs =>
				{
					foreach (var change in cs)
					{
						if (change.Reason == ListChangeReason.Remove)
						{
							RemoveTablesByPredicate(x => x.LengthUnit == change.Item.Current);
						}
					}
					UpdateLinks();
				}
			);

			assistGasRepo_ = assistGasRepo ?? throw new ArgumentNullException();
			var observable4 = assistGasRepo_.Entities.Connect(null).Subscribe(
				cs =>
				{
					foreach (var change in cs)
					{
						if (change.Reason == ListChangeReason.Remove)
						{
							// A removed gas drops the table if it is used as either the shield gas
							// or the plasma gas.
							RemoveTablesByPredicate(x => x.ShieldGas == change.Item.Current || x.PlasmaGas == change.Item.Current);
						}
					}
					UpdateLinks();
				}
			);

			plasmaProcessRepo_ = plasmaProcessRepo ?? throw new ArgumentNullException();
			var observable5 = plasmaProcessRepo_.Entities.Connect(null).Subscribe(
				cs =>
				{
					foreach (var change in cs)
					{
						if (change.Reason == ListChangeReason.Remove)
						{
							// Unlike the other handlers, which compare references, plasma
							// processes are matched by ProcessIndex. Any table whose process has
							// the removed process's index is dropped.
							RemoveTablesByPredicate(x => x.PlasmaProcess.ProcessIndex == change.Item.Current.ProcessIndex);
						}
					}
					UpdateLinks();
				}
			);

			// Disposing this composite unsubscribes from all five repositories at once.
			cleanup_ = new CompositeDisposable(observable1, observable2, observable3, observable4, observable5);

			dependsList_ = new ReadOnlyCollection<IUniqueEntityRepository>(
				new Collection<IUniqueEntityRepository>()
				{
					consumableGroupRepo_,
					materialRepo_,
					linearUnitRepo_,
					assistGasRepo_,
					plasmaProcessRepo_
				});
		}


		/// <summary>
		/// Removes tables that match the predicate.
		/// </summary>
		private void RemoveTablesByPredicate(Func<CutSettingTable, bool> pred)
		{
			EntityList.Edit(
				innercache =>
				{
					// The matches are copied to an array first, so removing items does not change
					// the collection while it is being enumerated. Doing all removals inside a
					// single Edit call applies them as one batch.
					foreach (var item in innercache.Where(pred).ToArray())
					{
						innercache.Remove(item);
					}
				}
			);
		}


		public override int AddOrUpdate(CutSettingTable entity)
		{
			return base.AddOrUpdate(ResolveTableLinks(entity));
		}


		public override int AddCopy(CutSettingTable entity)
		{
			return base.AddCopy(ResolveTableLinks(entity));
		}


		/// <summary>
		/// Creates a CutSettingTable with all references rerouted to the local ones.
		/// </summary>
		/// <param name="cst">The CutSettingTable whose links to resolve.</param>
		/// <returns>
		/// A CutSettingTable with all references resolved.
		/// </returns>
		private CutSettingTable ResolveTableLinks(CutSettingTable cst)
		{
			Material material = cst.Material;
			// If the repository has no entity with this Id, the table keeps its original Material.
			// For example, if an incoming table refers to a copy of Material 7 and the repository
			// holds Material 7 as instance A, the rebuilt table points to A.
			if (cst.Material != null)
			{
				var resolved = materialRepo_.GetById(cst.Material.Id);
				if (resolved != null && !ReferenceEquals(resolved, cst.Material))
				{
					material = resolved;
				}
			}

			UnitDetail length = cst.LengthUnit;
			if (cst.LengthUnit != null)
			{
				var resolved = linearUnitRepo_.GetById(cst.LengthUnit.Id);
				if (resolved != null && !ReferenceEquals(resolved, cst.LengthUnit))
				{
					length = resolved;
				}
			}

			Gas plasma = cst.PlasmaGas;
			if (cst.PlasmaGas != null)
			{
				var resolved = assistGasRepo_.GetById(cst.PlasmaGas.Id);
				if (resolved != null && !ReferenceEquals(resolved, cst.PlasmaGas))
				{
					plasma = resolved;
				}
			}

			Gas shield = cst.ShieldGas;
			if (cst.ShieldGas != null)
			{
				var resolved = assistGasRepo_.GetById(cst.ShieldGas.Id);
				if (resolved != null && !ReferenceEquals(resolved, cst.ShieldGas))
				{
					shield = resolved;
				}
			}

			PlasmaProcess plasmaProcess = cst.PlasmaProcess;
			if (cst.PlasmaProcess != null)
			{
				var resolved = plasmaProcessRepo_.GetById(cst.PlasmaProcess.Id);
				if (resolved != null && !ReferenceEquals(resolved, cst.PlasmaProcess))
				{
					plasmaProcess = resolved;
				}
			}

			var consGroups = new InMemoryUniqueEntityRepository<ConsumableGroup>();
			// Unlike the single references above, a consumable group whose Id is not found in the
			// repository is left out of the new list rather than kept.
			if (cst.ConsumableGroups != null)
			{
				foreach (var group in cst.ConsumableGroups.Entities.Items)
				{
					var resolved = consumableGroupRepo_.GetById(group.Id);
					if (resolved != null)
					{
						consGroups.AddOrUpdate(resolved);
					}
				}
			}

			var cutSettings = new InMemoryUniqueEntityRepository<CutSetting>();
			if (cst.CutSettings != null)
			{
				foreach (var setting in cst.CutSettings.Entities.Items)
				{
					// Each cut setting is passed through the CutSetting constructor rather than
					// shared with the incoming table.
					cutSettings.AddOrUpdate(new CutSetting(setting));
				}
			}

			// The result is always a new CutSettingTable with the same Id, revision and name, even
			// when no reference changed.
			return new CutSettingTable(
				cst.Id, 
				cst.Revision, 
				cst.Name, 
				length, 
				material, 
				plasma,
				shield,
				plasmaProcess,
				consGroups,
				cutSettings
				);
		}


		/// <summary>
		/// Updates all table references so that they're all up to date with the contained objects.
		/// </summary>
		internal void UpdateLinks()
		{
			// The items are copied to an array first because each AddOrUpdate call changes
			// Entities while the loop runs.
			foreach (var cellSet in Entities.Items.ToArray())
			{
				// This goes through the override, so each table is run through ResolveTableLinks
				// again before being stored.
				AddOrUpdate(cellSet);
			}
		}


		public void Dispose()
		{
			Dispose(true);
			GC.SuppressFinalize(this);
		}


		protected virtual void Dispose(bool disposing)
		{
			// The flag makes repeated Dispose calls harmless, so the subscriptions are disposed
			// only once.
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
