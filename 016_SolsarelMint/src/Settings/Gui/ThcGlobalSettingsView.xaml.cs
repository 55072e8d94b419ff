/*
 * Connects a settings view model's thirteen entries to this view's named controls with ReactiveUI
 * bindings. Each entry supplies a title that is shown in a header text block. Eleven entries hand
 * their UserInput object to a nested input control as that control's own view model. The two
 * on/off entries bind their Value two-way to a check box. All bindings are created when the view
 * activates and torn down when it deactivates.
 */
using System.Reactive.Disposables;
using Solsarel.Core.Gui;
using ReactiveUI;

namespace Solsarel.Mint.Settings.Gui
{
    public partial class ThcGlobalSettingsView : ThcGlobalSettingsViewBase
    {
        public ThcGlobalSettingsView()
        {
            // InitializeComponent must run before the activation callback can fire, because it
            // creates the named header and input controls the bindings target; before it those
            // fields are null.
            InitializeComponent();

            // WhenActivated runs this callback on each activation, and DisposeWith gathers every
            // binding into the supplied disposables, which are disposed on deactivation, so a
            // later activation builds fresh bindings instead of stacking them on old ones.
            this.WhenActivated(disposables =>
            {
                // PLASMA DIVISOR
                this.OneWayBind(this.ViewModel, x => x.PlasmaDivisorVm.Title, x => x.hdrPlasmaDivisor.Text)
                    .DisposeWith(disposables);
                // This binding is one-way only: the input control receives the UserInput object
                // itself and edits happen inside that object, so nothing is written back here; if
                // the property is replaced, the control is handed the new object.
                this.OneWayBind(this.ViewModel, x => x.PlasmaDivisorVm.UserInput, x => x.txtPlasmaDivisor.ViewModel)
                    .DisposeWith(disposables);
                
                // CORRECTION KP
                this.OneWayBind(this.ViewModel, x => x.CorrectionKpVm.Title, x => x.hdrCorrectionKp.Text)
                    .DisposeWith(disposables);
                this.OneWayBind(this.ViewModel, x => x.CorrectionKpVm.UserInput, x => x.txtCorrectionKp.ViewModel)
                    .DisposeWith(disposables);
                
                // CORRECTION KD
                this.OneWayBind(this.ViewModel, x => x.CorrectionKdVm.Title, x => x.hdrCorrectionKd.Text)
                    .DisposeWith(disposables);
                this.OneWayBind(this.ViewModel, x => x.CorrectionKdVm.UserInput, x => x.txtCorrectionKd.ViewModel)
                    .DisposeWith(disposables);
                
                // VELOCITY TOLERANCE
                this.OneWayBind(this.ViewModel, x => x.VelocityToleranceVm.Title, x => x.hdrVelocityTolerance.Text)
                    .DisposeWith(disposables);
                this.OneWayBind(this.ViewModel, x => x.VelocityToleranceVm.UserInput, x => x.txtVelocityTolerance.ViewModel)
                    .DisposeWith(disposables);
                
                // SAMPLING VELOCITY THRESHOLD
                this.OneWayBind(this.ViewModel, x => x.SamplingVelocityThresholdVm.Title, x => x.hdrSamplingVelocityThreshold.Text)
                    .DisposeWith(disposables);
                this.OneWayBind(this.ViewModel, x => x.SamplingVelocityThresholdVm.UserInput, x => x.txtSamplingVelocityThreshold.ViewModel)
                    .DisposeWith(disposables);
                
                // VOLTAGE TOLERANCE
                this.OneWayBind(this.ViewModel, x => x.VoltageToleranceVm.Title, x => x.hdrVoltageTolerance.Text)
                    .DisposeWith(disposables);
                this.OneWayBind(this.ViewModel, x => x.VoltageToleranceVm.UserInput, x => x.txtVoltageTolerance.ViewModel)
                    .DisposeWith(disposables);
                
                // ENABLE SAMPLING
                this.OneWayBind(this.ViewModel, x => x.EnableSamplingVm.Title, x => x.hdrEnableSampling.Text)
                    .DisposeWith(disposables);
                // Unlike the input entries, this binding is two-way: ticking the check box writes
                // back into EnableSamplingVm.Value, and a change to Value moves the check mark.
                this.Bind(this.ViewModel, x => x.EnableSamplingVm.Value, x => x.chkEnableSampling.IsChecked)
                    .DisposeWith(disposables);
                
                // LINEAR GAIN
                this.OneWayBind(this.ViewModel, x => x.LinearGainVm.Title, x => x.hdrLinearGain.Text)
                    .DisposeWith(disposables);
                this.OneWayBind(this.ViewModel, x => x.LinearGainVm.UserInput, x => x.txtLinearGain.ViewModel)
                    .DisposeWith(disposables);
                
                // OFFSET
                this.OneWayBind(this.ViewModel, x => x.OffsetVm.Title, x => x.hdrOffset.Text)
                    .DisposeWith(disposables);
                this.OneWayBind(this.ViewModel, x => x.OffsetVm.UserInput, x => x.txtOffset.ViewModel)
                    .DisposeWith(disposables);

                // ENABLE SOFT ARC OKAY
                this.OneWayBind(this.ViewModel, x => x.EnableSoftArcOkayVm.Title, x => x.hdrEnableSoftArcOk.Text)
                    .DisposeWith(disposables);
                // The soft arc okay switch uses the same two-way pattern as the sampling check
                // box.
                this.Bind(this.ViewModel, x => x.EnableSoftArcOkayVm.Value, x => x.chkEnableSoftArcOk.IsChecked)
                    .DisposeWith(disposables);

                // SOFT ARC OKAY VOLTAGE
                this.OneWayBind(this.ViewModel, x => x.SoftArcOkayVoltageVm.Title, x => x.hdrSoftArcVoltage.Text)
                    .DisposeWith(disposables);
                this.OneWayBind(this.ViewModel, x => x.SoftArcOkayVoltageVm.UserInput, x => x.txtSoftArcVoltage.ViewModel)
                    .DisposeWith(disposables);

                // SOFT ARC OK (ms)
                this.OneWayBind(this.ViewModel, x => x.SoftArcOkayMsVm.Title, x => x.hdrSoftArcMs.Text)
                    .DisposeWith(disposables);
                this.OneWayBind(this.ViewModel, x => x.SoftArcOkayMsVm.UserInput, x => x.txtSoftArcMs.ViewModel)
                    .DisposeWith(disposables);

                // FLAMEOUT ms
                this.OneWayBind(this.ViewModel, x => x.FlameoutMsVm.Title, x => x.hdrFlameoutMs.Text)
                    .DisposeWith(disposables);
                // For a new setting, the XAML needs a named header and control, and a matching
                // pair of bindings goes inside this callback so that it is disposed with the rest.
                this.OneWayBind(this.ViewModel, x => x.FlameoutMsVm.UserInput, x => x.txtFlameoutMs.ViewModel)
                    .DisposeWith(disposables);
            });
        }
    }
}
