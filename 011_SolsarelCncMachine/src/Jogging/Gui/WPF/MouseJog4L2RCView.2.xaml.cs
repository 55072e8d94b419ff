/*
 * Wires a six-axis press-and-hold jog panel to its view model. While the view is active, pressing
 * a jog button runs that axis's positive or negative jog command, and releasing it runs the axis's
 * stop command. All bindings and subscriptions are made inside one activation block and registered
 * with its disposables, so they exist only between activation and deactivation and are rebuilt on
 * each activation. Button enablement is driven separately, from each jog command's CanExecute
 * stream, rather than through the command bindings.
 */
using System;
using System.Reactive.Disposables;
using System.Windows;
using System.Windows.Controls;

using ReactiveUI;

namespace Solsarel.Cnc.Machine.Jogging.Gui.WPF
{
    /// <summary>
    /// Interaction logic for MouseJog4L2RCView.xaml
    /// </summary>
    public partial class MouseJog4L2RCView : MouseJog4L2RCViewBase
    {
        public MouseJog4L2RCView()
        {
            // Must run before the activation block so that the named buttons referenced in the
            // bindings below already exist.
            InitializeComponent();

            // The lambda runs on every activation, and the disposables collected here are disposed
            // on deactivation, so a later activation does not stack duplicate handlers onto the
            // buttons.
            this.WhenActivated(disposables => 
            {
                // Jogging
                this.BindCommand(ViewModel, vm => vm.XAxis.JogPositiveCommand, view => view.btnXJogPos, nameof(UIElement.PreviewMouseDown)).DisposeWith(disposables);
                // Each button carries two bindings: the press starts motion and the release sends
                // JogStopCommand for the same axis, so the axis moves only while the button is
                // held. Both directions of an axis share the one stop command.
                this.BindCommand(ViewModel, vm => vm.XAxis.JogStopCommand,     view => view.btnXJogPos, nameof(UIElement.PreviewMouseUp)).DisposeWith(disposables);
                this.BindCommand(ViewModel, vm => vm.XAxis.JogNegativeCommand, view => view.btnXJogNeg, nameof(UIElement.PreviewMouseDown)).DisposeWith(disposables);
                this.BindCommand(ViewModel, vm => vm.XAxis.JogStopCommand,     view => view.btnXJogNeg, nameof(UIElement.PreviewMouseUp)).DisposeWith(disposables);
                // From Y onward the bindings use the left-button variants, so only the left button
                // jogs these axes. The X buttons above use PreviewMouseDown and PreviewMouseUp and
                // respond to any mouse button. Preview events tunnel, so the press reaches the
                // command before the button's own click handling can mark the event handled.
                this.BindCommand(ViewModel, vm => vm.YAxis.JogPositiveCommand, view => view.btnYJogPos, nameof(UIElement.PreviewMouseLeftButtonDown)).DisposeWith(disposables);
                this.BindCommand(ViewModel, vm => vm.YAxis.JogStopCommand,     view => view.btnYJogPos, nameof(UIElement.PreviewMouseLeftButtonUp)).DisposeWith(disposables);
                this.BindCommand(ViewModel, vm => vm.YAxis.JogNegativeCommand, view => view.btnYJogNeg, nameof(UIElement.PreviewMouseLeftButtonDown)).DisposeWith(disposables);
                this.BindCommand(ViewModel, vm => vm.YAxis.JogStopCommand,     view => view.btnYJogNeg, nameof(UIElement.PreviewMouseLeftButtonUp)).DisposeWith(disposables);
                this.BindCommand(ViewModel, vm => vm.ZAxis.JogPositiveCommand, view => view.btnZJogPos, nameof(UIElement.PreviewMouseLeftButtonDown)).DisposeWith(disposables);
                this.BindCommand(ViewModel, vm => vm.ZAxis.JogStopCommand,     view => view.btnZJogPos, nameof(UIElement.PreviewMouseLeftButtonUp)).DisposeWith(disposables);
                this.BindCommand(ViewModel, vm => vm.ZAxis.JogNegativeCommand, view => view.btnZJogNeg, nameof(UIElement.PreviewMouseLeftButtonDown)).DisposeWith(disposables);
                this.BindCommand(ViewModel, vm => vm.ZAxis.JogStopCommand,     view => view.btnZJogNeg, nameof(UIElement.PreviewMouseLeftButtonUp)).DisposeWith(disposables);
                this.BindCommand(ViewModel, vm => vm.BAxis.JogPositiveCommand, view => view.btnBJogPos, nameof(UIElement.PreviewMouseLeftButtonDown)).DisposeWith(disposables);
                this.BindCommand(ViewModel, vm => vm.BAxis.JogStopCommand,     view => view.btnBJogPos, nameof(UIElement.PreviewMouseLeftButtonUp)).DisposeWith(disposables);
                this.BindCommand(ViewModel, vm => vm.BAxis.JogNegativeCommand, view => view.btnBJogNeg, nameof(UIElement.PreviewMouseLeftButtonDown)).DisposeWith(disposables);
                this.BindCommand(ViewModel, vm => vm.BAxis.JogStopCommand,     view => view.btnBJogNeg, nameof(UIElement.PreviewMouseLeftButtonUp)).DisposeWith(disposables);
                this.BindCommand(ViewModel, vm => vm.CAxis.JogPositiveCommand, view => view.btnCJogPos, nameof(UIElement.PreviewMouseLeftButtonDown)).DisposeWith(disposables);
                this.BindCommand(ViewModel, vm => vm.CAxis.JogStopCommand,     view => view.btnCJogPos, nameof(UIElement.PreviewMouseLeftButtonUp)).DisposeWith(disposables);
                this.BindCommand(ViewModel, vm => vm.CAxis.JogNegativeCommand, view => view.btnCJogNeg, nameof(UIElement.PreviewMouseLeftButtonDown)).DisposeWith(disposables);
                this.BindCommand(ViewModel, vm => vm.CAxis.JogStopCommand,     view => view.btnCJogNeg, nameof(UIElement.PreviewMouseLeftButtonUp)).DisposeWith(disposables);                                               
                this.BindCommand(ViewModel, vm => vm.WAxis.JogPositiveCommand, view => view.btnWJogPos, nameof(UIElement.PreviewMouseLeftButtonDown)).DisposeWith(disposables);
                this.BindCommand(ViewModel, vm => vm.WAxis.JogStopCommand,     view => view.btnWJogPos, nameof(UIElement.PreviewMouseLeftButtonUp)).DisposeWith(disposables);
                this.BindCommand(ViewModel, vm => vm.WAxis.JogNegativeCommand, view => view.btnWJogNeg, nameof(UIElement.PreviewMouseLeftButtonDown)).DisposeWith(disposables);
                this.BindCommand(ViewModel, vm => vm.WAxis.JogStopCommand,     view => view.btnWJogNeg, nameof(UIElement.PreviewMouseLeftButtonUp)).DisposeWith(disposables);
            
                // Checked once per activation. If ViewModel is still null when the view activates,
                // none of the enable subscriptions below are made for that activation, and the
                // buttons keep whatever IsEnabled value they already had.
                if (this.ViewModel != null)
                {
                    // Unable to use the RxUI BindCommand mechanism to enable/disable buttons, so do it manually.
                    this.ViewModel.XAxis.JogPositiveCommand.CanExecute.Subscribe(x => this.btnXJogPos.IsEnabled = x).DisposeWith(disposables);
                    // Each button's IsEnabled follows only its start command's CanExecute. The
                    // stop command bound to the same button's release has no say in whether the
                    // button is enabled. For example, if XAxis.JogNegativeCommand reports false,
                    // btnXJogNeg is disabled while btnXJogPos can stay enabled.
                    this.ViewModel.XAxis.JogNegativeCommand.CanExecute.Subscribe(x => this.btnXJogNeg.IsEnabled = x).DisposeWith(disposables);

                    this.ViewModel.YAxis.JogPositiveCommand.CanExecute.Subscribe(x => this.btnYJogPos.IsEnabled = x).DisposeWith(disposables);
                    this.ViewModel.YAxis.JogNegativeCommand.CanExecute.Subscribe(x => this.btnYJogNeg.IsEnabled = x).DisposeWith(disposables);

                    this.ViewModel.ZAxis.JogPositiveCommand.CanExecute.Subscribe(x => this.btnZJogPos.IsEnabled = x).DisposeWith(disposables);
                    this.ViewModel.ZAxis.JogNegativeCommand.CanExecute.Subscribe(x => this.btnZJogNeg.IsEnabled = x).DisposeWith(disposables);

                    this.ViewModel.BAxis.JogPositiveCommand.CanExecute.Subscribe(x => this.btnBJogPos.IsEnabled = x).DisposeWith(disposables);
                    this.ViewModel.BAxis.JogNegativeCommand.CanExecute.Subscribe(x => this.btnBJogNeg.IsEnabled = x).DisposeWith(disposables);

                    this.ViewModel.CAxis.JogPositiveCommand.CanExecute.Subscribe(x => this.btnCJogPos.IsEnabled = x).DisposeWith(disposables);
                    this.ViewModel.CAxis.JogNegativeCommand.CanExecute.Subscribe(x => this.btnCJogNeg.IsEnabled = x).DisposeWith(disposables);

                    this.ViewModel.WAxis.JogPositiveCommand.CanExecute.Subscribe(x => this.btnWJogPos.IsEnabled = x).DisposeWith(disposables);
                    // Like the bindings, these subscriptions end when the view deactivates. After
                    // that, IsEnabled stops tracking CanExecute until the next activation
                    // subscribes again.
                    this.ViewModel.WAxis.JogNegativeCommand.CanExecute.Subscribe(x => this.btnWJogNeg.IsEnabled = x).DisposeWith(disposables);                    
                }
            });
        }
    }
}
