/*
 * Gives a view a non-generic ReactiveUserControl base typed to AttachmentSettingsVm, with no
 * members of its own.
 */
using ReactiveUI;
using Solsarel.Cnc.Machine.Probing.Gui;
using Solsarel.Core.Gui;
using System.Reactive.Disposables;
using System.Windows.Controls;

namespace Solsarel.Mint.Settings.Gui
{
    public class AttachmentSettingsViewBase : ReactiveUserControl<AttachmentSettingsVm> { }
}
