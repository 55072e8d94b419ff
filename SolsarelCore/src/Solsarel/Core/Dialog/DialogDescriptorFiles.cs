using Solsarel.Core.Files;

namespace Solsarel.Core.Dialog
{
    /// <summary>
    /// A file dialog: its title, the file types it offers (none for a folder), its kind and the
    /// folder it starts in.
    /// </summary>
    public class DialogDescriptorFiles
    {
        public DialogDescriptorFiles(string title, FileExtensionDescriptor extensions, FileDialogType dialogType,
                                     string defaultDirectory = null)
        {
            Title = title;
            Extensions = extensions;
            DialogType = dialogType;
            DefaultDirectory = defaultDirectory;
        }

        public string Title { get; }

        public FileExtensionDescriptor Extensions { get; }

        public FileDialogType DialogType { get; }

        public string DefaultDirectory { get; }
    }
}
