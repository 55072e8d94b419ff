/*
 * Binds an auto-update view's controls to its view model: the header texts, the two installed
 * version values, the update command and its button label, the list of available firmware with a
 * two-way selected item, and a power warning and status text that are pushed by hand. All bindings
 * are made inside WhenActivated and added to its CompositeDisposable, so they last only while the
 * view is active and are torn down on deactivation. The injected scheduler provider is used only
 * to move the two manual subscriptions onto the dispatcher.
 */
using System;
using System.Reactive.Disposables;
using System.Reactive.Linq;
using Solsarel.Core.Reactive;
using ReactiveUI;

namespace ControlUpdateTool {
    public partial class AutoUpdateView : AutoUpdateViewBase {
        private readonly ISchedulerProvider schedulerProvider_;

        public AutoUpdateView(ISchedulerProvider schedulerProvider) {
            // Rejecting a null provider here surfaces the problem at construction rather than
            // later, when the ObserveOn calls run on activation.
            schedulerProvider_ =
                schedulerProvider ?? throw new ArgumentNullException(nameof(schedulerProvider));

            InitializeComponent();

            this.WhenActivated(
                delegate(CompositeDisposable disposables) {
                    this.OneWayBind(ViewModel, x => x.ControlVersionTitle, y => y.hdrControlVersion.Text)
                        .DisposeWith(disposables);

                    // The converter shows only the version string; a null description gives null
                    // text, which leaves the box empty.
                    this.OneWayBind(
                            ViewModel, x => x.ControlVersion, y => y.txtControlVersion.Text,
                            desc => desc?.VersionString
                        )
                        .DisposeWith(disposables);

                    this.OneWayBind(ViewModel, x => x.TintVersionTitle, y => y.hdrTintVersion.Text)
                        .DisposeWith(disposables);

                    this.OneWayBind(
                            ViewModel, x => x.TintVersion, y => y.txtTintVersion.Text,
                            desc => desc?.VersionString
                        )
                        .DisposeWith(disposables);

                    this.BindCommand(ViewModel, x => x.UpdateCommand, y => y.btnUpdate)
                        .DisposeWith(disposables);

                    this.OneWayBind(ViewModel, x => x.UpdateTitle, y => y.btnUpdate.Content)
                        .DisposeWith(disposables);

                    this.OneWayBind(ViewModel, x => x.AvailableFirmware, y => y.cmbAvailableControl.ItemsSource)
                        .DisposeWith(disposables);

                    // This binding is two-way: picking an entry in the combo box writes
                    // SelectedFirmwareVersion back, and a change in the view model moves the
                    // selection.
                    this.Bind(ViewModel, x => x.SelectedFirmwareVersion, y => y.cmbAvailableControl.SelectedItem)
                        .DisposeWith(disposables);

                    this.OneWayBind(ViewModel, x => x.AvailableFirmwareTitle, y => y.hdrAvailableControl.Text)
                        .DisposeWith(disposables);

                    this.OneWayBind(ViewModel, x => x.PowerWarning, y => y.txtPowerWarning.Text)
                        .DisposeWith(disposables);

                    // Collapsed rather than Hidden frees the warning's layout space when it is not
                    // shown. ObserveOn the dispatcher is needed because WPF controls may only be
                    // changed on the thread that owns them.
                    this.WhenAnyValue(x => x.ViewModel.ShowPowerWarning)
                        .ObserveOn(schedulerProvider_.Dispatcher)
                        .Subscribe(
                            visible => {
                                if (visible)
                                    txtPowerWarning.Visibility = System.Windows.Visibility.Visible;
                                else
                                    txtPowerWarning.Visibility = System.Windows.Visibility.Collapsed;
                            }
                        )
                        .DisposeWith(disposables);

                    this.WhenAnyValue(x => x.ViewModel.AutoUpdateText)
                        .ObserveOn(schedulerProvider_.Dispatcher)
                        .Subscribe(text => { txtAutoStatus.Text = text; })
                        .DisposeWith(disposables);
                }
            );
        }
    }
}
