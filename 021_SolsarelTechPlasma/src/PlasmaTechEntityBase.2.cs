/*
 * Abstract base for plasma entities identified by Id and Revision. Subclasses supply the copy,
 * collision, unique-match and typed equality logic, while hashing uses Id alone.
 */
using Solsarel.Core.Unique;
using System;

namespace Solsarel.Tech.Plasma
{
    public abstract class PlasmaTechEntityBase<T> : IUniqueEntity<T>, IEquatable<T>, IPlasmaTechEntity where T : new()
    {
        public int Id { get; }
        public int Revision { get; }

        public PlasmaTechEntityBase(int id, int revision)
        {
            Id = id;
            Revision = revision;
        }

        /// <summary>
        /// Only an instance of T reaches the typed Equals; anything else, including null, is
        /// unequal.
        /// </summary>
        public override bool Equals(object obj)
        {
            if (obj is T)
            {
                T other = (T)obj;
                return Equals(other);
            }
            return false;
        }

        /// <summary>
        /// Hashes on Id alone, so hashed collections work only if a subclass's Equals(T) treats
        /// entities with different Ids as unequal.
        /// </summary>
        public override int GetHashCode()
        {
            return Id.GetHashCode();
        }

        #region IUniqueEntity
        public abstract T GetUniqueCopy(int id, int uniqueKey);
        public abstract T GetCopyWithNewId(int id);
        #endregion

        #region IUniqueContainerEntity<T>
        public abstract bool CouldCollide(T entity);
        #endregion

        #region IEquatable<T>
        public abstract bool Equals(T other);
        #endregion

        #region IUniqueKeyComparer<T>
        public abstract bool IsUniqueMatch(T other);
        #endregion

        #region Equality operators
        /// <summary>
        /// Null-safe: Object.Equals returns true for two nulls and false for one null before it
        /// calls the overridden Equals.
        /// </summary>
        public static bool operator ==(PlasmaTechEntityBase<T> left, PlasmaTechEntityBase<T> right)
        {
            return Object.Equals(left, right);
        }

        public static bool operator !=(PlasmaTechEntityBase<T> left, PlasmaTechEntityBase<T> right)
        {
            return !Object.Equals(left, right);
        }
        #endregion
    }
}
