/*
 * Shows the keyboard shortcut toast by binding the view model's chord, action and result text to
 * three text blocks. It also binds Visible to the root element's visibility. All bindings are made
 * on activation and released on deactivation.
 */
using System.Reactive.Disposables;
using System.Reactive.Linq;
using System.Windows;
using ReactiveUI;

namespace Solsarel.Mint.Shortcuts
{
    /// <summary>
    /// Interaction logic for KeyboardShortcutToastView.xaml
    /// </summary>
    public partial class KeyboardShortcutToastView : KeyboardShortcutToastViewBase
    {
        public KeyboardShortcutToastView()
        {
            InitializeComponent();

            this.WhenActivated(disposables =>
            {
                this.WhenAnyValue(x => x.ViewModel.Visible)
                    .Select(visible => visible ? Visibility.Visible : Visibility.Collapsed)
                    .BindTo(this, view => view.toastRoot.Visibility)
                    .DisposeWith(disposables);

                this.OneWayBind(ViewModel, vm => vm.ChordText, view => view.txtChord.Text)
                    .DisposeWith(disposables);
                this.OneWayBind(ViewModel, vm => vm.ActionText, view => view.txtAction.Text)
                    .DisposeWith(disposables);
                this.OneWayBind(ViewModel, vm => vm.ResultText, view => view.txtResult.Text)
                    .DisposeWith(disposables);
            });
        }
    }
}
