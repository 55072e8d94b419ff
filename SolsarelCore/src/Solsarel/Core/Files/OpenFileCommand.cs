namespace Solsarel.Core.Files
{
    /// <summary>
    /// Asks for documents of type T to be chosen and opened: the dialog starts in
    /// DefaultDirectory, and with a WorkingDirectory each chosen file is copied there and the
    /// copy is opened.
    /// </summary>
    public class OpenFileCommand<T>
    {
        public OpenFileCommand(string defaultDirectory = null, string workingDirectory = null)
        {
            DefaultDirectory = defaultDirectory;
            WorkingDirectory = workingDirectory;
        }

        public string DefaultDirectory { get; }

        public string WorkingDirectory { get; }
    }
}
