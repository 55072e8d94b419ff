namespace Solsarel.Core.Files
{
    /// <summary>
    /// Asks for a new, empty document of type T.
    /// </summary>
    public class NewFileCommand<T>
    {
    }
}
