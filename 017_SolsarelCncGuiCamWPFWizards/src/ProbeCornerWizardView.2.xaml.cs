/*
 * Code-behind for a WPF view of a corner-probing wizard. Each time the view is activated, it binds
 * view-model properties to named controls through ReactiveUI and adds every binding to one
 * disposable set, so all of them are torn down together on deactivation. Selections in the combo
 * boxes and the corner list are two-way. Every input control follows the view model's
 * InputsEnabled flag. Two focus handlers ask the view model to lock keys while a field holds
 * keyboard focus and to unlock them when it loses focus.
 */
using System.Reactive;
using System.Reactive.Disposables;
using System.Reactive.Linq;
using System.Windows;
using System.Windows.Input;
using Solsarel.Cnc.Cam.Wizards;
using ReactiveUI;
using Solsarel.Core.Gui;

namespace Solsarel.Cnc.Gui.Cam.WPF.Wizards
{
    public partial class ProbeCornerWizardView : ProbeCornerWizardViewBase
    {
        public ProbeCornerWizardView()
        {
            // This must run before the activation block, because it creates the named controls
            // (grpInputs, cboProbeTarget and so on) that the bindings below refer to.
            InitializeComponent();

            // The bindings are created anew on each activation and disposed on deactivation
            // through DisposeWith, so activating the view again does not stack duplicate
            // subscriptions.
            this.WhenActivated(disposables =>
            {
                // The input group header is built from the selected corner: null gives an empty
                // header, and a corner whose DisplayName is "A" gives "Probe A".
                this
                    .WhenAnyValue(x => x.ViewModel.SelectedCorner)
                    .Select(x => x == null ? string.Empty : $"Probe {x.DisplayName}")
                    .BindTo(this, x => x.grpInputs.Header)
                    .DisposeWith(disposables);

                this.OneWayBind(ViewModel, vm => vm.Title, view => view.txtTitle.Text)
                    .DisposeWith(disposables);

                this.OneWayBind(ViewModel, vm => vm.ProbeTargetTitle, view => view.hdrProbeTarget.Text)
                    .DisposeWith(disposables);
                this.OneWayBind(ViewModel, vm => vm.ProbeTargets, view => view.cboProbeTarget.ItemsSource)
                    .DisposeWith(disposables);
                // This two-way binding writes a user's pick in the combo box back to
                // SelectedProbeTarget, and moves the selection when the view model changes that
                // property.
                this.Bind(ViewModel, vm => vm.SelectedProbeTarget, view => view.cboProbeTarget.SelectedItem)
                    .DisposeWith(disposables);
                // The same InputsEnabled flag drives IsEnabled on every input control, so they are
                // all enabled or disabled together.
                this.OneWayBind(ViewModel, vm => vm.InputsEnabled, view => view.cboProbeTarget.IsEnabled)
                    .DisposeWith(disposables);

                this.OneWayBind(ViewModel, vm => vm.WorkOffsetTitle, view => view.hdrWorkOffset.Text)
                    .DisposeWith(disposables);
                this.OneWayBind(ViewModel, vm => vm.WorkOffsets, view => view.cboWorkOffset.ItemsSource)
                    .DisposeWith(disposables);
                this.Bind(ViewModel, vm => vm.SelectedWorkOffset, view => view.cboWorkOffset.SelectedItem)
                    .DisposeWith(disposables);
                this.OneWayBind(ViewModel, vm => vm.InputsEnabled, view => view.cboWorkOffset.IsEnabled)
                    .DisposeWith(disposables);

                this.OneWayBind(ViewModel, vm => vm.CornerChoices, view => view.lstCornerChoices.ItemsSource)
                    .DisposeWith(disposables);
                // SelectedCorner is also what the header pipeline at the top of this block
                // observes, so picking a corner here retitles the input group.
                this.Bind(ViewModel, vm => vm.SelectedCorner, view => view.lstCornerChoices.SelectedItem)
                    .DisposeWith(disposables);
                this.OneWayBind(ViewModel, vm => vm.InputsEnabled, view => view.lstCornerChoices.IsEnabled)
                    .DisposeWith(disposables);

                this.OneWayBind(ViewModel, vm => vm.SearchDistanceVm.Title, view => view.hdrSearchDistance.Text)
                    .DisposeWith(disposables);
                // The text control is handed the UserInput object itself as its ViewModel,
                // one-way, so edits go into that object rather than back through this binding.
                this.OneWayBind(ViewModel, vm => vm.SearchDistanceVm.UserInput, view => view.txtSearchDistance.ViewModel)
                    .DisposeWith(disposables);
                this.OneWayBind(ViewModel, vm => vm.InputsEnabled, view => view.txtSearchDistance.IsEnabled)
                    .DisposeWith(disposables);

                this.OneWayBind(ViewModel, vm => vm.ClearanceVm.Title, view => view.hdrClearance.Text)
                    .DisposeWith(disposables);
                this.OneWayBind(ViewModel, vm => vm.ClearanceVm.UserInput, view => view.txtClearance.ViewModel)
                    .DisposeWith(disposables);
                this.OneWayBind(ViewModel, vm => vm.InputsEnabled, view => view.txtClearance.IsEnabled)
                    .DisposeWith(disposables);

                this.OneWayBind(ViewModel, vm => vm.SecondProbeOffsetVm.Title, view => view.hdrSideProbeDepth.Text)
                    .DisposeWith(disposables);
                this.OneWayBind(ViewModel, vm => vm.SecondProbeOffsetVm.UserInput, view => view.txtSideProbeDepth.ViewModel)
                    .DisposeWith(disposables);
                this.OneWayBind(ViewModel, vm => vm.InputsEnabled, view => view.txtSideProbeDepth.IsEnabled)
                    .DisposeWith(disposables);

                this.OneWayBind(ViewModel, vm => vm.RunTitle, view => view.btnRun.Content)
                    .DisposeWith(disposables);
                // BindCommand runs RunProbe on click and ties the button's enabled state to the
                // command's ability to execute.
                this.BindCommand(ViewModel, vm => vm.RunProbe, view => view.btnRun)
                    .DisposeWith(disposables);

                this.OneWayBind(ViewModel, vm => vm.RunStatusText, view => view.txtRunStatus.Text)
                    .DisposeWith(disposables);
                // The converter maps true to Visible and false to Collapsed, so a hidden status
                // line takes no layout space.
                this.OneWayBind(ViewModel, vm => vm.HasRunStatus, view => view.txtRunStatus.Visibility,
                    hasStatus => hasStatus ? Visibility.Visible : Visibility.Collapsed)
                    .DisposeWith(disposables);

                this.OneWayBind(ViewModel, vm => vm.ResultsTitle, view => view.grpResults.Header)
                    .DisposeWith(disposables);
                // The whole results group stays collapsed until HasResult becomes true.
                this.OneWayBind(ViewModel, vm => vm.HasResult, view => view.grpResults.Visibility,
                    hasResult => hasResult ? Visibility.Visible : Visibility.Collapsed)
                    .DisposeWith(disposables);
                this.OneWayBind(ViewModel, vm => vm.FirstProbeTitle, view => view.hdrFirstProbe.Text)
                    .DisposeWith(disposables);
                this.OneWayBind(ViewModel, vm => vm.FirstProbeResultText, view => view.txtFirstProbe.Text)
                    .DisposeWith(disposables);
                this.OneWayBind(ViewModel, vm => vm.SecondProbeTitle, view => view.hdrSecondProbe.Text)
                    .DisposeWith(disposables);
                this.OneWayBind(ViewModel, vm => vm.SecondProbeResultText, view => view.txtSecondProbe.Text)
                    .DisposeWith(disposables);
            });
        }

        /// <summary>
        /// The null-conditional call does nothing while no ViewModel is assigned. LockKeys on
        /// gaining focus pairs with UnlockKeys in the lost-focus handler below.
        /// </summary>
        private void Field_GotKeyboardFocus(object sender, KeyboardFocusChangedEventArgs e)
        {
            ViewModel?.LockKeys();
        }

        private void Field_LostKeyboardFocus(object sender, KeyboardFocusChangedEventArgs e)
        {
            ViewModel?.UnlockKeys();
        }
    }
}
