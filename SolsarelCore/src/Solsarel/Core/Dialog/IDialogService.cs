namespace Solsarel.Core.Dialog
{
    /// <summary>
    /// Shows dialogs and waits for their result.
    /// </summary>
    public interface IDialogService
    {
        DialogResultStandard ShowMessageDialog(DialogDescriptor descriptor);

        FileDialogResult ShowFileDialog(DialogDescriptorFiles descriptor);
    }
}
