namespace Solsarel.Core.Dialog
{
    /// <summary>
    /// A view model shown in a dialog with an OK button.
    /// </summary>
    public class DialogDescriptorOkVmBox : DialogDescriptor
    {
        public DialogDescriptorOkVmBox(string title, object viewModel, bool showScrollbars = false)
        {
            Title = title;
            ViewModel = viewModel;
            ShowScrollbars = showScrollbars;
            OkayVisible = true;
        }
    }
}
