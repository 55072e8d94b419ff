using ReactiveUI;

using Solsarel.Core;
using Solsarel.Core.Files;
using Solsarel.Core.Command;
using Solsarel.Core.Menus;
using Solsarel.Core.Messaging;
using Solsarel.Core.Reactive;
using Solsarel.Core.Settings;
using Solsarel.Core.Translation;
using Solsarel.Core.Validation;
using Solsarel.Core.Gui.Tabs;
using Solsarel.Core.Gui.Controls;
using Solsarel.Core.Gui.FileResults;

using Solsarel.Cnc.Machine.Setup;
using Solsarel.Cnc.Machine.Mdi.Gui;
using Solsarel.Cnc.UserNotifications.Gui;

using Solsarel.Core.Files.Mdi;
using Solsarel.Mint.Workspaces.Mdi;
using Solsarel.Core.Command.Gui;

namespace Solsarel.Mint.Workspaces.Mdi
{
    /// <summary>
    /// Closes the generic type so the MDI workspace view's XAML can name it as its base class.
    /// </summary>
    public class MdiWorkspaceViewBase : ReactiveUI.ReactiveUserControl<MdiWorkspaceVm>
    {

    }
}
