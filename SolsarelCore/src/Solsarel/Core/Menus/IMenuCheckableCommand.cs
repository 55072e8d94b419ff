namespace Solsarel.Core.Menus
{
    /// <summary>
    /// A menu command with a check mark (an override, an axis homed).
    /// </summary>
    public interface IMenuCheckableCommand : IMenuCommand
    {
        bool Checked { get; set; }
    }
}
