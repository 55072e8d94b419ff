/*
 * Fills the base descriptor for a question box offering exactly the Yes and No buttons.
 */
namespace Solsarel.Core.Dialog
{
    /// <summary>
    /// A question with Yes and No buttons.
    /// </summary>
    public class DialogDescriptorYesNoMessageBox : DialogDescriptor
    {
        public DialogDescriptorYesNoMessageBox(string title, string message, string details = null, string iconKey = null,
                                               bool showScrollbars = false)
        {
            Title = title;
            Message = message;
            Details = details;
            IconKey = iconKey;
            ShowScrollbars = showScrollbars;
            YesVisible = true;
            // Okay and Cancel stay false and every button text stays null, so both buttons show
            // their standard texts.
            NoVisible = true;
        }
    }
}
