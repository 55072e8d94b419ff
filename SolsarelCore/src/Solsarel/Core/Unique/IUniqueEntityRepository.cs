using System;
using System.Collections.Generic;
using DynamicData;

namespace Solsarel.Core.Unique
{
    /// <summary>
    /// Untyped view of a repository, used to list the repositories another one depends on.
    /// </summary>
    public interface IUniqueEntityRepository
    {
        int Count { get; }

        /// <summary>Raised after every change of the entries, and by <see cref="NotifyEntitiesChanged"/>.</summary>
        event EventHandler EntitiesChanged;

        /// <summary>Raises EntitiesChanged for a change made inside an entry (e.g. its member list).</summary>
        void NotifyEntitiesChanged();

        IReadOnlyCollection<IUniqueEntityRepository> GetDependsOn();
    }

    /// <summary>
    /// A list of unique entities, observable, where no two entries share an Id or collide.
    /// </summary>
    public interface IUniqueEntityRepository<T> : IUniqueEntityRepository where T : IUniqueEntity<T>
    {
        IObservableList<T> Entities { get; }

        /// <summary>Adds the entity, or replaces the entry with its Id; returns the Id it got.</summary>
        int AddOrUpdate(T entity);

        /// <summary>Adds a unique copy of the entity under a new Id; returns the new Id.</summary>
        int AddCopy(T entity);

        T GetById(int id);

        bool Remove(T entity);

        bool RemoveById(int id);

        void Clear();
    }
}
