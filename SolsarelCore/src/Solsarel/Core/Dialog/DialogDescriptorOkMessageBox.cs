/*
 * Fills the base descriptor for a plain message box with only the OK button visible.
 */
namespace Solsarel.Core.Dialog
{
    /// <summary>
    /// A message with an OK button.
    /// </summary>
    public class DialogDescriptorOkMessageBox : DialogDescriptor
    {
        public DialogDescriptorOkMessageBox(string title, string message, string details = null, string iconKey = null,
                                            bool showScrollbars = false)
        {
            Title = title;
            Message = message;
            Details = details;
            IconKey = iconKey;
            ShowScrollbars = showScrollbars;
            // Yes, No and Cancel stay false and every button text stays null, so the standard
            // texts are used.
            OkayVisible = true;
        }
    }
}
