namespace Solsarel.Core.Gui
{
    /// <summary>
    /// An editor that may be switched off: the check box state with its title, and the inner
    /// editor shown while it is on.
    /// </summary>
    public interface IOptionalEditableVm
    {
        TitledValueVm<bool> HasEditableVm { get; }

        object EditableVmObject { get; }
    }
}
