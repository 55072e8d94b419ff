/*
 * Lets a view model add and remove its own entries in a shared menu scope.
 */
namespace Solsarel.Cnc.Workspaces
{
    public interface IHasMenuEntries
    {
        void AppendMenuEntries(WorkspaceMenuScope menuScope);
        void RemoveMenuEntries(WorkspaceMenuScope menuScope);
    }
}
