/*
 * Shows an amplifier view model's detail texts in a ReactiveUI user control. Each text is bound
 * one way to a named text block, and two flags collapse or show the home-switch and diagnostics
 * panels. Two more flags become Tag strings on text blocks. All bindings are made when the control
 * activates and are disposed through the shared disposables when it deactivates.
 */
using System.Reactive.Disposables;
using System.Windows;
using ReactiveUI;

namespace Solsarel.Mint.Workspaces.Status;

/// <summary>
/// Non-generic subclass of ReactiveUserControl&lt;AmplifierStatusVm&gt;, because a XAML partial
/// class cannot name a generic base type directly.
/// </summary>
public class AmplifierDetailsViewBase : ReactiveUserControl<AmplifierStatusVm>
{
}

public partial class AmplifierDetailsView : AmplifierDetailsViewBase
{
    public AmplifierDetailsView()
    {
        // Builds the named elements, such as txtEnabledText and sigmaPanel, that the bindings
        // below write to.
        InitializeComponent();

        // Bindings exist only while the view is active, and DisposeWith ends each one on
        // deactivation so no subscription outlives the view.
        this.WhenActivated(disposables =>
        {
            this.OneWayBind(ViewModel, vm => vm.EnabledText, view => view.txtEnabledText.Text).DisposeWith(disposables);
            this.OneWayBind(ViewModel, vm => vm.InPositionText, view => view.txtInPositionText.Text).DisposeWith(disposables);
            this.OneWayBind(ViewModel, vm => vm.HomeStateText, view => view.txtHomeStateText.Text).DisposeWith(disposables);
            this.OneWayBind(ViewModel, vm => vm.HomeSwitchText, view => view.txtHomeSwitchText.Text).DisposeWith(disposables);
            this.OneWayBind(ViewModel, vm => vm.SigmaStateText, view => view.txtSigmaStateText.Text).DisposeWith(disposables);
            this.OneWayBind(ViewModel, vm => vm.SigmaBusVoltageText, view => view.txtSigmaBusVoltageText.Text).DisposeWith(disposables);
            this.OneWayBind(ViewModel, vm => vm.SigmaWarningText, view => view.txtSigmaWarningText.Text).DisposeWith(disposables);
            this.OneWayBind(ViewModel, vm => vm.SigmaConfigurationText, view => view.txtSigmaConfigurationText.Text).DisposeWith(disposables);
            this.OneWayBind(ViewModel, vm => vm.SigmaErrorCode, view => view.txtSigmaErrorCode.Text).DisposeWith(disposables);
            this.OneWayBind(ViewModel, vm => vm.SigmaStatusRaw, view => view.txtSigmaStatusRaw.Text).DisposeWith(disposables);
            // A false flag gives Collapsed rather than Hidden, so the panel takes no layout space.
            this.OneWayBind(ViewModel, vm => vm.HasHomeSwitch, view => view.homeSwitchPanel.Visibility,
                visible => visible ? Visibility.Visible : Visibility.Collapsed).DisposeWith(disposables);
            this.OneWayBind(ViewModel, vm => vm.ShowSigma7Diagnostics, view => view.sigmaPanel.Visibility,
                visible => visible ? Visibility.Visible : Visibility.Collapsed).DisposeWith(disposables);
            // The Tag receives a state word, not a brush or text; for example, SigmaWarning true
            // yields "Warning" and false yields "Ready".
            this.OneWayBind(ViewModel, vm => vm.SigmaWarning, view => view.txtSigmaWarningText.Tag,
                warning => warning ? "Warning" : "Ready").DisposeWith(disposables);
            // Same pattern as the warning Tag: SigmaTuningConfigError true yields "Fault".
            this.OneWayBind(ViewModel, vm => vm.SigmaTuningConfigError, view => view.txtSigmaConfigurationText.Tag,
                fault => fault ? "Fault" : "Ready").DisposeWith(disposables);
        });
    }
}
