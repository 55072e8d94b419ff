namespace Solsarel.Core.Files
{
    /// <summary>Loads an object from a file or creates a new default one.</summary>
    public interface IFileSerializableObjectFactory<out T>
    {
        FileExtensionDescriptor FileExtensionDescriptor { get; }

        T Create(string filename);

        T CreateDefault();
    }
}
