/*
 * Carries a window title string; the constructor stores null without checking.
 */
namespace Solsarel.Cnc.Gui.Workspaces
{
    public class AssignWindowTitleCommand
    {
        public string Title { get; }

        public AssignWindowTitleCommand(string title)
        {
            this.Title = title;
        }
    }
}
