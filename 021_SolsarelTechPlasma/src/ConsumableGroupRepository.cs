using Solsarel.Core.Unique;
using DynamicData;
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Linq;

namespace Solsarel.Tech.Plasma
{
	/// <summary>
	/// Consumable groups whose members are always the instances held by the consumable repository.
	/// Groups read from a file carry their members as Id-only placeholders; adding them here swaps
	/// each for the stored consumable with that Id, and members with unknown Ids are dropped.
	/// </summary>
	public class ConsumableGroupRepository : InMemoryUniqueEntityRepository<ConsumableGroup>, IDisposable
	{
		private readonly IUniqueEntityRepository<Consumable> consumableRepo_;
		private readonly IReadOnlyCollection<IUniqueEntityRepository> dependsList_;
		private readonly IDisposable cleanup_;
		private bool disposed_;

		public override IReadOnlyCollection<IUniqueEntityRepository> GetDependsOn() => dependsList_;

		public ConsumableGroupRepository(IUniqueEntityRepository<Consumable> consumableRepo)
		{
			consumableRepo_ = consumableRepo ?? throw new ArgumentNullException(nameof(consumableRepo));

			// A removed consumable leaves every group; any change relinks the groups to the
			// current consumable instances.
			cleanup_ = consumableRepo_.Entities.Connect().Subscribe(cs =>
			{
				foreach (var change in cs)
				{
					if (change.Reason == ListChangeReason.Remove)
					{
						foreach (var group in Entities.Items)
						{
							group.GroupMembers?.RemoveById(change.Item.Current.Id);
						}
					}
				}
				UpdateLinks();
			});

			dependsList_ = new ReadOnlyCollection<IUniqueEntityRepository>(new List<IUniqueEntityRepository> { consumableRepo_ });
		}

		public override int AddOrUpdate(ConsumableGroup entity)
		{
			return base.AddOrUpdate(ResolveGroupLinks(entity));
		}

		public override int AddCopy(ConsumableGroup entity)
		{
			return base.AddCopy(ResolveGroupLinks(entity));
		}

		private ConsumableGroup ResolveGroupLinks(ConsumableGroup group)
		{
			var members = new InMemoryUniqueEntityRepository<Consumable>();
			if (group.GroupMembers != null)
			{
				foreach (var member in group.GroupMembers.Entities.Items)
				{
					var resolved = consumableRepo_.GetById(member.Id);
					if (resolved != null)
					{
						members.AddOrUpdate(resolved);
					}
				}
			}

			return new ConsumableGroup(group.Id, group.Revision, group.Name, members);
		}

		internal void UpdateLinks()
		{
			foreach (var group in Entities.Items.ToArray())
			{
				AddOrUpdate(group);
			}
		}

		public void Dispose()
		{
			Dispose(true);
			GC.SuppressFinalize(this);
		}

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
