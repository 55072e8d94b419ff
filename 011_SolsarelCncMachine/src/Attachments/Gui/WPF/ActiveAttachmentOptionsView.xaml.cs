using System.Reactive.Disposables;
using ReactiveUI;

namespace Solsarel.Cnc.Machine.Attachments.Gui.WPF;

/// <summary>
/// View for <see cref="ActiveAttachmentOptionsVm"/>.
/// </summary>
/// <remarks>
/// Initializes a new instance of the <see cref="ActiveAttachmentOptionsView"/> class.
/// </remarks>
public partial class ActiveAttachmentOptionsView : ActiveAttachmentOptionsViewBase
{
    public ActiveAttachmentOptionsView()
    {
        // Must run before the bindings below, because the named controls are only created here.
        InitializeComponent();

        // Bindings are made on activation and disposed on deactivation, so a view that is unloaded
        // stops updating from and writing to its view model.
        this.WhenActivated(disposables =>
        {
            // Bind the label text to the VM's "Return to same XY" title.
            this.OneWayBind(ViewModel,
                    vm => vm.ReturnToSameXyTitle,
                    v => v.chkReturnToSameXy.Content)
                .DisposeWith(disposables);

            // Two-way bind VM.ReturnToSameXyAfterChange <-> CheckBox.IsChecked.
            this.Bind(ViewModel,
                    vm => vm.ReturnToSameXyAfterChange,
                    v => v.chkReturnToSameXy.IsChecked)
                .DisposeWith(disposables);
        });
    }
}
