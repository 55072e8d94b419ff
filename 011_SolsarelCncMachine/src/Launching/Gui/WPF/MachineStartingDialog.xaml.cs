/*
 * Shows the startup progress of a MachineStartingVm: a loading message, a logo and a progress bar.
 * The message is bound one way and Progress both ways inside WhenActivated, with the bindings
 * disposed together on deactivation. When the view model sets Close to true the window closes and
 * reports AllServicesReady as its dialog result.
 */
using System;
using System.Reactive.Disposables;
using System.Runtime.CompilerServices;
using System.Windows;
using System.Windows.Media.Imaging;

using Solsarel.Cnc.Gui.Machine.WPF;
using ReactiveUI;

namespace Solsarel.Cnc.Machine.Launching.Gui.WPF {
    /// <summary>
    /// Interaction logic for MachineStartingDialog.xaml
    /// </summary>
    public partial class MachineStartingDialog : Window, IViewFor<MachineStartingVm> {
        #region Fields

        public static readonly DependencyProperty ViewModelProperty =
            DependencyProperty.Register(nameof(ViewModel), typeof(MachineStartingVm), typeof(MachineStartingDialog));

        /// <summary>
        /// Built once in the constructor from the logo resource and assigned to the image each time
        /// the window activates.
        /// </summary>
        private readonly BitmapImage launcherImage_;

        #endregion

        #region Properties

        public MachineStartingVm ViewModel {
            get => GetValue(ViewModelProperty) as MachineStartingVm;
            set => SetValue(ViewModelProperty, value);
        }

        object IViewFor.ViewModel {
            get => ViewModel;
            set => ViewModel = value as MachineStartingVm;
        }

        #endregion

        #region Methods

        public MachineStartingDialog(MachineStartingVm machineStartingVm) {
            ViewModel = machineStartingVm;
            launcherImage_ = new BitmapImage(new Uri("/Solsarel.Cnc.Gui.Machine.WPF;component/Images/jd2oslogo.png", UriKind.Relative));

            InitializeComponent();

            this.WhenActivated(disposables => {
                this.OneWayBind(ViewModel,
                                vm => vm.LoadingMessage,
                                view => view.loadingMessageBlock.Text)
                    .DisposeWith(disposables);

                imgLauncher.Source = launcherImage_;

                // Two-way binding, so a change to the bar's Value is also written back to
                // Progress.
                this.Bind(ViewModel,
                          vm => vm.Progress,
                          view => view.progressBar.Value)
                    .DisposeWith(disposables);

                var subscription = this.WhenAnyValue(x => x.ViewModel.Close)
                    .Subscribe(x => {
                        if (x) {
                            // ShowDialog returns true only if AllServicesReady holds when Close
                            // fires.
                            this.DialogResult = ViewModel.AllServicesReady;

                            Close();
                        }
                    });

                disposables.Add(subscription);
            });
        }

        #endregion
    }
}
