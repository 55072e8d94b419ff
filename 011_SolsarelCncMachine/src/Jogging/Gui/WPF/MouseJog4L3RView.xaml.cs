/*
 * Wires a WPF user control's jog buttons to the jog commands of seven axis view models, X, Y, Z,
 * A, B, C and W, held by a MouseJog4L3RVm. Each axis has a positive and a negative button.
 * Pressing one runs that direction's jog command, and releasing it runs the axis's shared stop
 * command, so motion lasts only while the mouse is held down. Separately, each direction command's
 * CanExecute stream drives its button's IsEnabled. All bindings and subscriptions are created when
 * the view is activated and disposed when it deactivates, so each activation rebuilds them.
 */
using ReactiveUI;
using System.Reactive.Disposables;
using System.Windows.Controls;
using System;
using System.Reactive;
using System.Reactive.Linq;

namespace Solsarel.Cnc.Machine.Jogging.Gui.WPF
{
  public partial class MouseJog4L3RView : MouseJog4L3RViewBase
  {
    /// <summary>
    /// Builds the visual tree, then registers the activation block; nothing is bound until
    /// ReactiveUI activates the control.
    /// </summary>
    public MouseJog4L3RView()
    {
      // Must run before the bindings so that the named buttons such as btnXJogPos exist when the
      // view expressions read them.
      this.InitializeComponent();
      // The disposables bag collects every binding and subscription below and is disposed on
      // deactivation, which detaches the buttons from the view model's commands.
      this.WhenActivated(disposables =>
      {

        // The X buttons use PreviewMouseDown and PreviewMouseUp, which fire for any mouse button,
        // while the other axes use the left-button-only events. Preview events tunnel ahead of the
        // Button's own handling, which marks the bubbling left-button events as handled, so the
        // command still receives these events.
        this.BindCommand(ViewModel, vm => vm.XAxis.JogPositiveCommand, view => view.btnXJogPos, nameof(btnXJogPos.PreviewMouseDown))
          .DisposeWith(disposables);
        // The same button gets a second binding on release, so each button carries two bindings:
        // one to start on press and one to stop on release.
        this.BindCommand(ViewModel, vm => vm.XAxis.JogStopCommand, view => view.btnXJogPos, nameof(btnXJogPos.PreviewMouseUp))
          .DisposeWith(disposables);

        this.BindCommand(ViewModel, vm => vm.XAxis.JogNegativeCommand, view => view.btnXJogNeg, nameof(btnXJogNeg.PreviewMouseDown))
          .DisposeWith(disposables);
        // Both X buttons share XAxis.JogStopCommand, so releasing either direction stops the axis.
        this.BindCommand(ViewModel, vm => vm.XAxis.JogStopCommand, view => view.btnXJogNeg, nameof(btnXJogNeg.PreviewMouseUp))
          .DisposeWith(disposables);

  
        // From Y onward the same pattern repeats using only left-button events: button down runs
        // the direction command, and button up runs that axis's stop command.
        this.BindCommand(ViewModel, vm => vm.YAxis.JogPositiveCommand, view => view.btnYJogPos, nameof(btnYJogPos.PreviewMouseLeftButtonDown))
          .DisposeWith(disposables);
        this.BindCommand(ViewModel, vm => vm.YAxis.JogStopCommand, view => view.btnYJogPos, nameof(btnYJogPos.PreviewMouseLeftButtonUp))
          .DisposeWith(disposables);

        this.BindCommand(ViewModel, vm => vm.YAxis.JogNegativeCommand, view => view.btnYJogNeg, nameof(btnYJogNeg.PreviewMouseLeftButtonDown))
          .DisposeWith(disposables);
        this.BindCommand(ViewModel, vm => vm.YAxis.JogStopCommand, view => view.btnYJogNeg, nameof(btnYJogNeg.PreviewMouseLeftButtonUp))
          .DisposeWith(disposables);

        this.BindCommand(ViewModel, vm => vm.ZAxis.JogPositiveCommand, view => view.btnZJogPos, nameof(btnZJogPos.PreviewMouseLeftButtonDown))
          .DisposeWith(disposables);
        this.BindCommand(ViewModel, vm => vm.ZAxis.JogStopCommand, view => view.btnZJogPos, nameof(btnZJogPos.PreviewMouseLeftButtonUp))
          .DisposeWith(disposables);

        this.BindCommand(ViewModel, vm => vm.ZAxis.JogNegativeCommand, view => view.btnZJogNeg, nameof(btnZJogNeg.PreviewMouseLeftButtonDown))
          .DisposeWith(disposables);
        this.BindCommand(ViewModel, vm => vm.ZAxis.JogStopCommand, view => view.btnZJogNeg, nameof(btnZJogNeg.PreviewMouseLeftButtonUp))
          .DisposeWith(disposables);


        this.BindCommand(ViewModel, vm => vm.AAxis.JogPositiveCommand, view => view.btnAJogPos, nameof(btnAJogPos.PreviewMouseLeftButtonDown))
          .DisposeWith(disposables);
        this.BindCommand(ViewModel, vm => vm.AAxis.JogStopCommand, view => view.btnAJogPos, nameof(btnAJogPos.PreviewMouseLeftButtonUp))
          .DisposeWith(disposables);

        this.BindCommand(ViewModel, vm => vm.AAxis.JogNegativeCommand, view => view.btnAJogNeg, nameof(btnAJogNeg.PreviewMouseLeftButtonDown))
          .DisposeWith(disposables);
        this.BindCommand(ViewModel, vm => vm.AAxis.JogStopCommand, view => view.btnAJogNeg, nameof(btnAJogNeg.PreviewMouseLeftButtonUp))
          .DisposeWith(disposables);

        this.BindCommand(ViewModel, vm => vm.BAxis.JogPositiveCommand, view => view.btnBJogPos, nameof(btnBJogPos.PreviewMouseLeftButtonDown))
          .DisposeWith(disposables);
        this.BindCommand(ViewModel, vm => vm.BAxis.JogStopCommand, view => view.btnBJogPos, nameof(btnBJogPos.PreviewMouseLeftButtonUp))
          .DisposeWith(disposables);

        this.BindCommand(ViewModel, vm => vm.BAxis.JogNegativeCommand, view => view.btnBJogNeg, nameof(btnBJogNeg.PreviewMouseLeftButtonDown))
          .DisposeWith(disposables);
        this.BindCommand(ViewModel, vm => vm.BAxis.JogStopCommand, view => view.btnBJogNeg, nameof(btnBJogNeg.PreviewMouseLeftButtonUp))
          .DisposeWith(disposables);



        this.BindCommand(ViewModel, vm => vm.CAxis.JogPositiveCommand, view => view.btnCJogPos, nameof(btnCJogPos.PreviewMouseLeftButtonDown))
          .DisposeWith(disposables);
        this.BindCommand(ViewModel, vm => vm.CAxis.JogStopCommand, view => view.btnCJogPos, nameof(btnCJogPos.PreviewMouseLeftButtonUp))
          .DisposeWith(disposables);

        this.BindCommand(ViewModel, vm => vm.CAxis.JogNegativeCommand, view => view.btnCJogNeg, nameof(btnCJogNeg.PreviewMouseLeftButtonDown))
          .DisposeWith(disposables);
        this.BindCommand(ViewModel, vm => vm.CAxis.JogStopCommand, view => view.btnCJogNeg, nameof(btnCJogNeg.PreviewMouseLeftButtonUp))
          .DisposeWith(disposables);
     

        this.BindCommand(ViewModel, vm => vm.WAxis.JogPositiveCommand, view => view.btnWJogPos, nameof(btnWJogPos.PreviewMouseLeftButtonDown))
          .DisposeWith(disposables);
        this.BindCommand(ViewModel, vm => vm.WAxis.JogStopCommand, view => view.btnWJogPos, nameof(btnWJogPos.PreviewMouseLeftButtonUp))
          .DisposeWith(disposables);

        this.BindCommand(ViewModel, vm => vm.WAxis.JogNegativeCommand, view => view.btnWJogNeg, nameof(btnWJogNeg.PreviewMouseLeftButtonDown))
          .DisposeWith(disposables);
        this.BindCommand(ViewModel, vm => vm.WAxis.JogStopCommand, view => view.btnWJogNeg, nameof(btnWJogNeg.PreviewMouseLeftButtonUp))
          .DisposeWith(disposables);

        // Checked once, at activation. If no ViewModel is set at that moment, none of the
        // enable-state subscriptions below are made for this activation, although the command
        // bindings above do not depend on this check.
        if (ViewModel != null)
        {


          // CanExecute pushes a bool whenever the command's executability changes. Copying that
          // value to IsEnabled greys out the button when jogging in that direction is not allowed.
          // Stop commands get no such subscription, so their state never changes any button.
          ViewModel.XAxis.JogPositiveCommand.CanExecute.Subscribe(x =>
          {
            this.btnXJogPos.IsEnabled = x;
          }).DisposeWith(disposables);
          ViewModel.XAxis.JogNegativeCommand.CanExecute.Subscribe(x =>
          {
            this.btnXJogNeg.IsEnabled = x;
          }).DisposeWith(disposables);
          ViewModel.YAxis.JogPositiveCommand.CanExecute.Subscribe(x =>
          {
            this.btnYJogPos.IsEnabled = x;
          }).DisposeWith(disposables);
          ViewModel.YAxis.JogNegativeCommand.CanExecute.Subscribe(x =>
          {
            this.btnYJogNeg.IsEnabled = x;
          }).DisposeWith(disposables);
          ViewModel.ZAxis.JogPositiveCommand.CanExecute.Subscribe(x =>
          {
            this.btnZJogPos.IsEnabled = x;
          }).DisposeWith(disposables);
          ViewModel.ZAxis.JogNegativeCommand.CanExecute.Subscribe(x =>
          {
            this.btnZJogNeg.IsEnabled = x;
          }).DisposeWith(disposables);

          // A, B, C and W each get the same one-subscription-per-direction treatment as X, Y and
          // Z, and each subscription is added to the same disposables bag.
          ViewModel.AAxis.JogPositiveCommand.CanExecute.Subscribe(x =>
          {
            this.btnAJogPos.IsEnabled = x;
          }).DisposeWith(disposables);
          ViewModel.AAxis.JogNegativeCommand.CanExecute.Subscribe(x =>
          {
            this.btnAJogNeg.IsEnabled = x;
          }).DisposeWith(disposables);

          ViewModel.BAxis.JogPositiveCommand.CanExecute.Subscribe(x =>
          {
            this.btnBJogPos.IsEnabled = x;
          }).DisposeWith(disposables);
          ViewModel.BAxis.JogNegativeCommand.CanExecute.Subscribe(x =>
          {
            this.btnBJogNeg.IsEnabled = x;
          }).DisposeWith(disposables);

          ViewModel.CAxis.JogPositiveCommand.CanExecute.Subscribe(x =>
          {
            this.btnCJogPos.IsEnabled = x;
          }).DisposeWith(disposables);
          ViewModel.CAxis.JogNegativeCommand.CanExecute.Subscribe(x =>
          {
            this.btnCJogNeg.IsEnabled = x;
          }).DisposeWith(disposables);

          ViewModel.WAxis.JogPositiveCommand.CanExecute.Subscribe(x =>
          {
            this.btnWJogPos.IsEnabled = x;
          }).DisposeWith(disposables);
          ViewModel.WAxis.JogNegativeCommand.CanExecute.Subscribe(x =>
          {
            this.btnWJogNeg.IsEnabled = x;
          }).DisposeWith(disposables);


        }

      });

    }

  }

  /// <summary>
  /// Closes the generic ReactiveUserControl over MouseJog4L3RVm as a non-generic class, which the
  /// XAML root element can name as its type; it adds no members of its own.
  /// </summary>
  public abstract class MouseJog4L3RViewBase : ReactiveUserControl<MouseJog4L3RVm>
  {
  }
}
