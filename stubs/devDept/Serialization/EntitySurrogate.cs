// Stand-in for the devDept library's entity surrogates (devDept.Serialization): the plain data an
// entity is stored as, and the version it was stored with.
namespace devDept.Serialization
{
    public abstract class EntitySurrogate
    {
        /// <summary>The surrogate version written by this library.</summary>
        public const int CurrentVersion = 10;

        public int Version;

        protected EntitySurrogate()
        {
            Version = CurrentVersion;
        }
    }
}
