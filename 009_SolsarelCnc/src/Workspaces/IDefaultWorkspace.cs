/*
 * Contract exposing only a read-only title string for a workspace.
 */
namespace Solsarel.Cnc.Workspaces
{
    public interface IDefaultWorkspace
    {
        string Title { get; }
    }
}
