/*
 * Teaches key bindings row by row in a jog key map. A row's teach button opens a session, and keys
 * pressed are collected and previewed on that row. The session ends by committing the chord,
 * rejecting it, or restoring the row's earlier chord. Rows that don't allow chords commit on the
 * first key down, and chord rows on the first key up. Rows requiring a protected chord accept only
 * chords whose IsProtected is true; other chords are rejected and a prompt stays on screen.
 */
using System.Collections.Generic;
using System.Reactive.Disposables;
using System.Windows;
using System.Windows.Input;
using ReactiveUI;

namespace Solsarel.Cnc.Machine.Jogging.Gui.WPF;

/// <summary>
/// Interaction logic for JogKeyMapView.xaml
/// </summary>

public class JogKeyMapViewBase : ReactiveUserControl<JogKeyMapVm>;

public partial class JogKeyMapView : JogKeyMapViewBase
{
    /// <summary>
    /// Row being taught, or null when no session is open; every key handler does nothing while
    /// null.
    /// </summary>
    InputBindingRowVm? teachingRow_;
    KeyChord previousChord_ = KeyChord.Empty;
    readonly HashSet<int> learnChord_ = [];
    const string TeachPrompt = "Press the key or chord, then release.";
    const string ProtectedTeachPrompt = "Protected commands require 2 or more keys.";

    public JogKeyMapView()
    {
        InitializeComponent();

        this.WhenActivated(
            disposables =>
            {
                this.OneWayBind(ViewModel, vm => vm.Title, view => view.hdrMapName.Text)
                    .DisposeWith(disposables);

                this.OneWayBind(ViewModel, vm => vm.MapName, view => view.txtMapName.Text)
                    .DisposeWith(disposables);

                this.OneWayBind(ViewModel, vm => vm.BindingFilterTitle, view => view.txtBindingFilterTitle.Text)
                    .DisposeWith(disposables);

                this.OneWayBind(ViewModel, vm => vm.FamilyFilters, view => view.cmbBindingFamilyFilter.ItemsSource)
                    .DisposeWith(disposables);

                this.Bind(ViewModel, vm => vm.SelectedFamilyFilter, view => view.cmbBindingFamilyFilter.SelectedItem)
                    .DisposeWith(disposables);

                this.OneWayBind(ViewModel, vm => vm.BindingActionTitle, view => view.txtBindingActionTitle.Text)
                    .DisposeWith(disposables);

                this.OneWayBind(ViewModel, vm => vm.BindingChordTitle, view => view.txtBindingChordTitle.Text)
                    .DisposeWith(disposables);

                this.OneWayBind(ViewModel, vm => vm.BindingRows, view => view.lstBindingRows.ItemsSource)
                    .DisposeWith(disposables);

                this.OneWayBind(ViewModel, vm => vm.ValidationText, view => view.txtValidation.Text)
                    .DisposeWith(disposables);
            });
    }

    private void JogKeyEntryViewBase_PreviewKeyDown(object sender, KeyEventArgs e)
    {
        if (teachingRow_ is null)
        {
            return;
        }

        var keyCode = GetKeyCode(e);
        if (keyCode > 0)
        {
            learnChord_.Add(keyCode);
            if (teachingRow_.AllowsChord)
            {
                PreviewChord(new KeyChord(learnChord_));
            }
            else
            {
                // A single-key row ends here, so teachingRow_ is already null at the key up and
                // that handler returns early.
                CompleteTeaching(KeyChord.FromKeyCode(keyCode));
            }
        }

        e.Handled = true;
    }

    private void JogKeyEntryViewBase_PreviewKeyUp(object sender, KeyEventArgs e)
    {
        if (teachingRow_ is null)
        {
            return;
        }

        if (teachingRow_.AllowsChord && learnChord_.Count > 0)
        {
            CompleteTeaching(new KeyChord(learnChord_));
        }
        else if (learnChord_.Count == 0)
        {
            ResetTeaching();
        }

        e.Handled = true;
    }

    private void JogKeyEntryViewBase_LostFocus(object sender, RoutedEventArgs e)
    {
        if (IsKeyboardFocusWithin)
        {
            return;
        }

        // Cancels only once focus has left this control and all its children.
        if (teachingRow_ is not null)
        {
            ResetTeaching();
        }
    }

    private void btnTeachBinding_Click(object sender, RoutedEventArgs e)
    {
        // The row comes from the clicked button's DataContext, so one handler serves every row's
        // button.
        if (sender is not FrameworkElement element
            || element.DataContext is not InputBindingRowVm row)
        {
            return;
        }

        teachingRow_ = row;
        // Kept so a cancel or rejection can put it back.
        previousChord_ = row.Chord ?? KeyChord.Empty;
        learnChord_.Clear();
        // The row is blanked with ShowChord; SetChord is called only in CompleteTeaching.
        row.ShowChord(KeyChord.Empty);
        txtTeachStatus.Text = TeachPrompt;
        txtTeachStatus.Visibility = Visibility.Visible;
        Keyboard.Focus(this);
    }

    private void btnClearBinding_Click(object sender, RoutedEventArgs e)
    {
        if (sender is not FrameworkElement element
            || element.DataContext is not InputBindingRowVm row)
        {
            return;
        }

        // An open session, possibly on another row, is cancelled first so that row gets its old
        // chord back before this row is cleared.
        if (teachingRow_ is not null)
        {
            ResetTeaching();
        }

        row.ClearChord();
    }

    private void PreviewChord(KeyChord chord)
    {
        // A chord that isn't protected yet is previewed as empty with the protected prompt; each
        // later key down previews again and restores the normal prompt once the chord passes.
        if (teachingRow_?.RequiresProtectedChord == true && !chord.IsProtected)
        {
            teachingRow_.ShowChord(KeyChord.Empty);
            txtTeachStatus.Text = ProtectedTeachPrompt;
            return;
        }

        teachingRow_?.ShowChord(chord);
        txtTeachStatus.Text = TeachPrompt;
    }

    private void ResetTeaching()
    {
        teachingRow_?.ShowChord(previousChord_);
        teachingRow_ = null;
        learnChord_.Clear();
        txtTeachStatus.Visibility = Visibility.Hidden;
    }

    /// <summary>
    /// On rejection the previous chord returns and the message stays visible, unlike ResetTeaching,
    /// which hides the status.
    /// </summary>
    private void CompleteTeaching(KeyChord chord)
    {
        if (teachingRow_?.RequiresProtectedChord == true && !chord.IsProtected)
        {
            RejectTeaching(ProtectedTeachPrompt);
            return;
        }

        teachingRow_?.SetChord(chord);
        teachingRow_ = null;
        learnChord_.Clear();
        txtTeachStatus.Visibility = Visibility.Hidden;
    }

    private void RejectTeaching(string message)
    {
        teachingRow_?.ShowChord(previousChord_);
        teachingRow_ = null;
        learnChord_.Clear();
        txtTeachStatus.Text = message;
        txtTeachStatus.Visibility = Visibility.Visible;
    }

    private static int GetKeyCode(KeyEventArgs e)
    {
        // Same key mapping as in the command entry view: system and IME keys resolved, right-hand
        // modifiers given fixed codes.
        var key = e.Key == Key.System ? e.SystemKey : e.Key;
        if (key == Key.ImeProcessed)
        {
            key = e.ImeProcessedKey;
        }

        return key switch
        {
            Key.RightCtrl => 118,
            Key.RightShift => 116,
            Key.RightAlt => 120,
            _ => (int)key,
        };
    }
}
