/*
 * Shows a view model's program lines in a list box, keeps the list selection in step with the view
 * model's 1-based selected line, and shows its title in a header. An optional close command drives
 * a header button. All bindings are created when the view is activated and disposed together on
 * deactivation. While the list box has keyboard focus, the view model's keys are locked; they are
 * unlocked again when it loses focus.
 */
using System.Reactive.Disposables;
using System.Reactive.Linq;
using System.Windows;
using System.Windows.Input;
using ReactiveUI;

namespace Solsarel.Cnc.Interp.Gui.WPF;

/// <summary>
/// Gives XAML a non-generic base type, since the view itself cannot declare the generic
/// ReactiveUserControl directly.
/// </summary>
public class NcCodeDisplayViewBase: ReactiveUserControl<NcCodeDisplayVm>
{
    public NcCodeDisplayViewBase()
    {
    }
}

public partial class NcCodeDisplayView: NcCodeDisplayViewBase
{
    /// <summary>
    /// A null command hides the close button, because of the visibility binding in the constructor.
    /// </summary>
    public static readonly DependencyProperty HeaderCloseCommandProperty =
        DependencyProperty.Register("HeaderCloseCommand", typeof(ICommand), typeof(NcCodeDisplayView));

    public ICommand HeaderCloseCommand { get => (ICommand)GetValue(HeaderCloseCommandProperty);
                                         set => SetValue(HeaderCloseCommandProperty, value); }

    public NcCodeDisplayView()
    {
        InitializeComponent();

        this.WhenActivated(disposables =>
        {
            this.OneWayBind(ViewModel,

                            vm => vm.ProgramLines,

                            view => view.lboxProg.ItemsSource)

                .DisposeWith(disposables);

            // Worked example: SelectedIndex 3 selects list row 2, and 0 or any negative value
            // clears the selection with -1. Choosing row 4 writes back 5, and a cleared selection
            // writes back -1.
            this.Bind(ViewModel,

                      vm => vm.SelectedIndex,

                      view => view.lboxProg.SelectedIndex,

                      // Properties are 0 based, rows are 1 based.
                      line => line > 0 ? line - 1 : -1,
                      row => row >= 0 ? row + 1 : -1)

                .DisposeWith(disposables);

            this.OneWayBind(ViewModel,

                            vm => vm.Title,

                            view => view.txtHeader.Text)

                .DisposeWith(disposables);

            // WhenAnyValue emits the current value first, so a command set before activation still
            // reaches the button.
            this.WhenAnyValue(x => x.HeaderCloseCommand)

                .BindTo(this,

                        view => view.btnHeaderClose.Command)

                .DisposeWith(disposables);

            this.WhenAnyValue(x => x.HeaderCloseCommand)

                .Select(command => command == null ? System.Windows.Visibility.Collapsed
                                                   : System.Windows.Visibility.Visible)

                .BindTo(this,

                        view => view.btnHeaderClose.Visibility)

                .DisposeWith(disposables);
        });
    }

    /// <summary>
    /// Locks the view model's keys while the list box has keyboard focus. The lost-focus handler
    /// below undoes this.
    /// </summary>
    private void Lbox_GotKeyboardFocus(object sender, KeyboardFocusChangedEventArgs e)
    {
        ViewModel?.LockKeys();
    }

    private void Lbox_LostKeyboardFocus(object sender, KeyboardFocusChangedEventArgs e)
    {
        ViewModel?.UnlockKeys();
    }
}
