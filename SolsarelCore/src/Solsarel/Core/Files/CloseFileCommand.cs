namespace Solsarel.Core.Files
{
    /// <summary>
    /// Asks for a document (the active one when null) to be closed.
    /// </summary>
    public class CloseFileCommand<T>
    {
        public CloseFileCommand(T document)
        {
            Document = document;
        }

        public T Document { get; }
    }
}
