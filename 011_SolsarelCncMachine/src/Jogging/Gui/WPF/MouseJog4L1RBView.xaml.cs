/*
 * Wires a WPF jog panel for five axes (X, Y, Z, B, W) to per-axis commands on its view model. Each
 * axis has a positive and a negative button. Pressing a button runs the matching jog command, and
 * releasing it runs that axis's stop command, so motion lasts only while the button is held. Each
 * button's enabled state follows its jog command's CanExecute stream. Bindings and subscriptions
 * exist only while the view is activated.
 */
using System;
using System.Reactive.Disposables;
using System.Windows;
using System.Windows.Controls;
using ReactiveUI;

namespace Solsarel.Cnc.Machine.Jogging.Gui.WPF
{
    /// <summary>
    /// A non-generic base lets the XAML partial class derive from the generic ReactiveUserControl,
    /// which XAML cannot name directly.
    /// </summary>
    public class MouseJog4L1RBViewBase : ReactiveUserControl<MouseJog4L1RBVm> { }
    // ReSharper disable once RedundantExtendsListEntry
    public partial class MouseJog4L1RBView : MouseJog4L1RBViewBase
    {
        public MouseJog4L1RBView()
        {
            InitializeComponent();
            // Everything registered here is disposed with disposables when the view deactivates
            // and is recreated on the next activation, so handlers do not pile up.
            this.WhenActivated(disposables =>
            {
                // The X buttons use PreviewMouseDown and PreviewMouseUp, which fire for any mouse
                // button. The other axes below react only to the left button. Tunnelling preview
                // events arrive before the Button marks the bubbling left-button press as handled.
                this.BindCommand(ViewModel, view => view.XAxis.JogPositiveCommand, view => view.btnXJogPos, "PreviewMouseDown").DisposeWith(disposables);
                // Both X buttons bind the same stop command on release, so either direction ends
                // by stopping the whole axis.
                this.BindCommand(ViewModel, view => view.XAxis.JogStopCommand, view => view.btnXJogPos, "PreviewMouseUp").DisposeWith(disposables);
                this.BindCommand(ViewModel, view => view.XAxis.JogNegativeCommand, view => view.btnXJogNeg, "PreviewMouseDown").DisposeWith(disposables);
                this.BindCommand(ViewModel, view => view.XAxis.JogStopCommand, view => view.btnXJogNeg, "PreviewMouseUp").DisposeWith(disposables);

                // From here on, only a left-button press and release trigger jogging. The
                // press-to-jog and release-to-stop pairing is otherwise the same as for X.
                this.BindCommand(ViewModel, view => view.YAxis.JogPositiveCommand, view => view.btnYJogPos, "PreviewMouseLeftButtonDown").DisposeWith(disposables);
                this.BindCommand(ViewModel, view => view.YAxis.JogStopCommand, view => view.btnYJogPos, "PreviewMouseLeftButtonUp").DisposeWith(disposables);
                this.BindCommand(ViewModel, view => view.YAxis.JogNegativeCommand, view => view.btnYJogNeg, "PreviewMouseLeftButtonDown").DisposeWith(disposables);
                this.BindCommand(ViewModel, view => view.YAxis.JogStopCommand, view => view.btnYJogNeg, "PreviewMouseLeftButtonUp").DisposeWith(disposables);

                this.BindCommand(ViewModel, view => view.ZAxis.JogPositiveCommand, view => view.btnZJogPos, "PreviewMouseLeftButtonDown").DisposeWith(disposables);
                this.BindCommand(ViewModel, view => view.ZAxis.JogStopCommand, view => view.btnZJogPos, "PreviewMouseLeftButtonUp").DisposeWith(disposables);
                this.BindCommand(ViewModel, view => view.ZAxis.JogNegativeCommand, view => view.btnZJogNeg, "PreviewMouseLeftButtonDown").DisposeWith(disposables);
                this.BindCommand(ViewModel, view => view.ZAxis.JogStopCommand, view => view.btnZJogNeg, "PreviewMouseLeftButtonUp").DisposeWith(disposables);

                this.BindCommand(ViewModel, view => view.BAxis.JogPositiveCommand, view => view.btnBJogPos, "PreviewMouseLeftButtonDown").DisposeWith(disposables);
                this.BindCommand(ViewModel, view => view.BAxis.JogStopCommand, view => view.btnBJogPos, "PreviewMouseLeftButtonUp").DisposeWith(disposables);
                this.BindCommand(ViewModel, view => view.BAxis.JogNegativeCommand, view => view.btnBJogNeg, "PreviewMouseLeftButtonDown").DisposeWith(disposables);
                this.BindCommand(ViewModel, view => view.BAxis.JogStopCommand, view => view.btnBJogNeg, "PreviewMouseLeftButtonUp").DisposeWith(disposables);

                this.BindCommand(ViewModel, view => view.WAxis.JogPositiveCommand, view => view.btnWJogPos, "PreviewMouseLeftButtonDown").DisposeWith(disposables);
                this.BindCommand(ViewModel, view => view.WAxis.JogStopCommand, view => view.btnWJogPos, "PreviewMouseLeftButtonUp").DisposeWith(disposables);
                this.BindCommand(ViewModel, view => view.WAxis.JogNegativeCommand, view => view.btnWJogNeg, "PreviewMouseLeftButtonDown").DisposeWith(disposables);
                this.BindCommand(ViewModel, view => view.WAxis.JogStopCommand, view => view.btnWJogNeg, "PreviewMouseLeftButtonUp").DisposeWith(disposables);

                // The CanExecute subscriptions below need a view model instance. If ViewModel is
                // null at activation, none are made for this activation, and the buttons keep
                // their current IsEnabled.
                if (ViewModel == null) return;
                // Each button follows only its own direction's jog command. The stop command's
                // CanExecute is not observed.
                ViewModel.XAxis.JogPositiveCommand.CanExecute.Subscribe(x => btnXJogPos.IsEnabled = x).DisposeWith(disposables);
                ViewModel.XAxis.JogNegativeCommand.CanExecute.Subscribe(x => btnXJogNeg.IsEnabled = x).DisposeWith(disposables);
                ViewModel.YAxis.JogPositiveCommand.CanExecute.Subscribe(x => btnYJogPos.IsEnabled = x).DisposeWith(disposables);
                ViewModel.YAxis.JogNegativeCommand.CanExecute.Subscribe(x => btnYJogNeg.IsEnabled = x).DisposeWith(disposables);
                ViewModel.ZAxis.JogPositiveCommand.CanExecute.Subscribe(x => btnZJogPos.IsEnabled = x).DisposeWith(disposables);
                ViewModel.ZAxis.JogNegativeCommand.CanExecute.Subscribe(x => btnZJogNeg.IsEnabled = x).DisposeWith(disposables);
                ViewModel.BAxis.JogPositiveCommand.CanExecute.Subscribe(x => btnBJogPos.IsEnabled = x).DisposeWith(disposables);
                ViewModel.BAxis.JogNegativeCommand.CanExecute.Subscribe(x => btnBJogNeg.IsEnabled = x).DisposeWith(disposables);
                ViewModel.WAxis.JogPositiveCommand.CanExecute.Subscribe(x => btnWJogPos.IsEnabled = x).DisposeWith(disposables);
                ViewModel.WAxis.JogNegativeCommand.CanExecute.Subscribe(x => btnWJogNeg.IsEnabled = x).DisposeWith(disposables);

            });
        }

    }
}
