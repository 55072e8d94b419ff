/*
 * Wires the probe structural angle wizard's view model to its WPF controls through ReactiveUI
 * bindings made on activation. Titles, headers, the image and the button label flow one way from
 * the view model. Only the starting orientation selection is bound both ways, so the user's pick
 * writes back. Each numeric field gets its parameter's UserInput object as its own view model.
 */
using System.Reactive.Disposables;
using System.Reactive.Linq;
using System.Windows;
using System.Windows.Controls;

using Solsarel.Cnc.Cam.Wizards;

using Solsarel.Cnc.Cam.Wizards.Cutting;
using Solsarel.Core.Gui;

using ReactiveUI;

namespace Solsarel.Cnc.Gui.Cam.WPF.Wizards
{
    /// <summary>
    /// A non-generic base class lets the XAML declare this control's base type, since XAML cannot
    /// name a generic base class directly.
    /// </summary>
    public class ProbeStructuralAngleWizardViewBase : ReactiveUserControl<ProbeStructuralAngleWizardVm> { }

    public partial class ProbeStructuralAngleWizardView : ProbeStructuralAngleWizardViewBase
    {
        public ProbeStructuralAngleWizardView()
        {
            InitializeComponent();

            // Bindings are made only while the view is active; disposing the collected bindings on
            // deactivation detaches them from the view model.
            this.WhenActivated(disposables =>
            {
                disposables.Add(this.OneWayBind(ViewModel, vm => vm.Title, view => view.txtTitle.Text));
                disposables.Add(this.OneWayBind(ViewModel, vm => vm.Title, view => view.grpInputs.Header));

                disposables.Add(this.OneWayBind(ViewModel, vm => vm.StartingOrientationVm.Title, view => view.hdrStartingOrientation.Text));
                // Two-way binding, so a selection in the combo box updates
                // StartingOrientationVm.Value, and a changed Value updates the selection.
                disposables.Add(this.Bind(ViewModel, vm => vm.StartingOrientationVm.Value, view => view.cmbStartingOrientation.SelectedItem));
                disposables.Add(this.OneWayBind(ViewModel, vm => vm.StartingOrientations, view => view.cmbStartingOrientation.ItemsSource));
                disposables.Add(this.OneWayBind(ViewModel, vm => vm.AngleWidthVm.Title, view => view.hdrAngleWidth.Text));
                // The input control takes the whole UserInput object as its view model rather than
                // a plain text value.
                disposables.Add(this.OneWayBind(ViewModel, vm => vm.AngleWidthVm.UserInput, view => view.txtAngleWidth.ViewModel));
                disposables.Add(this.OneWayBind(ViewModel, vm => vm.AngleHeightVm.Title, view => view.hdrAngleHeight.Text));
                disposables.Add(this.OneWayBind(ViewModel, vm => vm.AngleHeightVm.UserInput, view => view.txtAngleHeight.ViewModel));
                disposables.Add(this.OneWayBind(ViewModel, vm => vm.CornerRadiusVm.Title, view => view.hdrCornerRadius.Text));
                disposables.Add(this.OneWayBind(ViewModel, vm => vm.CornerRadiusVm.UserInput, view => view.txtCornerRadius.ViewModel));
                disposables.Add(this.OneWayBind(ViewModel, vm => vm.FinalRotaryOffsetVm.Title, view => view.hdrAngularOffset.Text));
                disposables.Add(this.OneWayBind(ViewModel, vm => vm.FinalRotaryOffsetVm.UserInput, view => view.txtAngularOffset.ViewModel));
                disposables.Add(this.OneWayBind(ViewModel, vm => vm.ProbeMaxDiameterVm.Title, view => view.hdrProbeDiameter.Text));
                disposables.Add(this.OneWayBind(ViewModel, vm => vm.ProbeMaxDiameterVm.UserInput, view => view.txtProbeDiameter.ViewModel));

                disposables.Add(this.OneWayBind(ViewModel, vm => vm.ImagePath, view => view.imgWizard.Source));

                disposables.Add(this.OneWayBind(ViewModel, vm => vm.GenerateTitle, view => view.btnGenerate.Content));
                // BindCommand runs GenerateProgram when the button is clicked.
                disposables.Add(this.BindCommand(ViewModel, vm => vm.GenerateProgram, view => view.btnGenerate));
            });
        }
    }
}
