/*
 * Gives the MDI workspace view a non-generic base typed to MdiWorkspaceVm, so a XAML view can
 * derive from it.
 */
using ReactiveUI;

using Solsarel.Core;
using Solsarel.Core.Files;
using Solsarel.Core.Command;
using Solsarel.Core.Menus;
using Solsarel.Core.Reactive;
using Solsarel.Core.Translation;
using Solsarel.Core.Gui.Tabs;
using Solsarel.Core.Gui.Controls;

using Solsarel.Cnc.Machine.Mdi.Gui;

using Solsarel.Mint.Workspaces.Mdi;

namespace Solsarel.Mint.Workspaces.Mdi
{
    public class MdiWorkspaceViewBase : ReactiveUI.ReactiveUserControl<MdiWorkspaceVm>
    {

    }
}
