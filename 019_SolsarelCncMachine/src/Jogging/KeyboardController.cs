/*
 * Turns raw key-down and key-up codes into axis jog commands, speed changes and chord-triggered
 * machine commands. Both key methods keep a set of held keys, from which the medium and high
 * modifier state is derived. A change in that state resends the feed to axes that are already
 * jogging. A bound key jogs its axis, and releasing it aborts the jog if this controller owns it.
 * Other keys are tried as command chords, and the results are published on CommandFeedback.
 * Setting Config rebuilds the axis list, and any active lock makes both key methods ignore input.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Reactive.Linq;
using System.Reactive.Subjects;
using Solsarel.Core;
using Solsarel.Core.Command;
using Solsarel.Core.Gui;
using Solsarel.Core.Reactive;
using ReactiveUI;
using Serilog;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;

namespace Solsarel.Cnc.Machine.Jogging;

public class KeyboardController : ReactiveObject, ICommandHandler<LockKeysCommand>, IDisposable
{
    private readonly IDisposable cleanup_;
    private readonly ISchedulerProvider schedulerProvider_;
    private readonly JogController jogController_;
    /// <summary>
    /// Keys currently held as this controller saw them; cleared on lock, UnlockAll and
    /// AbortAllJogging.
    /// </summary>
    private readonly HashSet<int> pressedKeyCodes_ = new();
    /// <summary>
    /// Stable keys of chords that already fired while held, so holding a chord runs its command
    /// once; an entry is removed when any of its keys is released.
    /// </summary>
    private readonly HashSet<string> activeCommandChords_ = new();
    private readonly IMachineKeyCommandRegistry commandRegistry_;
    private readonly Subject<KeyboardCommandFeedback> commandFeedback_ = new();
    /// <summary>
    /// Axes that have a jog key entry in the current map; rebuilt from Config.
    /// </summary>
    private List<KeyJogAxis> axes_;
    private bool disposed_;
    /// <summary>
    /// Last computed modifier state, compared with the held keys to detect a change.
    /// </summary>
    private bool mediumModifierActive_;
    private bool highModifierActive_;
    private KeyJogConfig config_;

    public KeyboardController(ISchedulerProvider schedulerProvider, JogController jogController, IMachineKeyCommandRegistry commandRegistry = null)
    {
        schedulerProvider_ = schedulerProvider ?? throw new ArgumentNullException(nameof(schedulerProvider));
        jogController_ = jogController ?? throw new ArgumentNullException(nameof(jogController));
        commandRegistry_ = commandRegistry;

        var cleanup = new System.Reactive.Disposables.CompositeDisposable();

        // Rebuilds axes_ whenever Config is set to a different value.
        cleanup.Add(this.WhenAnyValue(x => x.Config)
            .ObserveOn(schedulerProvider_.Immediate)
            .Subscribe(_ => BuildKeyJogAxisList()));

        BuildKeyJogAxisList();

        cleanup_ = cleanup;
    }

    public KeyJogConfig Config
    {
        get { return config_; }
        set { this.RaiseAndSetIfChanged(ref config_, value); }
    }

    /// <summary>
    /// Each distinct object that asked to lock keys; keys stay locked while at least one is
    /// present.
    /// </summary>
    private readonly List<object> keyLockers_ = new();

    public bool MachineKeysLocked
    {
        get { return keyLockers_.Count > 0; }
    }

    public bool JogKeysLocked
    {
        get { return MachineKeysLocked; }
    }

    public bool Enabled
    {
        get { return true; }
    }

    public IObservable<bool> EnabledObs
    {
        get { return System.Reactive.Linq.Observable.Return(true); }
    }

    public IObservable<KeyboardCommandFeedback> CommandFeedback
    {
        get { return commandFeedback_.AsObservable(); }
    }

    /// <summary>
    /// Drops every locker whatever its owner, and forgets held keys and modifier state.
    /// </summary>
    public void UnlockAll()
    {
        keyLockers_.Clear();
        ClearPressedKeyState();
    }

    public void Execute(LockKeysCommand lockCommand)
    {
        if (lockCommand?.LockingObject == null)
        {
            throw new ArgumentNullException(nameof(lockCommand));
        }

        // Lockers are matched by reference, so the same object locking twice is counted once.
        var existingLocking = keyLockers_.FirstOrDefault(x => ReferenceEquals(x, lockCommand.LockingObject));

        // A lock request from an existing locker, or an unlock from an unknown object, changes
        // nothing.
        if (existingLocking != null)
        {
            if (!lockCommand.LockKeys)
            {
                keyLockers_.Remove(existingLocking);
                Log_.Debug("Machine keys unlocked Locker={Locker} LockCount={LockCount}",
                    existingLocking.GetType().Name,
                    keyLockers_.Count);
            }
        }
        else if (lockCommand.LockKeys)
        {
            keyLockers_.Add(lockCommand.LockingObject);
            Log_.Debug("Machine keys locked Locker={Locker} LockCount={LockCount}",
                lockCommand.LockingObject.GetType().Name,
                keyLockers_.Count);
            // Locking stops every jog and forgets held keys, because key releases are ignored
            // while locked and would otherwise leave stale state.
            jogController_.AbortAllJogging();
            ClearPressedKeyState();
        }
    }

    public void AbortAllJogging()
    {
        jogController_.AbortAllJogging();
        ClearPressedKeyState();
    }

    private void BuildKeyJogAxisList()
    {
        axes_ = new List<KeyJogAxis>();

        if (Config?.KeyMap == null)
        {
            return;
        }

        // Only the first entry per axis index is used; an axis with no entry cannot be jogged from
        // the keyboard.
        foreach (var axis in jogController_.Axes.Items)
        {
            var keyEntry = Config.KeyMap.Keys.FirstOrDefault(x => x.AxisIndex == axis.AxisIndex);

            if (keyEntry != null)
            {
                axes_.Add(new KeyJogAxis(keyEntry, axis));
            }
        }
    }

    /// <summary>
    /// Returns true when the key was used by jogging, a modifier change or a command chord, and
    /// false when nothing used it, including while locked or with no map.
    /// </summary>
    public bool KeyPressed(int keycode)
    {
        if (Config?.KeyMap == null || MachineKeysLocked)
        {
            return false;
        }

        // Add returns false for auto-repeat of a held key, so the down event is logged only once,
        // while the jog command below is resent on every repeat.
        var keyWasPressed = pressedKeyCodes_.Add(keycode);
        // Modifiers are recomputed first so that a jog started by this key already uses the new
        // speed.
        var jogModifierStateChanged = UpdateKeyJogSpeedModifiers();
        KeyJogAxis matchingAxis = null;
        bool? matchingDirectionPositive = null;

        // The first axis bound to the key is remembered for logging even if disabled, while the
        // first enabled bound axis is the one that jogs; positive is checked before negative.
        foreach (var axis in axes_)
        {
            if (keycode == axis.JogKeyEntry.PositiveKeyCode)
            {
                matchingAxis = matchingAxis ?? axis;
                matchingDirectionPositive = matchingDirectionPositive ?? true;
            }
            else if (keycode == axis.JogKeyEntry.NegativeKeyCode)
            {
                matchingAxis = matchingAxis ?? axis;
                matchingDirectionPositive = matchingDirectionPositive ?? false;
            }

            if (!axis.AxisJogController.Enabled)
            {
                continue;
            }

            if (keycode == axis.JogKeyEntry.PositiveKeyCode)
            {
                if (keyWasPressed)
                {
                    Log_.Debug(
                        "Keyboard jog key down KeyCode={KeyCode} Axis={Axis} Direction={Direction} AxisEnabled={AxisEnabled} JogState={JogState} ActiveInput={ActiveInput} Action={Action}",
                        keycode,
                        axis.AxisJogController.AxisIndex,
                        "Positive",
                        axis.AxisJogController.Enabled,
                        axis.AxisJogController.JogState,
                        axis.AxisJogController.ActiveJogInput?.GetType().Name ?? "None",
                        "SendKeepalive");
                }
                axis.AxisJogController.Execute(new MachineAxisJogCommand(this, true, GetActiveJogFeed(axis), false));
                return true;
            }

            if (keycode == axis.JogKeyEntry.NegativeKeyCode)
            {
                if (keyWasPressed)
                {
                    Log_.Debug(
                        "Keyboard jog key down KeyCode={KeyCode} Axis={Axis} Direction={Direction} AxisEnabled={AxisEnabled} JogState={JogState} ActiveInput={ActiveInput} Action={Action}",
                        keycode,
                        axis.AxisJogController.AxisIndex,
                        "Negative",
                        axis.AxisJogController.Enabled,
                        axis.AxisJogController.JogState,
                        axis.AxisJogController.ActiveJogInput?.GetType().Name ?? "None",
                        "SendKeepalive");
                }
                axis.AxisJogController.Execute(new MachineAxisJogCommand(this, false, GetActiveJogFeed(axis), false));
                return true;
            }
        }

        // Reached only when the key is bound but no matching axis is enabled; it still counts as
        // handled so it is not tried as a command chord.
        if (matchingAxis != null && keyWasPressed)
        {
            Log_.Debug(
                "Keyboard jog key down KeyCode={KeyCode} Axis={Axis} Direction={Direction} AxisEnabled={AxisEnabled} JogState={JogState} ActiveInput={ActiveInput} Action={Action}",
                keycode,
                matchingAxis.AxisJogController.AxisIndex,
                matchingDirectionPositive == true ? "Positive" : "Negative",
                matchingAxis.AxisJogController.Enabled,
                matchingAxis.AxisJogController.JogState,
                matchingAxis.AxisJogController.ActiveJogInput?.GetType().Name ?? "None",
                "NotSent");
        }

        if (matchingAxis != null)
        {
            return true;
        }

        // A modifier press is handled here and never reaches the command chord check, even if the
        // same keys form a command binding.
        if (jogModifierStateChanged)
        {
            return true;
        }

        return TryExecuteCommandChord();
    }

    /// <summary>
    /// Returns true for any bound jog key or modifier change, even when no jog was aborted.
    /// </summary>
    public bool KeyReleased(int keycode)
    {
        if (Config?.KeyMap == null || MachineKeysLocked)
        {
            return false;
        }

        // Remove returns false if the key was not tracked, for example when state was cleared
        // while it was held.
        var keyWasPressed = pressedKeyCodes_.Remove(keycode);
        // Forgets fired chords that lost a key, so pressing the chord again fires it once more.
        UpdateActiveCommandChords();
        var jogModifierStateChanged = UpdateKeyJogSpeedModifiers();
        KeyJogAxis matchingAxis = axes_.FirstOrDefault(axis =>
            keycode == axis.JogKeyEntry.PositiveKeyCode || keycode == axis.JogKeyEntry.NegativeKeyCode);

        for (var axisIndex = 0; axisIndex < axes_.Count; axisIndex++)
        {
            var axis = axes_[axisIndex];

            // Only jogs started by this controller are aborted; a jog owned by another input is
            // left running.
            if (axis.AxisJogController.ActiveJogInput != this)
            {
                continue;
            }

            // A key aborts only a jog in its own direction, so releasing the positive key does not
            // stop a negative jog started later by the other key.
            if (
                (keycode == axis.JogKeyEntry.PositiveKeyCode && axis.AxisJogController.JogState == AxisJogState.Positive) ||
                (keycode == axis.JogKeyEntry.NegativeKeyCode && axis.AxisJogController.JogState == AxisJogState.Negative)
            )
            {
                Log_.Debug(
                    "Keyboard jog key up KeyCode={KeyCode} WasPressed={WasPressed} Axis={Axis} AxisEnabled={AxisEnabled} JogState={JogState} ActiveInput={ActiveInput} Action={Action} Handled={Handled}",
                    keycode,
                    keyWasPressed,
                    axis.AxisJogController.AxisIndex,
                    axis.AxisJogController.Enabled,
                    axis.AxisJogController.JogState,
                    axis.AxisJogController.ActiveJogInput?.GetType().Name ?? "None",
                    "AbortJog",
                    true);
                axis.AxisJogController.AbortJog();
                return true;
            }
        }

        if (matchingAxis != null)
        {
            Log_.Debug(
                "Keyboard jog key up KeyCode={KeyCode} WasPressed={WasPressed} Axis={Axis} AxisEnabled={AxisEnabled} JogState={JogState} ActiveInput={ActiveInput} Action={Action} Handled={Handled}",
                keycode,
                keyWasPressed,
                matchingAxis.AxisJogController.AxisIndex,
                matchingAxis.AxisJogController.Enabled,
                matchingAxis.AxisJogController.JogState,
                matchingAxis.AxisJogController.ActiveJogInput?.GetType().Name ?? "None",
                "NotAborted",
                true);
        }

        return matchingAxis != null || jogModifierStateChanged;
    }

    /// <summary>
    /// Matches command bindings against the held keys; returns true once a binding matches, whether
    /// or not its command ran.
    /// </summary>
    private bool TryExecuteCommandChord()
    {
        // No chord command runs while an axis owned by this controller is jogging positive or
        // negative.
        if (commandRegistry_ == null || IsKeyboardJogActive())
        {
            return false;
        }

        // The first binding whose keys are all held wins; extra held keys do not prevent a match.
        foreach (var commandKey in Config.KeyMap.CommandKeys ?? Enumerable.Empty<CommandKeyEntry>())
        {
            if (commandKey?.Chord == null || commandKey.Chord.IsEmpty ||
                string.IsNullOrWhiteSpace(commandKey.CommandId) ||
                !commandKey.Chord.KeyCodes.All(k => pressedKeyCodes_.Contains(k)))
            {
                continue;
            }

            var chordKey = commandKey.Chord.GetStableKey();
            // The chord already fired and is still held, so the key is reported as handled without
            // running the command again.
            if (activeCommandChords_.Contains(chordKey))
            {
                return true;
            }

            // The chord is marked as fired before the checks below, so a blocked or failed attempt
            // also waits until a key is released.
            activeCommandChords_.Add(chordKey);
            var command = commandRegistry_.GetCommand(commandKey.CommandId);

            if (command == null)
            {
                Log_.Warning("Keyboard command chord matched an unknown command id {CommandId}.", commandKey.CommandId);
                PublishCommandFeedback(commandKey.Chord, commandKey.CommandId, commandKey.CommandId, "Blocked: unknown command", KeyboardCommandFeedbackKind.Blocked);
                return true;
            }

            var feedbackText = command.FeedbackText;

            // A command that needs a protected chord refuses bindings with fewer than two keys.
            if (command.RequiresProtectedChord && !commandKey.Chord.IsProtected)
            {
                Log_.Warning("Keyboard command {CommandId} was blocked because its binding is not protected.", command.Id);
                PublishCommandFeedback(commandKey.Chord, command.Id, feedbackText, "Blocked: protected chord required", KeyboardCommandFeedbackKind.Blocked);
                return true;
            }

            if (!command.Enabled)
            {
                Log_.Information("Keyboard command {CommandId} blocked. Reason={BlockedReason}", command.Id, command.DisabledReason);
                PublishCommandFeedback(commandKey.Chord, command.Id, feedbackText, "Blocked: " + command.DisabledReason, KeyboardCommandFeedbackKind.Blocked);
                return true;
            }

            if (command.Execute == null)
            {
                Log_.Warning("Keyboard command {CommandId} has no runtime handler.", command.Id);
                PublishCommandFeedback(commandKey.Chord, command.Id, feedbackText, "Blocked: no runtime handler", KeyboardCommandFeedbackKind.Blocked);
                return true;
            }

            // Exceptions from the command are logged and published as Failed instead of being
            // passed on to the key handler.
            try
            {
                command.Execute();
                Log_.Information("Keyboard command {CommandId} executed.", command.Id);
                PublishCommandFeedback(commandKey.Chord, command.Id, feedbackText, "Done", KeyboardCommandFeedbackKind.Executed);
            }
            catch (Exception ex)
            {
                Log_.Error(ex, "Keyboard command {CommandId} failed.", command.Id);
                PublishCommandFeedback(commandKey.Chord, command.Id, feedbackText, "Failed: " + ex.Message, KeyboardCommandFeedbackKind.Failed);
            }

            return true;
        }

        return false;
    }

    private void PublishCommandFeedback(KeyChord chord, string commandId, string actionText, string resultText, KeyboardCommandFeedbackKind kind)
    {
        commandFeedback_.OnNext(new KeyboardCommandFeedback(chord, commandId, actionText, resultText, kind));
    }

    private void UpdateActiveCommandChords()
    {
        // Parses each stable key back into codes and keeps it only while all of them are held.
        // Example: with "17+65" stored, releasing 65 removes the entry.
        activeCommandChords_.RemoveWhere(chordKey =>
            !chordKey.Split(new[] { '+' }, StringSplitOptions.RemoveEmptyEntries)
                .Select(k => int.TryParse(k, out var value) ? value : 0)
                .Where(k => k > 0)
                .All(k => pressedKeyCodes_.Contains(k)));
    }

    private bool IsKeyboardJogActive()
    {
        // Counts only axes this controller owns that are jogging positive or negative.
        return axes_ != null && axes_.Any(axis =>
            axis.AxisJogController.ActiveJogInput == this &&
            CanUpdateJogFeed(axis));
    }

    private void ClearPressedKeyState()
    {
        pressedKeyCodes_.Clear();
        activeCommandChords_.Clear();
        mediumModifierActive_ = false;
        highModifierActive_ = false;
    }

    /// <summary>
    /// High wins over medium when both are active. Example: a MediumJogFeedPercentage of 0.5 and a
    /// MaxJogVelocity of 2000 give a feed of 1000.
    /// </summary>
    private double GetActiveJogFeed(KeyJogAxis axis)
    {
        if (highModifierActive_)
        {
            return Config.HighJogFeedPercentage * axis.AxisJogController.MaxJogVelocity;
        }

        if (mediumModifierActive_)
        {
            return Config.MediumJogFeedPercentage * axis.AxisJogController.MaxJogVelocity;
        }

        return Config.LowJogFeedPercentage * axis.AxisJogController.MaxJogVelocity;
    }

    private static bool CanUpdateJogFeed(KeyJogAxis axis)
    {
        return axis.AxisJogController.JogState == AxisJogState.Positive ||
               axis.AxisJogController.JogState == AxisJogState.Negative;
    }

    /// <summary>
    /// Returns true only when a modifier flag changed. Each axis in axes_ that is jogging, whatever
    /// input started it, then gets a new jog command in its current direction with the new feed.
    /// </summary>
    private bool UpdateKeyJogSpeedModifiers()
    {
        if (config_?.KeyMap == null)
        {
            return false;
        }

        // With medium [17] and high [16, 17], holding both keys sets both flags, and high takes
        // precedence in GetActiveJogFeed.
        var mediumModifierActive = ChordIsPressed(config_.KeyMap.MediumSpeedModifierChord);
        var highModifierActive = ChordIsPressed(config_.KeyMap.HighSpeedModifierChord);

        if (mediumModifierActive_ == mediumModifierActive && highModifierActive_ == highModifierActive)
        {
            return false;
        }

        mediumModifierActive_ = mediumModifierActive;
        highModifierActive_ = highModifierActive;

        var resentAxisCount = 0;

        foreach (var axis in axes_)
        {
            if (!CanUpdateJogFeed(axis))
            {
                continue;
            }

            resentAxisCount++;
            axis.AxisJogController.Execute(new MachineAxisJogCommand(
                this,
                axis.AxisJogController.JogState == AxisJogState.Positive,
                GetActiveJogFeed(axis),
                false));
        }

        Log_.Debug("Key jog speed modifiers changed Medium={Medium} High={High} ResentAxes={ResentAxes}",
            mediumModifierActive_,
            highModifierActive_,
            resentAxisCount);

        return true;
    }

    private bool ChordIsPressed(KeyChord chord)
    {
        // Null and empty chords never count as pressed, so a map without modifiers always jogs at
        // low speed.
        return chord != null && !chord.IsEmpty && chord.KeyCodes.All(k => pressedKeyCodes_.Contains(k));
    }

    public void Dispose()
    {
        Dispose(true);
        GC.SuppressFinalize(this);
    }

    /// <summary>
    /// Runs once; later calls do nothing. Disposing stops the Config subscription and disposes the
    /// feedback subject.
    /// </summary>
    protected virtual void Dispose(bool disposing)
    {
        if (!disposed_)
        {
            if (disposing)
            {
                cleanup_.Dispose();
                commandFeedback_.Dispose();
            }

            disposed_ = true;
        }
    }

    private static readonly ILogger Log_ = Log.ForContext<KeyboardController>();
}
