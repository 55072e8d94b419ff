/*
 * Wires the jog buttons for X, Y, Z, A and B to per-axis commands on the MouseJog3L2RVm view model
 * while the view is active. Pressing a button runs that axis's positive or negative jog command,
 * and releasing it runs the axis's stop command, so a jog lasts only while the button is held.
 * Each button's IsEnabled follows the CanExecute stream of its jog command. Every binding and
 * subscription goes into the activation's disposables, so all are removed when the view
 * deactivates and rebuilt on the next activation.
 */
using System;
using System.Reactive.Linq;
using System.Reactive.Disposables;
using System.Windows.Controls;
using System.Windows;

using ReactiveUI;

namespace Solsarel.Cnc.Machine.Jogging.Gui.WPF
{
    /// <summary>
    /// Code behind file for axis view with linear and rotary axes and buttons only
    /// </summary>
    public partial class MouseJog3L2RView : MouseJog3L2RViewBase
    {
        public MouseJog3L2RView() : base()
        {
            // InitializeComponent must run first so the btn fields named in the bindings below are
            // created from the XAML.
            InitializeComponent();

            this.WhenActivated(disposables =>
            {
                // Bind X Axis Jog Buttons
                this.BindCommand(ViewModel, vm => vm.XAxis.JogPositiveCommand, view => view.btnXJogPos, nameof(btnXJogPos.PreviewMouseDown))
                    .DisposeWith(disposables);

                // The same JogStopCommand is bound to the release of both X buttons, so either
                // direction ends with one stop command.
                this.BindCommand(ViewModel, vm => vm.XAxis.JogStopCommand, view => view.btnXJogPos, nameof(btnXJogPos.PreviewMouseUp))
                    .DisposeWith(disposables);

                // nameof yields only the event name, so naming btnXJogPos here still attaches the
                // handler to btnXJogNeg. The same holds for the A and B bindings below.
                this.BindCommand(ViewModel, vm => vm.XAxis.JogNegativeCommand, view => view.btnXJogNeg, nameof(btnXJogPos.PreviewMouseDown))
                    .DisposeWith(disposables);

                // Preview events tunnel to the button before its own mouse handling, which can
                // mark the bubbling MouseLeftButtonDown and MouseLeftButtonUp as handled. Binding
                // to the preview versions keeps the commands firing.
                this.BindCommand(ViewModel, vm => vm.XAxis.JogStopCommand, view => view.btnXJogNeg, nameof(btnXJogPos.PreviewMouseUp))
                    .DisposeWith(disposables);


                // Bind Y Axis Jog Buttons
                this.BindCommand(ViewModel, vm => vm.YAxis.JogPositiveCommand, view => view.btnYJogPos, nameof(btnYJogPos.PreviewMouseLeftButtonDown))
                    .DisposeWith(disposables);

                // Y, Z, A and B use the left-button events, whereas X uses PreviewMouseDown and
                // PreviewMouseUp, which any mouse button raises.
                this.BindCommand(ViewModel, vm => vm.YAxis.JogStopCommand, view => view.btnYJogPos, nameof(btnYJogPos.PreviewMouseLeftButtonUp))
                    .DisposeWith(disposables);

                this.BindCommand(ViewModel, vm => vm.YAxis.JogNegativeCommand, view => view.btnYJogNeg, nameof(btnYJogNeg.PreviewMouseLeftButtonDown))
                    .DisposeWith(disposables);

                this.BindCommand(ViewModel, vm => vm.YAxis.JogStopCommand, view => view.btnYJogNeg, nameof(btnYJogNeg.PreviewMouseLeftButtonUp))
                    .DisposeWith(disposables);


                // Bind Z Axis Jog Buttons
                this.BindCommand(ViewModel, vm => vm.ZAxis.JogPositiveCommand, view => view.btnZJogPos, nameof(btnZJogPos.PreviewMouseLeftButtonDown))
                    .DisposeWith(disposables);

                this.BindCommand(ViewModel, vm => vm.ZAxis.JogStopCommand, view => view.btnZJogPos, nameof(btnZJogPos.PreviewMouseLeftButtonUp))
                    .DisposeWith(disposables);

                this.BindCommand(ViewModel, vm => vm.ZAxis.JogNegativeCommand, view => view.btnZJogNeg, nameof(btnZJogNeg.PreviewMouseLeftButtonDown))
                    .DisposeWith(disposables);

                this.BindCommand(ViewModel, vm => vm.ZAxis.JogStopCommand, view => view.btnZJogNeg, nameof(btnZJogNeg.PreviewMouseLeftButtonUp))
                    .DisposeWith(disposables);

                // Bind A Axis Jog Buttons
                this.BindCommand(ViewModel, vm => vm.AAxis.JogPositiveCommand, view => view.btnAJogPos, nameof(btnYJogPos.PreviewMouseLeftButtonDown))
                    .DisposeWith(disposables);

                this.BindCommand(ViewModel, vm => vm.AAxis.JogStopCommand, view => view.btnAJogPos, nameof(btnYJogPos.PreviewMouseLeftButtonUp))
                    .DisposeWith(disposables);

                this.BindCommand(ViewModel, vm => vm.AAxis.JogNegativeCommand, view => view.btnAJogNeg, nameof(btnYJogNeg.PreviewMouseLeftButtonDown))
                    .DisposeWith(disposables);

                this.BindCommand(ViewModel, vm => vm.AAxis.JogStopCommand, view => view.btnAJogNeg, nameof(btnYJogNeg.PreviewMouseLeftButtonUp))
                    .DisposeWith(disposables);


                // Bind B Axis Jog Buttons
                this.BindCommand(ViewModel, vm => vm.BAxis.JogPositiveCommand, view => view.btnBJogPos, nameof(btnYJogPos.PreviewMouseLeftButtonDown))
                    .DisposeWith(disposables);

                this.BindCommand(ViewModel, vm => vm.BAxis.JogStopCommand, view => view.btnBJogPos, nameof(btnYJogPos.PreviewMouseLeftButtonUp))
                    .DisposeWith(disposables);

                this.BindCommand(ViewModel, vm => vm.BAxis.JogNegativeCommand, view => view.btnBJogNeg, nameof(btnYJogNeg.PreviewMouseLeftButtonDown))
                    .DisposeWith(disposables);

                this.BindCommand(ViewModel, vm => vm.BAxis.JogStopCommand, view => view.btnBJogNeg, nameof(btnYJogNeg.PreviewMouseLeftButtonUp))
                    .DisposeWith(disposables);

                // ViewModel is read once per activation. If it is null at that moment, no button
                // enable state is wired, and a view model set later is not observed here until the
                // next activation.
                if (ViewModel != null)
                {
                    // Enable or disable buttons depending on axis limits
                    ViewModel.XAxis.JogPositiveCommand.CanExecute
                        .Subscribe(x => btnXJogPos.IsEnabled = x)
                        .DisposeWith(disposables);
                    // Each CanExecute stream drives only its own button, so the positive and
                    // negative buttons on one axis can be enabled independently.
                    ViewModel.XAxis.JogNegativeCommand.CanExecute
                        .Subscribe(x => btnXJogNeg.IsEnabled = x)
                        .DisposeWith(disposables);
                    ViewModel.YAxis.JogPositiveCommand.CanExecute
                        .Subscribe(x => btnYJogPos.IsEnabled = x)
                        .DisposeWith(disposables);
                    ViewModel.YAxis.JogNegativeCommand.CanExecute
                        .Subscribe(x => btnYJogNeg.IsEnabled = x)
                        .DisposeWith(disposables);
                    ViewModel.ZAxis.JogPositiveCommand.CanExecute
                        .Subscribe(x => btnZJogPos.IsEnabled = x)
                        .DisposeWith(disposables);
                    ViewModel.ZAxis.JogNegativeCommand.CanExecute
                        .Subscribe(x => btnZJogNeg.IsEnabled = x)
                        .DisposeWith(disposables);
                    ViewModel.AAxis.JogPositiveCommand.CanExecute
                        .Subscribe(x => btnAJogPos.IsEnabled = x)
                        .DisposeWith(disposables);
                    ViewModel.AAxis.JogNegativeCommand.CanExecute
                        .Subscribe(x => btnAJogNeg.IsEnabled = x)
                        .DisposeWith(disposables);
                    ViewModel.BAxis.JogPositiveCommand.CanExecute
                        .Subscribe(x => btnBJogPos.IsEnabled = x)
                        .DisposeWith(disposables);
                    ViewModel.BAxis.JogNegativeCommand.CanExecute
                        .Subscribe(x => btnBJogNeg.IsEnabled = x)
                        .DisposeWith(disposables);
                }
            });
        }
    }
}
