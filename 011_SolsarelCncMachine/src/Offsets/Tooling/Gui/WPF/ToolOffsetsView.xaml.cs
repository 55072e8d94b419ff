/*
 * Declares a non-generic ReactiveUI user control base typed to ToolOffsetsVm.
 */
using ReactiveUI;

namespace Solsarel.Cnc.Machine.Offsets.Tooling.Gui.WPF;

public class ToolOffsetsViewBase : ReactiveUserControl<ToolOffsetsVm>;
