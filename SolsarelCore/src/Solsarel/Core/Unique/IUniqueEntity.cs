namespace Solsarel.Core.Unique
{
    /// <summary>
    /// An entity kept in an <see cref="IUniqueEntityRepository{T}"/>: identified by Id, versioned
    /// by Revision, able to copy itself under a new Id and to tell when another entity would
    /// duplicate it.
    /// </summary>
    public interface IUniqueEntity<T>
    {
        int Id { get; }

        int Revision { get; }

        /// <summary>A copy with the new Id whose name is made unique with the index.</summary>
        T GetUniqueCopy(int id, int uniqueKey);

        /// <summary>The same entity under a new Id.</summary>
        T GetCopyWithNewId(int id);

        /// <summary>True when the two could be confused (e.g. similar names).</summary>
        bool CouldCollide(T entity);

        /// <summary>True when the other entity duplicates this one (same Id or same key).</summary>
        bool IsUniqueMatch(T other);
    }
}
