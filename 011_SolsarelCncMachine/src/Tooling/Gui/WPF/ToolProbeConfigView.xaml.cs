/*
 * Edits tool-probe settings: position, high and low feed, retry dwell time, shift direction and
 * known tool length. It also exposes two commands, one to measure the probe XY and one to generate
 * a calibrate Z position. Most fields are one-way bindings that hand nested view-model objects to
 * hosted controls, together with their captions. Shift direction is the only two-way binding: the
 * two converter methods at the bottom translate between the enum and the combo box strings. As in
 * the other views, every binding lives in WhenActivated's disposable set.
 */
using System;
using System.Collections.Generic;
using System.Reactive;
using System.Reactive.Disposables;
using ReactiveUI;

namespace Solsarel.Cnc.Machine.Tooling.Gui.WPF {

    /// <summary>
    /// Interaction logic for ToolProbeConfigView.xaml
    /// </summary>
    public partial class ToolProbeConfigView : ToolProbeConfigViewBase {

        public ToolProbeConfigView() {
            InitializeComponent();

            // These four strings must match exactly the ones the converters produce and accept, or
            // SelectedItem will not find the converted value in the list. The list is set once
            // here, outside activation.
            this.cmbShiftDirection.ItemsSource = new List<string> { "+X", "-X", "+Y", "-Y" };

            this.WhenActivated(disposables => {

                this.OneWayBind(ViewModel,
                    vm => vm.Title,
                    view => view.grpProbeConfig.Header)
                    .DisposeWith(disposables);

                this.OneWayBind(ViewModel,
                    vm => vm.PositionVm.Title,
                    view => view.hdrPosition.Text)
                    .DisposeWith(disposables);

                // Passes the nested view-model object itself to the hosted control, rather than a
                // display value.
                this.OneWayBind(ViewModel,
                    vm => vm.PositionVm.PositionVm,
                    view => view.hostPosition.ViewModel)
                    .DisposeWith(disposables);

                this.OneWayBind(ViewModel,
                    vm => vm.HighFeedVm.Title,
                    view => view.hdrHighFeed.Text)
                    .DisposeWith(disposables);

                // The feed and dwell fields bind their UserInput object, not a plain value, into
                // each input control's ViewModel.
                this.OneWayBind(ViewModel,
                    vm => vm.HighFeedVm.UserInput,
                    view => view.txtHighFeed.ViewModel)
                    .DisposeWith(disposables);

                this.OneWayBind(ViewModel,
                    vm => vm.LowFeedVm.Title,
                    view => view.hdrLowFeed.Text)
                    .DisposeWith(disposables);

                this.OneWayBind(ViewModel,
                    vm => vm.LowFeedVm.UserInput,
                    view => view.txtLowFeed.ViewModel)
                    .DisposeWith(disposables);

                this.OneWayBind(ViewModel,
                    vm => vm.RetryDwellTimeSecondsVm.Title,
                    view => view.hdrTimeout.Text)
                    .DisposeWith(disposables);

                this.OneWayBind(ViewModel,
                    vm => vm.RetryDwellTimeSecondsVm.UserInput,
                    view => view.txtTimeout.ViewModel)
                    .DisposeWith(disposables);

                this.OneWayBind(ViewModel,
                    vm => vm.ShiftDirectionVm.Title,
                    view => view.hdrShiftDirection.Text)
                    .DisposeWith(disposables);

                // Two-way binding: choosing "-Y" in the list stores NegativeY in
                // ShiftDirectionVm.Value, and setting Value to PositiveX selects "+X".
                this.Bind(ViewModel,
                    vm => vm.ShiftDirectionVm.Value,
                    view => view.cmbShiftDirection.SelectedItem,
                    x => ShiftEnumToStringConverterFunc(x),
                    x => StringtoShiftEnumConverterFunc(x))
                    .DisposeWith(disposables);

                this.OneWayBind(ViewModel,
                    vm => vm.MeasureXyTitle,
                    view => view.btnMeasureXy.Content)
                    .DisposeWith(disposables);

                // BindCommand runs the command on click and keeps the button's enabled state in
                // step with the command's ability to execute.
                this.BindCommand(ViewModel,
                    vm => vm.MeasureProbeXy,
                    view => view.btnMeasureXy)
                    .DisposeWith(disposables);

                // Unlike the feed fields, this binds KnownToolLengthVm as a whole into the input
                // control.
                this.OneWayBind(ViewModel,
                    vm => vm.KnownToolLengthVm,
                    view => view.txtKnownLength.ViewModel)
                    .DisposeWith(disposables);

                this.OneWayBind(ViewModel,
                    vm => vm.CalibrateHeader,
                    view => view.hdrCalibrate.Text)
                    .DisposeWith(disposables);

                this.OneWayBind(ViewModel,
                    vm => vm.CalibrateTitle,
                    view => view.btnGenCalibrate.Content)
                    .DisposeWith(disposables);

                this.BindCommand(ViewModel,
                    vm => vm.GenerateCalibrateProbeZPosition,
                    view => view.btnGenCalibrate)
                    .DisposeWith(disposables);

            });
        }

        /// <summary>
        /// Any argument not matched below, including "+X" and null (no selection), falls through to
        /// PositiveX.
        /// </summary>
        Machine.Tooling.ToolProbeShiftDirection StringtoShiftEnumConverterFunc(Object arg) {
            switch (arg) {
                case "-X": return ToolProbeShiftDirection.NegativeX;
                case "+Y": return ToolProbeShiftDirection.PositiveY;
                case "-Y": return ToolProbeShiftDirection.NegativeY;
            }
            return ToolProbeShiftDirection.PositiveX;
        }

        /// <summary>
        /// Inverse of the method above; any value outside the three cases, PositiveX included,
        /// shows as "+X", so every value round-trips through the list.
        /// </summary>
        string ShiftEnumToStringConverterFunc(Machine.Tooling.ToolProbeShiftDirection arg) {
            switch (arg) {
                case ToolProbeShiftDirection.NegativeX: return "-X";
                case ToolProbeShiftDirection.PositiveY: return "+Y";
                case ToolProbeShiftDirection.NegativeY: return "-Y";
            }
            return "+X";
        }
    }
}
