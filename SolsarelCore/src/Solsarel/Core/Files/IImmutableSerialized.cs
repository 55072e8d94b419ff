namespace Solsarel.Core.Files
{
    /// <summary>Untyped access to the immutable object held by a file wrapper.</summary>
    public interface IImmutableSerialized : IFileSerializableObject
    {
        object ImmutableObject { get; set; }
    }
}
