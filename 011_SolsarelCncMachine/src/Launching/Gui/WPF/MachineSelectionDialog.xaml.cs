/*
 * Lets the user pick a launcher from a MachineSelectionVm list and confirm with OK or back out
 * with Cancel, both routed to view model commands. Bindings for the title, list items, selection
 * and buttons are created in WhenActivated and disposed together when the window deactivates. A
 * button press does not close the window directly; it waits for the view model's Close to become
 * true and then returns whether a launcher is selected.
 */
using System;
using System.Reactive.Disposables;
using System.Runtime.CompilerServices;
using System.Windows;

using Solsarel.Cnc.Gui.Machine.WPF;
using Bellefen.Core;
using ReactiveUI;

namespace Solsarel.Cnc.Machine.Launching.Gui.WPF {
    /// <summary>
    /// Interaction logic for MachineSelectionDialog.xaml
    /// </summary>
    public partial class MachineSelectionDialog : Window, IViewFor<MachineSelectionVm> {
        #region Fields

        /// <summary>
        /// Dependency property so that ViewModel changes notify the WhenAnyValue chain that watches
        /// Close.
        /// </summary>
        public static readonly DependencyProperty ViewModelProperty =
            DependencyProperty.Register(nameof(ViewModel), typeof(MachineSelectionVm), typeof(MachineSelectionDialog));

        #endregion

        #region Properties

        public MachineSelectionVm ViewModel {
            get => GetValue(ViewModelProperty) as MachineSelectionVm;
            set => SetValue(ViewModelProperty, value);
        }

        object IViewFor.ViewModel {
            get => ViewModel;
            // The as cast stores a view model of another type as null.
            set => ViewModel = value as MachineSelectionVm;
        }

        #endregion

        #region Methods

        public MachineSelectionDialog(MachineSelectionVm machineSelectionVm) {
            // Set before InitializeComponent so it is present when the activation block binds.
            ViewModel = machineSelectionVm;

            InitializeComponent();

            this.WhenActivated(disposables => {
                this.OneWayBind(ViewModel,
                                vm => vm.WindowTitle,
                                view => view.Title)
                    .DisposeWith(disposables);

                this.OneWayBind(ViewModel,
                                vm => vm.Launchers,
                                view => view.launcherList.ItemsSource)
                    .DisposeWith( disposables);

                // Two-way: the list's SelectedItem and SelectedLauncher keep each other in step,
                // and the result check below reads SelectedLauncher.
                this.Bind(ViewModel,
                          vm => vm.SelectedLauncher,
                          view => view.launcherList.SelectedItem)
                    .DisposeWith( disposables);

                this.BindCommand(ViewModel,
                                 vm => vm.MachineSelected,
                                 view => view.okButton)
                    .DisposeWith(disposables);

                this.BindCommand(ViewModel,
                                 vm => vm.Cancel,
                                 view => view.cancelButton)
                    .DisposeWith(disposables);

                var subscription = this.WhenAnyValue(x => x.ViewModel.Close)
                    .Subscribe(x => {
                        if (x) {
                            // ShowDialog returns true only when a launcher is selected at the
                            // moment Close fires.
                            this.DialogResult = ViewModel.SelectedLauncher != null;

                            Close();
                        }
                    });

                disposables.Add(subscription);
            });
        }

        #endregion
    }
}
