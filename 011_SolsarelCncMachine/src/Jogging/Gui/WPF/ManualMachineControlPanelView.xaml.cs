/*
 * Declares the ReactiveUI user control base typed to the manual machine control panel view model.
 */
#region

using System.Diagnostics.CodeAnalysis;
using System.Reactive.Disposables;
using ReactiveUI;

#endregion

namespace Solsarel.Cnc.Machine.Jogging.Gui.WPF;

[ExcludeFromCodeCoverage]
public class ManualMachineControlPanelViewBase : ReactiveUserControl<ManualMachineControlPanelVm>
{
}
