namespace Solsarel.Core.Unique
{
    public static class UniqueEntityRepositoryExtensions
    {
        /// <summary>
        /// Adds a default-constructed entity as a unique copy (new Id, name made unique); returns
        /// its Id.
        /// </summary>
        public static int AddUniqueDefault<T>(this IUniqueEntityRepository<T> repository) where T : IUniqueEntity<T>, new()
        {
            return repository.AddCopy(new T());
        }
    }
}
