using System;
using System.Collections.Generic;
using System.Linq;
using DynamicData;

namespace Solsarel.Core.Unique
{
    /// <summary>
    /// Repository of unique entities held in memory. Ids are handed out from 1 upwards; an entity
    /// that duplicates another entry (<see cref="IUniqueEntity{T}.IsUniqueMatch"/>) under a
    /// different Id is refused: nothing is stored and -1 is returned.
    /// </summary>
    public class InMemoryUniqueEntityRepository<T> : IUniqueEntityRepository<T> where T : IUniqueEntity<T>
    {
        private static readonly IReadOnlyCollection<IUniqueEntityRepository> NoDependencies = new IUniqueEntityRepository[0];

        private readonly object sync_ = new object();

        protected SourceList<T> EntityList { get; } = new SourceList<T>();

        public IObservableList<T> Entities { get; }

        public int Count => EntityList.Count;

        public event EventHandler EntitiesChanged;

        public InMemoryUniqueEntityRepository()
        {
            Entities = EntityList.AsObservableList();
            EntityList.Connect().Subscribe(_ => NotifyEntitiesChanged());
        }

        public void NotifyEntitiesChanged()
        {
            EntitiesChanged?.Invoke(this, EventArgs.Empty);
        }

        public InMemoryUniqueEntityRepository(IEnumerable<T> entities)
            : this()
        {
            foreach (var entity in entities ?? Enumerable.Empty<T>())
            {
                AddOrUpdate(entity);
            }
        }

        /// <summary>The repositories whose entities this one refers to; none by default.</summary>
        public virtual IReadOnlyCollection<IUniqueEntityRepository> GetDependsOn() => NoDependencies;

        /// <summary>
        /// Replaces the entry with the entity's Id, or adds the entity (under a new Id when its
        /// own is not above zero). Returns the Id stored, or -1 when another entry would be
        /// duplicated.
        /// </summary>
        public virtual int AddOrUpdate(T entity)
        {
            if (entity == null)
            {
                throw new ArgumentNullException(nameof(entity));
            }

            lock (sync_)
            {
                var items = EntityList.Items.ToList();
                int index = entity.Id > 0 ? items.FindIndex(x => x.Id == entity.Id) : -1;
                if (items.Where((x, i) => i != index && entity.IsUniqueMatch(x)).Any())
                {
                    return -1;
                }

                if (index >= 0)
                {
                    EntityList.ReplaceAt(index, entity);
                    return entity.Id;
                }

                var stored = entity.Id > 0 ? entity : entity.GetCopyWithNewId(NextId(items));
                EntityList.Add(stored);
                return stored.Id;
            }
        }

        /// <summary>
        /// Adds a copy of the entity under a new Id; when it could collide with entries already
        /// held, the copy gets the lowest index (at least the number of such entries) that makes
        /// it unique. Returns the new Id.
        /// </summary>
        public virtual int AddCopy(T entity)
        {
            if (entity == null)
            {
                throw new ArgumentNullException(nameof(entity));
            }

            lock (sync_)
            {
                var items = EntityList.Items.ToList();
                int id = NextId(items);
                int uniqueKey = items.Count(x => x.CouldCollide(entity));
                T copy = uniqueKey == 0 ? entity.GetCopyWithNewId(id) : entity.GetUniqueCopy(id, uniqueKey);
                while (items.Any(x => copy.IsUniqueMatch(x)))
                {
                    copy = entity.GetUniqueCopy(id, ++uniqueKey);
                }

                EntityList.Add(copy);
                return copy.Id;
            }
        }

        public T GetById(int id)
        {
            return EntityList.Items.FirstOrDefault(x => x.Id == id);
        }

        public bool Remove(T entity)
        {
            return entity != null && RemoveById(entity.Id);
        }

        public bool RemoveById(int id)
        {
            lock (sync_)
            {
                var found = EntityList.Items.Where(x => x.Id == id).ToList();
                if (found.Count == 0)
                {
                    return false;
                }

                EntityList.RemoveMany(found);
                return true;
            }
        }

        public void Clear()
        {
            EntityList.Clear();
        }

        private static int NextId(IEnumerable<T> items)
        {
            return items.Select(x => x.Id).DefaultIfEmpty(0).Max() + 1;
        }
    }
}
