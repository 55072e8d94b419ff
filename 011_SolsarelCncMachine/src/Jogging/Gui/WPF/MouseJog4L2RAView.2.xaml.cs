/*
 * Wires a WPF jog panel to its view model's jog commands. The panel has a positive and a negative
 * button for each of six axes: X, Y, Z, B, A and W. Pressing a button runs that axis's positive or
 * negative jog command, and releasing it runs the axis's stop command, so motion lasts only while
 * the button is held. Each jog button's IsEnabled follows the CanExecute stream of the command it
 * starts. All bindings and subscriptions are made when the view is activated and are disposed
 * together when it is deactivated.
 */
using System;
using System.Reactive.Disposables;
using ReactiveUI;


namespace Solsarel.Cnc.Machine.Jogging.Gui.WPF;

public partial class MouseJog4L2RAView : MouseJog4L2RAViewBase
{
    /// <summary>
    /// The btn… fields used below are generated from the matching XAML half of this partial class.
    /// </summary>
    public MouseJog4L2RAView()
    {
        // Builds the visual tree and assigns the named button fields; the activation block
        // dereferences those fields, so it relies on this call having already run.
        InitializeComponent();

        // The block runs on every activation with a fresh disposables collection, and everything
        // added through DisposeWith is disposed on deactivation, so re-activating the view does
        // not stack duplicate bindings on the same buttons.
        this.WhenActivated(
            disposables =>
            {
                // Preview (tunnelling) events are bound because a WPF Button handles the ordinary
                // left mouse-down itself and marks it handled; the preview event is raised before
                // that, so the command still fires. The X buttons use PreviewMouseDown and
                // PreviewMouseUp, which are raised for any mouse button.
                this.BindCommand(this.ViewModel,
                        vm => vm.XAxis.JogPositiveCommand,
                        view => view.btnXJogPos,
                        nameof(this.btnXJogPos.PreviewMouseDown))
                    .DisposeWith(disposables);
                // The stop comes from the mouse-up of the same button whose mouse-down started the
                // jog; both X buttons share the single JogStopCommand.
                this.BindCommand(this.ViewModel,
                        vm => vm.XAxis.JogStopCommand,
                        view => view.btnXJogPos,
                        nameof(this.btnXJogPos.PreviewMouseUp))
                    .DisposeWith(disposables);
                // Same press/release pairing in the negative direction, ending with the same
                // XAxis.JogStopCommand as the positive button.
                this.BindCommand(this.ViewModel,
                        vm => vm.XAxis.JogNegativeCommand,
                        view => view.btnXJogNeg,
                        nameof(this.btnXJogNeg.PreviewMouseDown))
                    .DisposeWith(disposables);
                this.BindCommand(this.ViewModel,
                        vm => vm.XAxis.JogStopCommand,
                        view => view.btnXJogNeg,
                        nameof(this.btnXJogNeg.PreviewMouseUp))
                    .DisposeWith(disposables);

                // From Y onward, the left-button preview events are bound, so a right or middle
                // click neither starts nor stops a jog on these axes.
                this.BindCommand(this.ViewModel,
                        vm => vm.YAxis.JogPositiveCommand,
                        view => view.btnYJogPos,
                        nameof(this.btnYJogPos.PreviewMouseLeftButtonDown))
                    .DisposeWith(disposables);
                this.BindCommand(this.ViewModel,
                        vm => vm.YAxis.JogStopCommand,
                        view => view.btnYJogPos,
                        nameof(this.btnYJogPos.PreviewMouseLeftButtonUp))
                    .DisposeWith(disposables);
                this.BindCommand(this.ViewModel,
                        vm => vm.YAxis.JogNegativeCommand,
                        view => view.btnYJogNeg,
                        nameof(this.btnYJogNeg.PreviewMouseLeftButtonDown))
                    .DisposeWith(disposables);
                this.BindCommand(this.ViewModel,
                        vm => vm.YAxis.JogStopCommand,
                        view => view.btnYJogNeg,
                        nameof(this.btnYJogNeg.PreviewMouseLeftButtonUp))
                    .DisposeWith(disposables);

                // Z repeats the Y pattern: each button binds its own jog command on left press and
                // the shared ZAxis.JogStopCommand on left release.
                this.BindCommand(this.ViewModel,
                        vm => vm.ZAxis.JogPositiveCommand,
                        view => view.btnZJogPos,
                        nameof(this.btnZJogPos.PreviewMouseLeftButtonDown))
                    .DisposeWith(disposables);
                this.BindCommand(this.ViewModel,
                        vm => vm.ZAxis.JogStopCommand,
                        view => view.btnZJogPos,
                        nameof(this.btnZJogPos.PreviewMouseLeftButtonUp))
                    .DisposeWith(disposables);
                this.BindCommand(this.ViewModel,
                        vm => vm.ZAxis.JogNegativeCommand,
                        view => view.btnZJogNeg,
                        nameof(this.btnZJogNeg.PreviewMouseLeftButtonDown))
                    .DisposeWith(disposables);
                this.BindCommand(this.ViewModel,
                        vm => vm.ZAxis.JogStopCommand,
                        view => view.btnZJogNeg,
                        nameof(this.btnZJogNeg.PreviewMouseLeftButtonUp))
                    .DisposeWith(disposables);

                // B, then A and W below, follow the same four-binding pattern, each wired to its
                // own axis object on the view model.
                this.BindCommand(this.ViewModel,
                        vm => vm.BAxis.JogPositiveCommand,
                        view => view.btnBJogPos,
                        nameof(this.btnBJogPos.PreviewMouseLeftButtonDown))
                    .DisposeWith(disposables);
                this.BindCommand(this.ViewModel,
                        vm => vm.BAxis.JogStopCommand,
                        view => view.btnBJogPos,
                        nameof(this.btnBJogPos.PreviewMouseLeftButtonUp))
                    .DisposeWith(disposables);
                this.BindCommand(this.ViewModel,
                        vm => vm.BAxis.JogNegativeCommand,
                        view => view.btnBJogNeg,
                        nameof(this.btnBJogNeg.PreviewMouseLeftButtonDown))
                    .DisposeWith(disposables);
                this.BindCommand(this.ViewModel,
                        vm => vm.BAxis.JogStopCommand,
                        view => view.btnBJogNeg,
                        nameof(this.btnBJogNeg.PreviewMouseLeftButtonUp))
                    .DisposeWith(disposables);

                this.BindCommand(this.ViewModel,
                        vm => vm.AAxis.JogPositiveCommand,
                        view => view.btnAJogPos,
                        nameof(this.btnAJogPos.PreviewMouseLeftButtonDown))
                    .DisposeWith(disposables);
                this.BindCommand(this.ViewModel,
                        vm => vm.AAxis.JogStopCommand,
                        view => view.btnAJogPos,
                        nameof(this.btnAJogPos.PreviewMouseLeftButtonUp))
                    .DisposeWith(disposables);
                this.BindCommand(this.ViewModel,
                        vm => vm.AAxis.JogNegativeCommand,
                        view => view.btnAJogNeg,
                        nameof(this.btnAJogNeg.PreviewMouseLeftButtonDown))
                    .DisposeWith(disposables);
                this.BindCommand(this.ViewModel,
                        vm => vm.AAxis.JogStopCommand,
                        view => view.btnAJogNeg,
                        nameof(this.btnAJogNeg.PreviewMouseLeftButtonUp))
                    .DisposeWith(disposables);

                // W is the last axis bound; its four bindings end the command wiring before the
                // enable-state subscriptions start.
                this.BindCommand(this.ViewModel,
                        vm => vm.WAxis.JogPositiveCommand,
                        view => view.btnWJogPos,
                        nameof(this.btnWJogPos.PreviewMouseLeftButtonDown))
                    .DisposeWith(disposables);
                this.BindCommand(this.ViewModel,
                        vm => vm.WAxis.JogStopCommand,
                        view => view.btnWJogPos,
                        nameof(this.btnWJogPos.PreviewMouseLeftButtonUp))
                    .DisposeWith(disposables);
                this.BindCommand(this.ViewModel,
                        vm => vm.WAxis.JogNegativeCommand,
                        view => view.btnWJogNeg,
                        nameof(this.btnWJogNeg.PreviewMouseLeftButtonDown))
                    .DisposeWith(disposables);
                this.BindCommand(this.ViewModel,
                        vm => vm.WAxis.JogStopCommand,
                        view => view.btnWJogNeg,
                        nameof(this.btnWJogNeg.PreviewMouseLeftButtonUp))
                    .DisposeWith(disposables);

                // ViewModel is read once here, at activation time. If it is null at that moment,
                // no enable-state subscriptions are made. Otherwise they stay attached to this
                // view-model instance until deactivation disposes them, even if ViewModel is
                // replaced in between.
                if (this.ViewModel is not null)
                {
                    // Each subscription copies the command's CanExecute value into the button's
                    // IsEnabled, so a button whose jog command cannot run is disabled. Only the
                    // positive and negative jog commands drive IsEnabled; JogStopCommand's
                    // CanExecute is not observed here.
                    this.ViewModel.XAxis.JogPositiveCommand
                        .CanExecute.Subscribe(x => this.btnXJogPos.IsEnabled = x)
                        .DisposeWith(disposables);
                    this.ViewModel.XAxis.JogNegativeCommand
                        .CanExecute.Subscribe(x => this.btnXJogNeg.IsEnabled = x)
                        .DisposeWith(disposables);

                    // Y's two buttons follow their own jog commands, independently of X and of
                    // each other.
                    this.ViewModel.YAxis.JogPositiveCommand
                        .CanExecute.Subscribe(x => this.btnYJogPos.IsEnabled = x)
                        .DisposeWith(disposables);
                    this.ViewModel.YAxis.JogNegativeCommand
                        .CanExecute.Subscribe(x => this.btnYJogNeg.IsEnabled = x)
                        .DisposeWith(disposables);

                    this.ViewModel.ZAxis.JogPositiveCommand
                        .CanExecute.Subscribe(x => this.btnZJogPos.IsEnabled = x)
                        .DisposeWith(disposables);
                    this.ViewModel.ZAxis.JogNegativeCommand
                        .CanExecute.Subscribe(x => this.btnZJogNeg.IsEnabled = x)
                        .DisposeWith(disposables);

                    // B and A below are subscribed in the same order as their bindings above; the
                    // order has no effect on the result, since each subscription touches only one
                    // button.
                    this.ViewModel.BAxis.JogPositiveCommand
                        .CanExecute.Subscribe(x => this.btnBJogPos.IsEnabled = x)
                        .DisposeWith(disposables);
                    this.ViewModel.BAxis.JogNegativeCommand
                        .CanExecute.Subscribe(x => this.btnBJogNeg.IsEnabled = x)
                        .DisposeWith(disposables);

                    this.ViewModel.AAxis.JogPositiveCommand
                        .CanExecute.Subscribe(x => this.btnAJogPos.IsEnabled = x)
                        .DisposeWith(disposables);
                    this.ViewModel.AAxis.JogNegativeCommand
                        .CanExecute.Subscribe(x => this.btnAJogNeg.IsEnabled = x)
                        .DisposeWith(disposables);

                    this.ViewModel.WAxis.JogPositiveCommand
                        .CanExecute.Subscribe(x => this.btnWJogPos.IsEnabled = x)
                        .DisposeWith(disposables);
                    // The axes in this block must match the ones bound above: an axis bound there
                    // but left out here would have its buttons' IsEnabled left untouched by this
                    // view.
                    this.ViewModel.WAxis.JogNegativeCommand
                        .CanExecute.Subscribe(x => this.btnWJogNeg.IsEnabled = x)
                        .DisposeWith(disposables);
                }
            });
    }
}
