/*
 * Gives attachment configuration views one reactive user control base typed to AttachmentConfigVm.
 */
using ReactiveUI;

namespace Solsarel.Cnc.Machine.Attachments.Gui.WPF
{
    public class AttachmentConfigViewBase : ReactiveUserControl<AttachmentConfigVm>
    { }
}
