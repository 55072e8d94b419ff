namespace Solsarel.Core.Dialog
{
    /// <summary>
    /// The button that closed a dialog. Ok is another name of Okay.
    /// </summary>
    public enum DialogResult
    {
        Cancel,
        Okay,
        Yes,
        No,
        Ok = Okay,
    }
}
