/*
 * Wires the MDI control panel to its MdiControlVm. The command-line text and the sync checkbox
 * bind both ways, titles and icons flow one way to the view, and the send and stop buttons run the
 * view model's commands. All bindings are made when the view activates and are released with the
 * disposables when it deactivates. Separately, keyboard focus on the input box tells the view
 * model to lock keys when focus arrives and unlock them when it leaves.
 */
using System.Reactive.Disposables;
using System.Windows;
using System.Windows.Input;
using ReactiveUI;

namespace Solsarel.Cnc.Machine.Mdi.Gui.WPF
{
    public partial class MdiControlView : MdiControlViewBase
    {        
        public MdiControlView()
        {
            InitializeComponent();

            this.WhenActivated(disposables =>
            {
                this.Bind(ViewModel, vm => vm.CommandTitle, view => view.grpMdiCommandLine.Header)
                    .DisposeWith(disposables);

                this.Bind(ViewModel, vm => vm.MdiCommandString, view => view.txtMdiInput.Text)
                    .DisposeWith(disposables);

                this.OneWayBind(ViewModel, vm => vm.SendTitle, view => view.txtSend.Text)
                    .DisposeWith(disposables);

                // The icon kinds are fixed strings. The lambda ignores the view model, so these
                // bindings never change value.
                this.OneWayBind(ViewModel, vm => "Play", view => view.iconSend.Kind)
                    .DisposeWith(disposables);

                this.BindCommand(ViewModel, vm => vm.SendMdiCommand, view => view.btnMdiSend)
                    .DisposeWith(disposables);

                this.OneWayBind(ViewModel, vm => vm.StopTitle, view => view.txtStop.Text)
                    .DisposeWith(disposables);

                this.OneWayBind(ViewModel, vm => "Stop", view => view.iconStop.Kind)
                    .DisposeWith(disposables);

                this.BindCommand(ViewModel, vm => vm.StopCommand, view => view.btnStop)
                    .DisposeWith(disposables);

                this.OneWayBind(ViewModel, vm => vm.ForceSyncTitle, view => view.txtSync.Text)
                    .DisposeWith(disposables);

                this.OneWayBind(ViewModel, vm => "Cached", view => view.iconSync.Kind)
                    .DisposeWith(disposables);

                this.Bind(ViewModel, vm => vm.ForceSync, view => view.chkSync.IsChecked)
                    .DisposeWith(disposables);
            });
        }

        /// <summary>
        /// Paired with the lost-focus handler below, so every LockKeys is followed by an
        /// UnlockKeys. The null check skips the call when no view model is assigned.
        /// </summary>
        private void MdiInput_GotKeyboardFocus(object sender, KeyboardFocusChangedEventArgs e)
        {
            ViewModel?.LockKeys();
        }

        private void MdiInput_LostKeyboardFocus(object sender, KeyboardFocusChangedEventArgs e)
        {
            ViewModel?.UnlockKeys();
        }
    }
    public class MdiControlViewBase : ReactiveUserControl<MdiControlVm> { }
}
