/*
 * Gives views of TiltHeadConfigVm a non-generic ReactiveUI user-control base class that XAML can
 * derive from.
 */
using ReactiveUI;

namespace Solsarel.Cnc.Machine.Attachments.Gui.WPF;

public class TiltHeadConfigViewBase : ReactiveUserControl<TiltHeadConfigVm>;
