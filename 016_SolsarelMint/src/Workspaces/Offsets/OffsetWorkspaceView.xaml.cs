/*
 * Gives the offset workspace view a non-generic ReactiveUserControl base typed to
 * OffsetWorkspaceVm.
 */
using ReactiveUI;

namespace Solsarel.Mint.Workspaces.Offsets
{
    public class OffsetWorkspaceViewBase : ReactiveUserControl<OffsetWorkspaceVm>
    {}
}
