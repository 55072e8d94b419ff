namespace Solsarel.Core.Dialog
{
    /// <summary>
    /// A view model shown in a dialog with Yes and No buttons.
    /// </summary>
    public class DialogDescriptorYesNoVmBox : DialogDescriptor
    {
        public DialogDescriptorYesNoVmBox(string title, object viewModel, bool showScrollbars = false)
        {
            Title = title;
            ViewModel = viewModel;
            ShowScrollbars = showScrollbars;
            YesVisible = true;
            NoVisible = true;
        }
    }
}
