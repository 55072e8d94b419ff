namespace Solsarel.Core.Files
{
    /// <summary>An object kept in a file: Path is where it was loaded from or is saved to.</summary>
    public interface IFileSerializableObject
    {
        string Path { get; set; }
    }
}
