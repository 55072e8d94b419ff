/*
 * Lets the user teach a key chord for the selected command. A teach click starts learn mode, and
 * each key pressed while learning is added to a set and pushed to the view model as the current
 * chord. The first key release ends learning and keeps that chord. Leaving the control before any
 * key is collected restores the chord captured when teaching began.
 */
using System.Collections.Generic;
using System.Reactive.Disposables;
using System.Windows;
using System.Windows.Input;
using Solsarel.Cnc.Machine.Jogging;
using ReactiveUI;

namespace Solsarel.Cnc.Machine.Jogging.Gui.WPF;

/// <summary>
/// Interaction logic for CommandKeyEntryView.xaml
/// </summary>

public partial class CommandKeyEntryView : CommandKeyEntryViewBase
{
    /// <summary>
    /// True from a teach click until learning ends; every key handler ignores input while false.
    /// </summary>
    bool learn_;
    /// <summary>
    /// Chord in the model when teaching started, put back by ResetKey.
    /// </summary>
    KeyChord previousChord_ = KeyChord.Empty;
    /// <summary>
    /// Key codes collected in this session; being a set, auto-repeat of a held key adds nothing.
    /// </summary>
    readonly HashSet<int> learnChord_ = [];

    public CommandKeyEntryView()
    {
        InitializeComponent();

        this.WhenActivated(
            disposables =>
            {
                this.OneWayBind(ViewModel, vm => vm.SelectedCommandTitle, view => view.grpCommandEntry.Header)
                    .DisposeWith(disposables);

                this.OneWayBind(ViewModel, vm => vm.CommandTitle, view => view.txtCommandTitle.Text)
                    .DisposeWith(disposables);

                this
                    .OneWayBind(ViewModel, vm => vm.ChordTitle, view => view.txtCommandKeyTitle.Text)
                    .DisposeWith(disposables);

                this.OneWayBind(ViewModel, vm => vm.ChordKeyCodes, view => view.lstCommandChord.ItemsSource)
                    .DisposeWith(disposables);

                this.OneWayBind(ViewModel, vm => vm.TeachTitle, view => view.btnTeach.Content)
                    .DisposeWith(disposables);

                this.OneWayBind(ViewModel, vm => vm.AvailableCommands, view => view.cmbCommand.ItemsSource)
                    .DisposeWith(disposables);

                this.Bind(ViewModel, vm => vm.SelectedCommand, view => view.cmbCommand.SelectedItem)
                    .DisposeWith(disposables);
            });
    }

    private void JogKeyEntryViewBase_PreviewKeyDown(object sender, KeyEventArgs e)
    {
        if (!learn_)
        {
            return;
        }

        var keyCode = GetKeyCode(e);
        if (keyCode > 0)
        {
            learnChord_.Add(keyCode);
            ViewModel?.SetChord(new KeyChord(learnChord_));
        }

        // Handled even for a skipped Key.None (code 0), so no key reaches other controls while
        // learning.
        e.Handled = true;
    }

    private void JogKeyEntryViewBase_PreviewKeyUp(object sender, KeyEventArgs e)
    {
        if (!learn_)
        {
            return;
        }

        // Releasing any key finishes: Ctrl down, J down, J up gives Ctrl+J, already sent to the
        // view model on the key downs.
        if (learnChord_.Count > 0)
        {
            CompleteTeaching();
        }
        else
        {
            ResetKey();
        }

        e.Handled = true;
    }

    private void JogKeyEntryViewBase_LostFocus(object sender, RoutedEventArgs e)
    {
        if (IsKeyboardFocusWithin)
        {
            // Ignores focus moves between this control's own children.
            return;
        }

        if (learn_)
        {
            ResetKey();
        }
    }

    private void btnTeach_Click(object sender, RoutedEventArgs e)
    {
        learn_ = true;
        learnChord_.Clear();
        // Saved before the chord is blanked so a cancelled session can restore it.
        previousChord_ = ViewModel?.Model?.Chord ?? KeyChord.Empty;
        ViewModel?.SetChord(KeyChord.Empty);
        txtTeachStatus.Visibility = Visibility.Visible;
        // The preview key handlers only receive keys while focus is inside this control.
        Keyboard.Focus(this);
    }

    private void ResetKey()
    {
        learn_ = false;
        learnChord_.Clear();
        ViewModel?.SetChord(previousChord_);
        txtTeachStatus.Visibility = Visibility.Hidden;
    }

    private void CompleteTeaching()
    {
        learn_ = false;
        learnChord_.Clear();
        txtTeachStatus.Visibility = Visibility.Hidden;
    }

    private static int GetKeyCode(KeyEventArgs e)
    {
        // Alt combinations arrive as Key.System and IME input as Key.ImeProcessed, so the real key
        // is read from SystemKey or ImeProcessedKey.
        var key = e.Key == Key.System ? e.SystemKey : e.Key;
        if (key == Key.ImeProcessed)
        {
            key = e.ImeProcessedKey;
        }

        // Right-hand modifiers map to fixed codes; every other key uses its enum value.
        return key switch
        {
            Key.RightCtrl => 118,
            Key.RightShift => 116,
            Key.RightAlt => 120,
            _ => (int)key,
        };
    }
}
