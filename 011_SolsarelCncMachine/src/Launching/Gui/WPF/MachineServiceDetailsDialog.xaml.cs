/*
 * Lists the services of a MachineServiceDetailsVm and offers a single Exit button bound to the
 * view model's Exit command. The title, Exit command and service list are bound inside
 * WhenActivated and released together on deactivation. The window closes when the view model sets
 * Close to true; it sets no DialogResult, so a ShowDialog call returns false after closing.
 */
using System;
using System.Reactive.Disposables;
using System.Runtime.CompilerServices;
using System.Windows;

using Solsarel.Cnc.Gui.Machine.WPF;
using ReactiveUI;

namespace Solsarel.Cnc.Machine.Launching.Gui.WPF {
    /// <summary>
    /// Interaction logic for MachineServiceDetailsDialog.xaml
    /// </summary>
    public partial class MachineServiceDetailsDialog : Window, IViewFor<MachineServiceDetailsVm> {
        #region Fields

        /// <summary>
        /// Dependency property so ViewModel changes notify the WhenAnyValue chain below.
        /// </summary>
        public static readonly DependencyProperty ViewModelProperty =
            DependencyProperty.Register(nameof(ViewModel), typeof(MachineServiceDetailsVm), typeof(MachineServiceDetailsDialog));

        #endregion

        #region Properties

        public MachineServiceDetailsVm ViewModel {
            get => GetValue(ViewModelProperty) as MachineServiceDetailsVm;
            set => SetValue(ViewModelProperty, value);
        }

        object IViewFor.ViewModel {
            get => ViewModel;
            set => ViewModel = value as MachineServiceDetailsVm;
        }

        #endregion

        #region Methods

        public MachineServiceDetailsDialog(MachineServiceDetailsVm machineServiceDetailsVm) {
            // Assigned before InitializeComponent so the activation block finds it when it binds.
            ViewModel = machineServiceDetailsVm;

            InitializeComponent();

            this.WhenActivated(disposables => {
                this.OneWayBind(ViewModel,
                                vm => vm.WindowTitle,
                                view => view.Title)
                    .DisposeWith(disposables);

                this.BindCommand(ViewModel,
                                 vm => vm.Exit,
                                 view => view.exitButton)
                    .DisposeWith(disposables);

                // One-way only: the list shows Services, and no selection is fed back to the view
                // model.
                this.OneWayBind(ViewModel,
                                vm => vm.Services,
                                view => view.serviceList.ItemsSource)
                    .DisposeWith(disposables);

                var subscription = this.WhenAnyValue(x => x.ViewModel.Close)
                    .Subscribe(x => {
                        if (x) {
                            // The view model's Close flag is the only path by which this code
                            // closes the window.
                            Close();
                        }
                    });

                disposables.Add(subscription);
            });
        }

        #endregion
    }
}
