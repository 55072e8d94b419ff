namespace Solsarel.Core.Files
{
    /// <summary>
    /// Asks for a document (the active one when null) to be saved to its path, or to a path
    /// chosen in a dialog when it has none or SaveAs is set.
    /// </summary>
    public class SaveFileCommand<T>
    {
        public SaveFileCommand(T document = default, bool saveAs = false)
        {
            Document = document;
            SaveAs = saveAs;
        }

        public T Document { get; }

        public bool SaveAs { get; }
    }
}
