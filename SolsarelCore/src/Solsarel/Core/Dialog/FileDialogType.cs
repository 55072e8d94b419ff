namespace Solsarel.Core.Dialog
{
    /// <summary>
    /// The kind of file dialog: open files, save a file, or choose a folder.
    /// </summary>
    public enum FileDialogType
    {
        OpenFileDialog,
        SaveFileDialog,
        Folder,
    }
}
