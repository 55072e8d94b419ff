/*
 * Code-behind for a mouse jog panel with a positive and a negative button for each of the X, Y, Z
 * and rotary axes, wired to the view model each time the control activates. For every button it
 * copies the axis label into Content, binds pressing to the matching jog command and releasing to
 * that axis's stop command, so a jog lasts only while the mouse is held down. It then mirrors each
 * jog command's CanExecute stream into its button's IsEnabled. Every binding and subscription
 * joins the activation's disposables, so all are torn down on deactivation and built again on the
 * next activation.
 */
using ReactiveUI;
using System;
using System.Windows.Controls;
using System.Reactive;
using System.Reactive.Disposables;

namespace Solsarel.Cnc.Machine.Jogging.Gui.WPF
{
    /// <summary>
    /// Interaction logic for MouseJog3L1RView.xaml
    /// </summary>
    public class MouseJog3L1RViewBase : ReactiveUserControl<MouseJog3L1RVm>
    {
        /// <summary>
        /// Empty constructor; the class only closes ReactiveUserControl over MouseJog3L1RVm so the
        /// partial view below can derive from it.
        /// </summary>
        public MouseJog3L1RViewBase()
        {
        }
    }

    public partial class MouseJog3L1RView : MouseJog3L1RViewBase
    {
        public MouseJog3L1RView()
        {
            // InitializeComponent creates the btn fields that the activation block reads; the
            // block itself runs later, when the control activates.
            this.InitializeComponent();

            // Everything inside runs again on each activation, reading whatever ViewModel is set
            // at that moment.
            this.WhenActivated(disposables =>
            {
                // Content is copied once per activation, not bound: a null ViewModel leaves it
                // null, and later changes to the label show only after the next activation.
                this.btnXJogPos.Content = ViewModel?.XAxis.AxisPositiveJogContent;
                // The X buttons use PreviewMouseDown/PreviewMouseUp, which fire for any mouse
                // button, while the Y, Z and rotary buttons below react only to the left button.
                // Preview (tunnelling) events are used because Button marks the bubbling
                // left-button-down event as handled.
                this.BindCommand(ViewModel,
                    vm => vm.XAxis.JogPositiveCommand,
                    view => view.btnXJogPos,
                    nameof(PreviewMouseDown)).DisposeWith(disposables);

                // The same JogStopCommand is bound to the release of both X buttons, so either
                // direction stops the axis the same way.
                this.BindCommand(ViewModel,
                    vm => vm.XAxis.JogStopCommand,
                    view => view.btnXJogPos,
                    nameof(PreviewMouseUp)).DisposeWith(disposables);

                this.btnXJogNeg.Content = ViewModel?.XAxis.AxisNegativeJogContent;
                this.BindCommand(ViewModel,
                    vm => vm.XAxis.JogNegativeCommand,
                    view => view.btnXJogNeg,
                    nameof(PreviewMouseDown)).DisposeWith(disposables);

                this.BindCommand(ViewModel,
                    vm => vm.XAxis.JogStopCommand,
                    view => view.btnXJogNeg,
                    nameof(PreviewMouseUp)).DisposeWith(disposables);


                // From here on, only the left mouse button starts or stops a jog.
                this.btnYJogPos.Content = ViewModel?.YAxis.AxisPositiveJogContent;
                this.BindCommand(ViewModel,
                    vm => vm.YAxis.JogPositiveCommand,
                    view => view.btnYJogPos,
                    nameof(PreviewMouseLeftButtonDown)).DisposeWith(disposables);

                this.BindCommand(ViewModel,
                   vm => vm.YAxis.JogStopCommand,
                   view => view.btnYJogPos,
                   nameof(PreviewMouseLeftButtonUp)).DisposeWith(disposables);

                this.btnYJogNeg.Content = ViewModel?.YAxis.AxisNegativeJogContent;
                this.BindCommand(ViewModel,
                    vm => vm.YAxis.JogNegativeCommand,
                    view => view.btnYJogNeg,
                    nameof(PreviewMouseLeftButtonDown)).DisposeWith(disposables);

                this.BindCommand(ViewModel,
                    vm => vm.YAxis.JogStopCommand,
                    view => view.btnYJogNeg,
                    nameof(PreviewMouseLeftButtonUp)).DisposeWith(disposables);


                this.btnZJogPos.Content = ViewModel?.ZAxis.AxisPositiveJogContent;
                this.BindCommand(ViewModel,
                    vm => vm.ZAxis.JogPositiveCommand,
                    view => view.btnZJogPos,
                    nameof(PreviewMouseLeftButtonDown)).DisposeWith(disposables);

                this.BindCommand(ViewModel,
                    vm => vm.ZAxis.JogStopCommand,
                    view => view.btnZJogPos,
                    nameof(PreviewMouseLeftButtonUp)).DisposeWith(disposables);

                this.btnZJogNeg.Content = ViewModel?.ZAxis.AxisNegativeJogContent;
                this.BindCommand(ViewModel,
                    vm => vm.ZAxis.JogNegativeCommand,
                    view => view.btnZJogNeg,
                    nameof(PreviewMouseLeftButtonDown)).DisposeWith(disposables);

                this.BindCommand(ViewModel,
                    vm => vm.ZAxis.JogStopCommand,
                    view => view.btnZJogNeg,
                    nameof(PreviewMouseLeftButtonUp)).DisposeWith(disposables);

                // The rotary axis follows the same press-to-jog, release-to-stop pattern as the
                // linear axes.
                this.btnRotJogPos.Content = ViewModel?.RotaryAxis.AxisPositiveJogContent;
                this.BindCommand(ViewModel,
                    vm => vm.RotaryAxis.JogPositiveCommand,
                    view => view.btnRotJogPos,
                    nameof(PreviewMouseLeftButtonDown)).DisposeWith(disposables);

                this.BindCommand(ViewModel,
                    vm => vm.RotaryAxis.JogStopCommand,
                    view => view.btnRotJogPos,
                    nameof(PreviewMouseLeftButtonUp)).DisposeWith(disposables);

                this.btnRotJogNeg.Content = ViewModel?.RotaryAxis.AxisNegativeJogContent;
                this.BindCommand(ViewModel,
                    vm => vm.RotaryAxis.JogNegativeCommand,
                    view => view.btnRotJogNeg,
                    nameof(PreviewMouseLeftButtonDown)).DisposeWith(disposables);

                this.BindCommand(ViewModel,
                    vm => vm.RotaryAxis.JogStopCommand,
                    view => view.btnRotJogNeg,
                    nameof(PreviewMouseLeftButtonUp)).DisposeWith(disposables);

                // Using IsEnabled is just a fail safe that keeps a button from jogging while its command cannot execute.
                if (this.ViewModel != null)
                {
                    // CanExecute is an observable, so IsEnabled follows it for the whole
                    // activation. These subscriptions are made only if ViewModel is non-null at
                    // activation, and no stop command's CanExecute is mirrored, so stop
                    // availability never disables a button.
                    this.ViewModel.XAxis.JogPositiveCommand.CanExecute
                        .Subscribe(x => this.btnXJogPos.IsEnabled = x)
                        .DisposeWith(disposables);

                    this.ViewModel.XAxis.JogNegativeCommand.CanExecute
                        .Subscribe(x => this.btnXJogNeg.IsEnabled = x)
                        .DisposeWith(disposables);

                    this.ViewModel.YAxis.JogPositiveCommand.CanExecute
                        .Subscribe(x => this.btnYJogPos.IsEnabled = x)
                        .DisposeWith(disposables);

                    this.ViewModel.YAxis.JogNegativeCommand.CanExecute
                        .Subscribe(x => this.btnYJogNeg.IsEnabled = x)
                        .DisposeWith(disposables);

                    this.ViewModel.ZAxis.JogPositiveCommand.CanExecute
                        .Subscribe(x => this.btnZJogPos.IsEnabled = x)
                        .DisposeWith(disposables);

                    this.ViewModel.ZAxis.JogNegativeCommand.CanExecute
                        .Subscribe(x => this.btnZJogNeg.IsEnabled = x)
                        .DisposeWith(disposables);

                    this.ViewModel.RotaryAxis.JogPositiveCommand.CanExecute
                        .Subscribe(x => this.btnRotJogPos.IsEnabled = x)
                        .DisposeWith(disposables);

                    this.ViewModel.RotaryAxis.JogNegativeCommand.CanExecute
                        .Subscribe(x => this.btnRotJogNeg.IsEnabled = x)
                        .DisposeWith(disposables);
                }
            });
        }
    }
}
