/*
 * Shows a lifter configuration form. It binds the titles of the index, enabled, center and offset
 * fields, and passes each numeric field's UserInput view model on to its child input control. The
 * enabled check box is bound two-way. A shared click handler decides from the sender which
 * measurement type to pass to the view model's AssignSettings command, and the command does the
 * work.
 */
using Solsarel.Cnc.Machine.Lifter;
using ReactiveUI;
using System;
using System.Reactive;
using System.Reactive.Disposables;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Markup;

namespace Solsarel.Cnc.Machine.Lifter.Gui.WPF
{
    /// <summary>
    /// Interaction logic for LifterConfigView.xaml
    /// </summary>
    public partial class LifterConfigView : LifterConfigViewBase, IComponentConnector
    {
        public LifterConfigView()
        {
            InitializeComponent();

            this.WhenActivated(disposables =>
            {
                this.OneWayBind(ViewModel, vm => vm.Title, view => view.grpLifterConfig.Header).DisposeWith(disposables);

                this.OneWayBind(ViewModel, vm => vm.IndexVm.Title, view => view.hdrIndex.Text).DisposeWith(disposables);
                // The nested UserInput view model is handed to txtIndex as that control's own
                // ViewModel. That control does the editing, so no text binding is needed here.
                this.OneWayBind(ViewModel, vm => vm.IndexVm.UserInput, view => view.txtIndex.ViewModel).DisposeWith(disposables);

                this.OneWayBind(ViewModel, vm => vm.EnabledVm.Title, view => view.hdrEnabled.Text).DisposeWith(disposables);
                // This is two-way, so toggling chkEnabled writes back to EnabledVm.Value.
                this.Bind(ViewModel, vm => vm.EnabledVm.Value, view => view.chkEnabled.IsChecked).DisposeWith(disposables);

                this.OneWayBind(ViewModel, vm => vm.CenterVm.Title, view => view.hdrCenter.Text).DisposeWith(disposables);
                this.OneWayBind(ViewModel, vm => vm.CenterVm.UserInput, view => view.txtCenter.ViewModel).DisposeWith(disposables);

                this.OneWayBind(ViewModel, vm => vm.PositiveOffsetVm.Title, view => view.hdrPositiveOffset.Text).DisposeWith(disposables);
                this.OneWayBind(ViewModel, vm => vm.PositiveOffsetVm.UserInput, view => view.txtPositiveOffset.ViewModel).DisposeWith(disposables);

                this.OneWayBind(ViewModel, vm => vm.NegativeOffsetVm.Title, view => view.hdrNegativeOffset.Text).DisposeWith(disposables);
                this.OneWayBind(ViewModel, vm => vm.NegativeOffsetVm.UserInput, view => view.txtNegativeOffset.ViewModel).DisposeWith(disposables);

                this.OneWayBind(ViewModel, vm => vm.AssignSettingsTitle, view => view.btnSaveSettings.Content).DisposeWith(disposables);

                // All three measure buttons share the one MeasureTitle caption.
                this.OneWayBind(ViewModel, vm => vm.MeasureTitle, view => view.btnMeasureNegative.Content).DisposeWith(disposables);
                this.OneWayBind(ViewModel, vm => vm.MeasureTitle, view => view.btnMeasurePositive.Content).DisposeWith(disposables);
                this.OneWayBind(ViewModel, vm => vm.MeasureTitle, view => view.btnMeasureCenter.Content).DisposeWith(disposables);
            });
        }

        /// <summary>
        /// Handles clicks from every button wired to it, and the sender tells the buttons apart.
        /// </summary>
        private void btnSaveSettings_Click(object sender, RoutedEventArgs e)
        {
            if (sender is null)
            {
                return;
            }

            // If the sender is none of the three measure buttons, for example btnSaveSettings
            // itself, the enum's default value is sent unchanged.
            MachineLifterMeasurementType measurementType = default;

            if (sender == btnMeasureCenter)
            {
                measurementType = MachineLifterMeasurementType.Center;
            }
            else if (sender == btnMeasurePositive)
            {
                measurementType = MachineLifterMeasurementType.PositiveOffset;
            }
            else if (sender == btnMeasureNegative)
            {
                measurementType = MachineLifterMeasurementType.NegativeOffset;
            }

            // The view model is read once into a local, so the null check and the Execute call use
            // the same instance.
            var vm = ViewModel;

            if (vm is null)
            {
                return;
            }

            // Execute returns an observable that runs the command only when subscribed. The empty
            // Subscribe starts it and ignores the result.
            vm.AssignSettings.Execute(measurementType).Subscribe();
        }
    }
}
