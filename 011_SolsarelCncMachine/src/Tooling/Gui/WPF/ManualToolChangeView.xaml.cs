/*
 * Shows a manual tool change prompt: the view-model supplies the prompt text plus the tool number,
 * diameter, length and description, each with its own heading caption. Each value is copied one
 * way into a named text element. Nothing flows back to the view-model. The bindings are built
 * inside WhenActivated and added to its disposable set, so they are released when the control
 * deactivates and rebuilt when it activates again.
 */
using System.Reactive;
using System.Reactive.Disposables;
using ReactiveUI;

namespace Solsarel.Cnc.Machine.Tooling.Gui.WPF {
    /// <summary>
    /// Closes the generic ReactiveUserControl over ManualToolChangeVm, so the XAML root, which
    /// cannot name a generic type, can derive from it.
    /// </summary>
    public class ManualToolChangeViewBase : ReactiveUserControl<ManualToolChangeVm> { }


    /// <summary>
    /// Interaction logic for ManualToolChangeView.xaml
    /// </summary>
    public partial class ManualToolChangeView : ManualToolChangeViewBase {

        public ManualToolChangeView() {
            // Creates the named elements (txtPrompt, hdrNumber and the rest) that the bindings
            // below write into.
            InitializeComponent();

            this.WhenActivated(disposables => {

                // Captions go to hdr elements and values go to txt elements, bound in
                // caption/value pairs per field after the prompt.
                this.OneWayBind(ViewModel,
                    vm => vm.ToolChangePromptText,
                    view => view.txtPrompt.Text)
                    .DisposeWith(disposables);

                this.OneWayBind(ViewModel,
                    vm => vm.ToolChangeNumberTitle,
                    view => view.hdrNumber.Text)
                    .DisposeWith(disposables);

                this.OneWayBind(ViewModel,
                    vm => vm.ToolChangeNumber,
                    view => view.txtNumber.Text)
                    .DisposeWith(disposables);

                this.OneWayBind(ViewModel,
                    vm => vm.ToolChangeDiameterTitle,
                    view => view.hdrDiameter.Text)
                    .DisposeWith(disposables);

                this.OneWayBind(ViewModel,
                    vm => vm.ToolDiameter,
                    view => view.txtDiameter.Text)
                    .DisposeWith(disposables);

                this.OneWayBind(ViewModel,
                    vm => vm.ToolChangeLengthTitle,
                    view => view.hdrLength.Text)
                    .DisposeWith(disposables);

                this.OneWayBind(ViewModel,
                    vm => vm.ToolLength,
                    view => view.txtLength.Text)
                    .DisposeWith(disposables);

                this.OneWayBind(ViewModel,
                    vm => vm.ToolChangeDescriptionTitle,
                    view => view.hdrDescription.Text)
                    .DisposeWith(disposables);

                this.OneWayBind(ViewModel,
                    vm => vm.ToolDescription,
                    view => view.txtDescription.Text)
                    .DisposeWith(disposables);
            });
        }
    }
}
