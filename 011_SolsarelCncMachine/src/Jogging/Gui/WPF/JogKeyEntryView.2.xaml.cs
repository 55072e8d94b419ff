/*
 * Shows and teaches the positive and negative jog keys for one axis. Bindings show each
 * direction's title and stored key code as text through KeyCodeViewModelToViewConvert. Clicking a
 * teach button arms learning for that direction, sets its code to -1, takes keyboard focus and
 * resets the other direction. The next key press is then caught in PreviewKeyDown and written to
 * the matching key view model. If focus leaves the control while learning is armed, the model's
 * stored code is put back.
 */
#region

using System.Diagnostics.CodeAnalysis;
using System.Reactive.Disposables;
using System.Windows;
using System.Windows.Input;
using Solsarel.Cnc.Machine.Jogging.Gui;
using ReactiveUI;

#endregion

namespace Solsarel.Cnc.Machine.Jogging.Gui.WPF;

[ExcludeFromCodeCoverage]
public class JogKeyEntryViewBase : ReactiveUserControl<JogKeyEntryVm>
{
}

public partial class JogKeyEntryView
{
    /// <summary>
    /// Learning flags: after a teach click at most one is set, and both are cleared once a key is
    /// captured.
    /// </summary>
    private bool learnPos_;
    private bool learnNeg_;

    public JogKeyEntryView()
    {
        InitializeComponent();

        this.WhenActivated(disposables =>
        {
            // Format Axis Group
            this.OneWayBind(ViewModel, vm => vm.AxisCoordinate, view => view.grpJogEntry.Header)
                .DisposeWith(disposables);

            this.OneWayBind(ViewModel, vm => vm.PositiveKeyCodeVm.Title, view => view.txtPosTitle.Text)
                .DisposeWith(disposables);
            // The converter turns the raw integer into text, so the -1 set during learning shows
            // as Learning....
            this.OneWayBind(ViewModel, vm => vm.PositiveKeyCodeVm.UserInput.Value, view => view.txtPosKey.Text, KeyCodeViewModelToViewConvert)
                .DisposeWith(disposables);
            this.OneWayBind(ViewModel, vm => vm.TeachTitle, view => view.btnTeachPos.Content)
                .DisposeWith(disposables);

            this.OneWayBind(ViewModel, vm => vm.NegativeKeyCodeVm.Title, view => view.txtNegTitle.Text)
                .DisposeWith(disposables);
            this.OneWayBind(ViewModel, vm => vm.NegativeKeyCodeVm.UserInput.Value, view => view.txtNegKey.Text, KeyCodeViewModelToViewConvert)
                .DisposeWith(disposables);
            this.OneWayBind(ViewModel, vm => vm.TeachTitle, view => view.btnTeachNeg.Content)
                .DisposeWith(disposables);
        });
    }

    /// <summary>
    /// Maps a key code to display text: a negative code means a key is being learned, zero means no
    /// key, the listed modifier codes share one label per modifier, and any other code is shown by
    /// its WPF Key name.
    /// </summary>
    public string KeyCodeViewModelToViewConvert(int code)
    {
        if (code < 0)
        {
            return "Learning...";
        }

        if (code == 0)
        {
            return "Unassigned";
        }

        return code switch
        {
            118 or 119 => "Ctrl",
            116 or 117 => "Shift",
            120 or 121 => "Alt",
            19 => "Page Up",
            20 => "Page Down",
            _ => ((Key)code).ToString()
        };
    }

    #region Event Handlers

    private void JogKeyEntryViewBase_PreviewKeyDown(object sender, KeyEventArgs e)
    {
        // Key presses are ignored unless a teach button armed learning, so normal typing in the
        // view is untouched.
        if (!this.learnPos_ && !this.learnNeg_)
        {
            return;
        }

        // Get pressed key
        int code = GetKeyCode(e);

        if (this.learnPos_)
        {
            this.ViewModel?.PositiveKeyCodeVm.SetValue(code);
        }

        if (this.learnNeg_)
        {
            this.ViewModel?.NegativeKeyCodeVm.SetValue(code);
        }

        // Both directions are disarmed after one key, so the next press is not captured again.
        this.learnPos_ = false;
        this.learnNeg_ = false;

        // Marking the event handled keeps the taught key from also reaching other controls.
        e.Handled = true;
    }

    private void JogKeyEntryViewBase_LostFocus(object sender, RoutedEventArgs e)
    {
        // Note: IsKeyboardFocusWithin is considered false in the GotFocus event!
        if (this.IsKeyboardFocusWithin)
        {
            // Focus only moved within this control, for example onto a teach button, so learning
            // stays armed.
            return;
        }

        if (this.learnPos_)
        {
            this.ResetPositiveKey();
        }

        if (this.learnNeg_)
        {
            this.ResetNegativeKey();
        }
    }

    private void btnTeachPos_Click(object sender, RoutedEventArgs e)
    {
        // Teach positive hotkey
        this.learnPos_ = true;
        // -1 puts the display into the Learning state until a key arrives or focus leaves the
        // control.
        this.ViewModel?.PositiveKeyCodeVm.SetValue(-1);

        // Focus is needed for PreviewKeyDown to reach this control; resetting the other direction
        // leaves only one direction learning.
        Keyboard.Focus(this);
        this.ResetNegativeKey();
    }

    private void btnTeachNeg_Click(object sender, RoutedEventArgs e)
    {
        // Teach negative hotkey
        this.learnNeg_ = true;
        this.ViewModel?.NegativeKeyCodeVm.SetValue(-1);

        Keyboard.Focus(this);
        this.ResetPositiveKey();
    }

    #endregion Event Handlers

    private void ResetPositiveKey()
    {
        this.learnPos_ = false;
        // Restores the code saved in the model, or -1 when there is no view model or model.
        this.ViewModel?.PositiveKeyCodeVm.SetValue(this.ViewModel?.Model?.PositiveKeyCode ?? -1);
    }

    private void ResetNegativeKey()
    {
        this.learnNeg_ = false;
        this.ViewModel?.NegativeKeyCodeVm.SetValue(this.ViewModel?.Model?.NegativeKeyCode ?? -1);
    }

    private static int GetKeyCode(KeyEventArgs e)
    {
        // While Alt is held, WPF reports Key.System and puts the real key in SystemKey.
        Key key = e.Key == Key.System ? e.SystemKey : e.Key;

        // IME keys are handled here
        if (key == Key.ImeProcessed)
        {
            key = e.ImeProcessedKey;
        }

        // Right-hand modifiers fold into their left counterparts, so either Ctrl key stores the
        // same code.
        return key switch
        {
            Key.RightCtrl => (int)Key.LeftCtrl,
            Key.RightShift => (int)Key.LeftShift,
            Key.RightAlt => (int)Key.LeftAlt,
            _ => (int)key
        };
    }
}
