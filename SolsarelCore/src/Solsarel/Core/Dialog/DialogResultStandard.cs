namespace Solsarel.Core.Dialog
{
    /// <summary>
    /// The result of a message or view-model dialog.
    /// </summary>
    public class DialogResultStandard
    {
        public DialogResultStandard(DialogResult result)
        {
            Result = result;
        }

        public DialogResult Result { get; }
    }
}
