/*
 * Shows a loading message and a logo while a MachinePingSearchVm works, with no buttons of its
 * own. The message text is bound one way inside WhenActivated, and the window waits for the view
 * model to set Close, then reports HostnamePingSuccessful as the dialog result.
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
    /// Interaction logic for MachinePingSearchDialog.xaml
    /// </summary>
    public partial class MachinePingSearchDialog : Window, IViewFor<MachinePingSearchVm> {
        #region Fields

        /// <summary>
        /// Dependency property backing ViewModel so its changes can be observed by the WhenAnyValue
        /// chain on Close.
        /// </summary>
        public static readonly DependencyProperty ViewModelProperty =
            DependencyProperty.Register(nameof(ViewModel), typeof(MachinePingSearchVm), typeof(MachinePingSearchDialog));

        /// <summary>
        /// Loaded once per dialog from the logo resource and assigned to the image each time the
        /// window activates.
        /// </summary>
        private readonly BitmapImage launcherImage_;

        #endregion

        #region Properties

        public MachinePingSearchVm ViewModel {
            get => GetValue(ViewModelProperty) as MachinePingSearchVm;
            set => SetValue(ViewModelProperty, value);
        }

        object IViewFor.ViewModel {
            get => ViewModel;
            set => ViewModel = value as MachinePingSearchVm;
        }

        #endregion

        #region Methods

        public MachinePingSearchDialog(MachinePingSearchVm machinePingSearchVm) {
            ViewModel = machinePingSearchVm;
            launcherImage_ = new BitmapImage(new Uri("/Solsarel.Cnc.Gui.Machine.WPF;component/Images/jd2oslogo.png", UriKind.Relative));

            InitializeComponent();

            this.WhenActivated(disposables => {
                this.OneWayBind(ViewModel,
                                vm => vm.LoadingMessage,
                                view => view.loadingMessageBlock.Text)
                    .DisposeWith(disposables);

                imgLauncher.Source = launcherImage_;

                var subscription = this.WhenAnyValue(x => x.ViewModel.Close)
                    .Subscribe(x => {
                        if (x) {
                            // Becomes ShowDialog's return value: true only when the view model
                            // reports HostnamePingSuccessful at the moment Close fires.
                            this.DialogResult = ViewModel.HostnamePingSuccessful;

                            Close();
                        }
                    });

                disposables.Add(subscription);
            });
        }

        #endregion
    }
}
