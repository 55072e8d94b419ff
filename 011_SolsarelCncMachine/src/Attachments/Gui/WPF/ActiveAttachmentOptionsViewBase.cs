/*
 * Ties the ActiveAttachmentOptionsVm view model to a concrete ReactiveUI user control type.
 */
using ReactiveUI;

namespace Solsarel.Cnc.Machine.Attachments.Gui.WPF;

public class ActiveAttachmentOptionsViewBase : ReactiveUserControl<ActiveAttachmentOptionsVm> { }
