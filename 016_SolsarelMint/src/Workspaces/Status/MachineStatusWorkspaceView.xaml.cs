/*
 * Declares the non-generic base type that the machine status workspace view's XAML builds on.
 */
using Solsarel.Core.Gui;
using ReactiveUI;
using System.Reactive.Disposables;
using System.Windows;

namespace Solsarel.Mint.Workspaces.Status {
    public class MachineStatusWorkspaceViewBase : ReactiveUserControl<MachineStatusWorkspaceVm> { }
}
