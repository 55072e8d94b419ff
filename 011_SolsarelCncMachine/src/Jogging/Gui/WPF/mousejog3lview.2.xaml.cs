/*
 * Wires press-and-hold jog buttons for the view model's XAxis, YAxis and ZAxis. Pressing a button
 * runs that axis's positive or negative jog command, and releasing it runs the axis's stop
 * command, so the axis moves only while the button is held down. All bindings and subscriptions
 * are made on activation and disposed when it ends. Each button's enabled state follows the
 * CanExecute stream of its own jog command.
 */
using System;
using System.Reactive.Disposables;
using System.Reactive.Linq;
using System.Windows.Controls;
using Solsarel.Core.Gui.Controls.WPF;
using ReactiveUI;

namespace Solsarel.Cnc.Machine.Jogging.Gui.WPF
{
	/// <summary>
	/// Interaction logic for MouseJog3LView.xaml
	/// </summary>
	public partial class MouseJog3LView : MouseJog3LViewBase
	{
		public MouseJog3LView()
		{
			InitializeComponent();

			this.WhenActivated(disposables =>
			{
				// The X pair binds to PreviewMouseDown and PreviewMouseUp, which fire for any
				// mouse button. The Y and Z pairs below use the left-button variants only.
				this.BindCommand(ViewModel, vm => vm.XAxis.JogPositiveCommand, view => view.btnXJogPos, nameof(btnXJogPos.PreviewMouseDown)).DisposeWith(disposables);
				// Releasing either X button runs the same stop command, whichever direction was
				// started.
				this.BindCommand(ViewModel, vm => vm.XAxis.JogStopCommand, view => view.btnXJogPos, nameof(btnXJogPos.PreviewMouseUp)).DisposeWith(disposables);
				this.BindCommand(ViewModel, vm => vm.XAxis.JogNegativeCommand, view => view.btnXJogNeg, nameof(btnXJogNeg.PreviewMouseDown)).DisposeWith(disposables);
				this.BindCommand(ViewModel, vm => vm.XAxis.JogStopCommand, view => view.btnXJogNeg, nameof(btnXJogNeg.PreviewMouseUp)).DisposeWith(disposables);

				this.BindCommand(ViewModel, vm => vm.YAxis.JogPositiveCommand, view => view.btnYJogPos, nameof(btnYJogPos.PreviewMouseLeftButtonDown)).DisposeWith(disposables);
				this.BindCommand(ViewModel, vm => vm.YAxis.JogStopCommand, view => view.btnYJogPos, nameof(btnYJogPos.PreviewMouseLeftButtonUp)).DisposeWith(disposables);
				this.BindCommand(ViewModel, vm => vm.YAxis.JogNegativeCommand, view => view.btnYJogNeg, nameof(btnYJogNeg.PreviewMouseLeftButtonDown)).DisposeWith(disposables);
				this.BindCommand(ViewModel, vm => vm.YAxis.JogStopCommand, view => view.btnYJogNeg, nameof(btnYJogNeg.PreviewMouseLeftButtonUp)).DisposeWith(disposables);

				this.BindCommand(ViewModel, vm => vm.ZAxis.JogPositiveCommand, view => view.btnZJogPos, nameof(btnZJogPos.PreviewMouseLeftButtonDown)).DisposeWith(disposables);
				this.BindCommand(ViewModel, vm => vm.ZAxis.JogStopCommand, view => view.btnZJogPos, nameof(btnZJogPos.PreviewMouseLeftButtonUp)).DisposeWith(disposables);
				this.BindCommand(ViewModel, vm => vm.ZAxis.JogNegativeCommand, view => view.btnZJogNeg, nameof(btnZJogNeg.PreviewMouseLeftButtonDown)).DisposeWith(disposables);
				this.BindCommand(ViewModel, vm => vm.ZAxis.JogStopCommand, view => view.btnZJogNeg, nameof(btnZJogNeg.PreviewMouseLeftButtonUp)).DisposeWith(disposables);

				// Skipped when no view model is set at activation. The buttons then keep whatever
				// enabled state they already had.
				if (ViewModel != null)
				{
					// Enablement follows only the direction commands' CanExecute, not the stop
					// command's.
					this.ViewModel.XAxis.JogPositiveCommand.CanExecute.Subscribe(x => btnXJogPos.IsEnabled = x).DisposeWith(disposables);
					this.ViewModel.XAxis.JogNegativeCommand.CanExecute.Subscribe(x => btnXJogNeg.IsEnabled = x).DisposeWith(disposables);

					this.ViewModel.YAxis.JogPositiveCommand.CanExecute.Subscribe(x => btnYJogPos.IsEnabled = x).DisposeWith(disposables);
					this.ViewModel.YAxis.JogNegativeCommand.CanExecute.Subscribe(x => btnYJogNeg.IsEnabled = x).DisposeWith(disposables);

					this.ViewModel.ZAxis.JogPositiveCommand.CanExecute.Subscribe(x => btnZJogPos.IsEnabled = x).DisposeWith(disposables);
					this.ViewModel.ZAxis.JogNegativeCommand.CanExecute.Subscribe(x => btnZJogNeg.IsEnabled = x).DisposeWith(disposables);
				}
			});
		}
	}
}
