/*
 * Models an on-screen keyboard that mirrors which keys are held and shows, in two observable
 * strings, the chord they form and the action the active key map would take. Key codes come in
 * through KeyPressed, KeyReleased or Clear and land in one shared set. Each of those calls then
 * repaints every key's IsPressed flag and recomputes both strings. BuildKeyboard lays out three
 * blocks of rows once, in the constructor. SetResolver supplies the key map and command registry
 * later, and until then any held key reads as having no active key map.
 */
using ReactiveUI;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Windows.Input;
using Solsarel.Cnc.Machine;
using Solsarel.Cnc.Machine.Jogging;

namespace Solsarel.Mint.Settings.Gui
{
    public class InputBindingKeyboardPreviewVm : ReactiveObject
    {
        /// <summary>
        /// Currently held codes. Because this is a set, repeated key-down events for a held key add
        /// nothing, and releasing a key that was never recorded changes nothing.
        /// </summary>
        private readonly HashSet<int> pressedKeyCodes_ = new HashSet<int>();
        private string resolvedChord_ = "None";
        private string resolvedAction_ = "No input";
        /// <summary>
        /// Supplied by SetResolver; while null, ResolveAction reports that there is no active key
        /// map.
        /// </summary>
        private KeyJogConfig inputConfig_;
        /// <summary>
        /// Optional; when null, commands are shown by their id and none is filtered out for needing
        /// a protected chord.
        /// </summary>
        private IMachineKeyCommandRegistry commandRegistry_;

        /// <summary>
        /// Three layout blocks filled once by BuildKeyboard; UpdatePressedKeys walks all three
        /// together through AllRows.
        /// </summary>
        public List<InputBindingKeyboardRowVm> MainRows { get; } = new List<InputBindingKeyboardRowVm>();
        public List<InputBindingKeyboardRowVm> NavigationRows { get; } = new List<InputBindingKeyboardRowVm>();
        public List<InputBindingKeyboardRowVm> NumpadRows { get; } = new List<InputBindingKeyboardRowVm>();

        public string ResolvedChord
        {
            get => resolvedChord_;
            private set => this.RaiseAndSetIfChanged(ref resolvedChord_, value);
        }

        public string ResolvedAction
        {
            get => resolvedAction_;
            private set => this.RaiseAndSetIfChanged(ref resolvedAction_, value);
        }

        /// <summary>
        /// Builds the layout and fills both display strings for the empty state, before any
        /// resolver exists.
        /// </summary>
        public InputBindingKeyboardPreviewVm()
        {
            BuildKeyboard();
            UpdateResolvedDisplay();
        }

        /// <summary>
        /// Swaps the key map and registry used for lookup and re-resolves the keys already held
        /// against them, so the action text follows an edited map without a new key event.
        /// </summary>
        public void SetResolver(KeyJogConfig inputConfig, IMachineKeyCommandRegistry commandRegistry)
        {
            inputConfig_ = inputConfig;
            commandRegistry_ = commandRegistry;
            UpdateResolvedDisplay();
        }

        /// <summary>
        /// Expects a code already passed through NormalizeKeyCode, since the layout stores only
        /// left-hand modifier codes and a right-hand code would match no key.
        /// </summary>
        public void KeyPressed(int keyCode)
        {
            // Zero and negative codes are dropped, which also keeps the gap keys' code 0 out of
            // the set so gaps never light.
            if (keyCode <= 0)
                return;

            pressedKeyCodes_.Add(keyCode);
            UpdatePressedKeys();
            UpdateResolvedDisplay();
        }

        public void KeyReleased(int keyCode)
        {
            if (keyCode <= 0)
                return;

            pressedKeyCodes_.Remove(keyCode);
            UpdatePressedKeys();
            UpdateResolvedDisplay();
        }

        /// <summary>
        /// Empties the set, unlighting every key and returning the strings to "None" and "No
        /// input".
        /// </summary>
        public void Clear()
        {
            pressedKeyCodes_.Clear();
            UpdatePressedKeys();
            UpdateResolvedDisplay();
        }

        /// <summary>
        /// Sets the flag on every key, gaps and duplicates included; keys sharing a code, such as
        /// the two Shift keys or the three Enter keys, light and clear together.
        /// </summary>
        private void UpdatePressedKeys()
        {
            foreach (var key in AllRows().SelectMany(x => x.Keys))
                key.IsPressed = pressedKeyCodes_.Contains(key.KeyCode);
        }

        private void UpdateResolvedDisplay()
        {
            // Modifiers sort first in Ctrl, Shift, Alt order and other keys after them by code, so
            // holding A, Shift and Ctrl in any order reads "Ctrl + Shift + A".
            ResolvedChord = pressedKeyCodes_.Count == 0
                ? "None"
                : string.Join(" + ", pressedKeyCodes_.OrderBy(GetChordSortOrder).Select(GetKeyLabel));
            ResolvedAction = ResolveAction();
        }

        /// <summary>
        /// Picks one answer by priority: no keys held, no key map, jog moves, the first fully held
        /// command chord, a held speed modifier alone, then nothing mapped.
        /// </summary>
        private string ResolveAction()
        {
            var keyMap = inputConfig_?.KeyMap;
            // Checked before the key map, so a missing map still shows "No input" while nothing is
            // held.
            if (pressedKeyCodes_.Count == 0)
                return "No input";

            if (keyMap is null)
                return "No active key map";

            var jogActions = new List<string>();
            // Both speed chords are tested independently; if both are held High wins, and with
            // neither held the speed reads Low.
            var mediumModifier = ChordIsPressed(keyMap.MediumSpeedModifierChord);
            var highModifier = ChordIsPressed(keyMap.HighSpeedModifierChord);
            var speedText = highModifier ? "High" : mediumModifier ? "Medium" : "Low";
            // Every entry is checked in both directions, so several held jog keys, or both
            // directions of one axis, are all listed and joined by commas; a null key list counts
            // as empty.
            foreach (var key in keyMap.Keys ?? Enumerable.Empty<JogKeyEntry>())
            {
                var axisName = GetAxisName(key.AxisIndex);
                if (pressedKeyCodes_.Contains(key.PositiveKeyCode))
                    jogActions.Add($"Jog {axisName}+ ({speedText})");
                if (pressedKeyCodes_.Contains(key.NegativeKeyCode))
                    jogActions.Add($"Jog {axisName}- ({speedText})");
            }

            // Any jog match returns here, so a command chord that shares a key with a held jog key
            // is not reported.
            if (jogActions.Count > 0)
                return string.Join(", ", jogActions);

            foreach (var command in keyMap.CommandKeys ?? Enumerable.Empty<CommandKeyEntry>())
            {
                // Null entries and chords, and chords reporting IsEmpty, never match.
                if (command?.Chord is null)
                    continue;

                if (command.Chord.IsEmpty)
                    continue;

                // This is a subset test, so extra held keys do not block a match, and the first
                // entry in list order wins. For example, with both Ctrl+S and S mapped and Ctrl+S
                // held, whichever entry is listed first is shown.
                if (command.Chord.KeyCodes.All(k => pressedKeyCodes_.Contains(k)))
                {
                    var descriptor = commandRegistry_?.GetCommand(command.CommandId);
                    // A command whose descriptor requires a protected chord is passed over when
                    // its chord is not protected, letting a later entry match. With no registry or
                    // no descriptor, nothing is filtered.
                    if (descriptor?.RequiresProtectedChord == true && !command.Chord.IsProtected)
                        continue;

                    // Falls back from the registry's display name to the raw command id, then to
                    // the word "Command".
                    return descriptor?.DisplayName ?? command.CommandId ?? "Command";
                }
            }

            // Reached only when the held keys match no jog key or command, as when just a speed
            // chord is held.
            if (highModifier)
                return "High feed modifier";

            if (mediumModifier)
                return "Medium feed modifier";

            return "No mapped action";
        }

        /// <summary>
        /// A null or empty chord counts as not held, so a map without speed chords resolves every
        /// jog to Low.
        /// </summary>
        private bool ChordIsPressed(KeyChord chord)
        {
            return chord != null
                && !chord.IsEmpty
                && chord.KeyCodes.All(k => pressedKeyCodes_.Contains(k));
        }

        private static int GetChordSortOrder(int keyCode)
        {
            switch ((Key)keyCode)
            {
                case Key.LeftCtrl:
                case Key.RightCtrl:
                    return 0;
                case Key.LeftShift:
                case Key.RightShift:
                    return 1;
                case Key.LeftAlt:
                case Key.RightAlt:
                    return 2;
                default:
                    // Offsetting by 1000 keeps every non-modifier after the three modifier ranks
                    // while preserving their relative code order.
                    return 1000 + keyCode;
            }
        }

        /// <summary>
        /// Out-of-range indices fall back to a numbered label, so an index of -1 reads "Axis -1".
        /// </summary>
        private static string GetAxisName(int axisIndex)
        {
            return axisIndex >= 0 && axisIndex < MachineStrings.AxisNames.Length
                ? MachineStrings.AxisNames[axisIndex]
                : $"Axis {axisIndex}";
        }

        private void BuildKeyboard()
        {
            // Gap() entries insert narrow 18-wide spacers between the function-key groups; keys
            // default to width 42.
            MainRows.Add(new InputBindingKeyboardRowVm(new[]
            {
                KeyVm("Esc", Key.Escape),
                Gap(),
                KeyVm("F1", Key.F1), KeyVm("F2", Key.F2), KeyVm("F3", Key.F3), KeyVm("F4", Key.F4),
                Gap(),
                KeyVm("F5", Key.F5), KeyVm("F6", Key.F6), KeyVm("F7", Key.F7), KeyVm("F8", Key.F8),
                Gap(),
                KeyVm("F9", Key.F9), KeyVm("F10", Key.F10), KeyVm("F11", Key.F11), KeyVm("F12", Key.F12)
            }));

            // The optional third argument widens a key beyond the default 42, as for Backspace at
            // 86.
            MainRows.Add(new InputBindingKeyboardRowVm(new[]
            {
                KeyVm("`", Key.Oem3), KeyVm("1", Key.D1), KeyVm("2", Key.D2), KeyVm("3", Key.D3), KeyVm("4", Key.D4), KeyVm("5", Key.D5),
                KeyVm("6", Key.D6), KeyVm("7", Key.D7), KeyVm("8", Key.D8), KeyVm("9", Key.D9), KeyVm("0", Key.D0),
                KeyVm("-", Key.OemMinus), KeyVm("=", Key.OemPlus), KeyVm("Backspace", Key.Back, 86)
            }));

            MainRows.Add(new InputBindingKeyboardRowVm(new[]
            {
                KeyVm("Tab", Key.Tab, 64), KeyVm("Q", Key.Q), KeyVm("W", Key.W), KeyVm("E", Key.E), KeyVm("R", Key.R),
                KeyVm("T", Key.T), KeyVm("Y", Key.Y), KeyVm("U", Key.U), KeyVm("I", Key.I), KeyVm("O", Key.O), KeyVm("P", Key.P),
                KeyVm("[", Key.Oem4), KeyVm("]", Key.Oem6), KeyVm("\\", Key.Oem5, 64)
            }));

            MainRows.Add(new InputBindingKeyboardRowVm(new[]
            {
                KeyVm("Caps", Key.Capital, 76), KeyVm("A", Key.A), KeyVm("S", Key.S), KeyVm("D", Key.D), KeyVm("F", Key.F),
                KeyVm("G", Key.G), KeyVm("H", Key.H), KeyVm("J", Key.J), KeyVm("K", Key.K), KeyVm("L", Key.L),
                KeyVm(";", Key.Oem1), KeyVm("'", Key.Oem7), KeyVm("Enter", Key.Return, 94)
            }));

            // Both Shift keys store the left code, matching NormalizeKeyCode, so either physical
            // Shift lights both.
            MainRows.Add(new InputBindingKeyboardRowVm(new[]
            {
                KeyVm("Shift", Key.LeftShift, 96), KeyVm("Z", Key.Z), KeyVm("X", Key.X), KeyVm("C", Key.C), KeyVm("V", Key.V),
                KeyVm("B", Key.B), KeyVm("N", Key.N), KeyVm("M", Key.M), KeyVm(",", Key.OemComma), KeyVm(".", Key.OemPeriod),
                KeyVm("/", Key.Oem2), KeyVm("Shift", Key.LeftShift, 118)
            }));

            // Ctrl and Alt likewise appear twice with the left codes, and a trailing Gap() pads
            // the end of the row.
            MainRows.Add(new InputBindingKeyboardRowVm(new[]
            {
                KeyVm("Ctrl", Key.LeftCtrl, 64), KeyVm("Win", Key.LWin), KeyVm("Alt", Key.LeftAlt, 64), KeyVm("Space", Key.Space, 260),
                KeyVm("Alt", Key.LeftAlt, 64), KeyVm("Menu", Key.Apps, 64), KeyVm("Ctrl", Key.LeftCtrl, 64), Gap()
            }));

            // All-gap rows pad the navigation block to six rows, the same count as MainRows, and
            // equal 42-wide gaps flank the Up key.
            NavigationRows.Add(new InputBindingKeyboardRowVm(new[] { Gap(42), Gap(42), Gap(42) }));
            NavigationRows.Add(new InputBindingKeyboardRowVm(new[] { KeyVm("Ins", Key.Insert), KeyVm("Home", Key.Home), KeyVm("Pg Up", Key.Prior) }));
            NavigationRows.Add(new InputBindingKeyboardRowVm(new[] { KeyVm("Del", Key.Delete), KeyVm("End", Key.End), KeyVm("Pg Dn", Key.Next) }));
            NavigationRows.Add(new InputBindingKeyboardRowVm(new[] { Gap(42), Gap(42), Gap(42) }));
            NavigationRows.Add(new InputBindingKeyboardRowVm(new[] { Gap(42), KeyVm("Up", Key.Up), Gap(42) }));
            NavigationRows.Add(new InputBindingKeyboardRowVm(new[] { KeyVm("Left", Key.Left), KeyVm("Down", Key.Down), KeyVm("Right", Key.Right) }));

            // The numpad's top row is blank. Add and Return each appear on two rows, and Return is
            // also the main Enter key, so all three Enter cells light together.
            NumpadRows.Add(new InputBindingKeyboardRowVm(new[] { Gap(42), Gap(42), Gap(42), Gap(42) }));
            NumpadRows.Add(new InputBindingKeyboardRowVm(new[] { KeyVm("Num", Key.NumLock), KeyVm("/", Key.Divide), KeyVm("*", Key.Multiply), KeyVm("-", Key.Subtract) }));
            NumpadRows.Add(new InputBindingKeyboardRowVm(new[] { KeyVm("7", Key.NumPad7), KeyVm("8", Key.NumPad8), KeyVm("9", Key.NumPad9), KeyVm("+", Key.Add) }));
            NumpadRows.Add(new InputBindingKeyboardRowVm(new[] { KeyVm("4", Key.NumPad4), KeyVm("5", Key.NumPad5), KeyVm("6", Key.NumPad6), KeyVm("+", Key.Add) }));
            NumpadRows.Add(new InputBindingKeyboardRowVm(new[] { KeyVm("1", Key.NumPad1), KeyVm("2", Key.NumPad2), KeyVm("3", Key.NumPad3), KeyVm("Enter", Key.Return) }));
            NumpadRows.Add(new InputBindingKeyboardRowVm(new[] { KeyVm("0", Key.NumPad0, 88), KeyVm(".", Key.Decimal), KeyVm("Enter", Key.Return) }));
        }

        /// <summary>
        /// Normalizes at build time so the stored codes agree with what KeyPressed receives after
        /// normalization.
        /// </summary>
        private static InputBindingKeyboardKeyVm KeyVm(string label, Key key, double width = 42)
        {
            return new InputBindingKeyboardKeyVm(label, NormalizeKeyCode((int)key), width);
        }

        private IEnumerable<InputBindingKeyboardRowVm> AllRows()
        {
            return MainRows.Concat(NavigationRows).Concat(NumpadRows);
        }

        /// <summary>
        /// Placeholder cell with no label and code 0; IsGap lets the view tell it apart from a key.
        /// </summary>
        private static InputBindingKeyboardKeyVm Gap(double width = 18)
        {
            return new InputBindingKeyboardKeyVm(string.Empty, 0, width) { IsGap = true };
        }

        /// <summary>
        /// Folds right-hand Ctrl, Shift and Alt onto their left codes so both sides count as one
        /// chord key; every other code passes through unchanged.
        /// </summary>
        public static int NormalizeKeyCode(int keyCode)
        {
            switch ((Key)keyCode)
            {
                case Key.RightCtrl:
                    return (int)Key.LeftCtrl;
                case Key.RightShift:
                    return (int)Key.LeftShift;
                case Key.RightAlt:
                    return (int)Key.LeftAlt;
                default:
                    return keyCode;
            }
        }

        /// <summary>
        /// Turns a code into chord text: modifiers by plain name, page keys spelled out,
        /// punctuation by its character, numpad keys with a "Num" prefix, and anything else by its
        /// enum name.
        /// </summary>
        public static string GetKeyLabel(int keyCode)
        {
            switch ((Key)keyCode)
            {
                case Key.LeftCtrl:
                case Key.RightCtrl:
                    return "Ctrl";
                case Key.LeftShift:
                case Key.RightShift:
                    return "Shift";
                case Key.LeftAlt:
                case Key.RightAlt:
                    return "Alt";
                case Key.Prior:
                    return "Page Up";
                case Key.Next:
                    return "Page Down";
                case Key.Oem3:
                    return "`";
                case Key.OemMinus:
                    return "-";
                case Key.OemPlus:
                    return "=";
                case Key.Oem4:
                    return "[";
                case Key.Oem6:
                    return "]";
                case Key.Oem5:
                    return "\\";
                case Key.Oem1:
                    return ";";
                case Key.Oem7:
                    return "'";
                case Key.OemComma:
                    return ",";
                case Key.OemPeriod:
                    return ".";
                case Key.Oem2:
                    return "/";
                case Key.Divide:
                    return "Num /";
                case Key.Multiply:
                    return "Num *";
                case Key.Subtract:
                    return "Num -";
                case Key.Add:
                    return "Num +";
                case Key.Decimal:
                    return "Num .";
                default:
                    var key = (Key)keyCode;
                    // NumPad0 to NumPad9 are consecutive enum values, so the offset from NumPad0
                    // is the digit: NumPad7 gives "Num 7".
                    if (key >= Key.NumPad0 && key <= Key.NumPad9)
                        return $"Num {keyCode - (int)Key.NumPad0}";

                    // Letters and named keys fall through to the enum name, for example "F5" or
                    // "Home".
                    return key.ToString();
            }
        }
    }

    /// <summary>
    /// One visual row; its key list is copied once at construction.
    /// </summary>
    public class InputBindingKeyboardRowVm
    {
        public List<InputBindingKeyboardKeyVm> Keys { get; }

        public InputBindingKeyboardRowVm(IEnumerable<InputBindingKeyboardKeyVm> keys)
        {
            Keys = keys.ToList();
        }
    }

    /// <summary>
    /// One cell of the layout. Only IsPressed raises change notifications; IsGap is settable so
    /// that Gap can mark a cell through an initializer.
    /// </summary>
    public class InputBindingKeyboardKeyVm : ReactiveObject
    {
        private bool isPressed_;

        public string Label { get; }
        public int KeyCode { get; }
        public double Width { get; }
        public bool IsGap { get; set; }

        public bool IsPressed
        {
            get => isPressed_;
            set => this.RaiseAndSetIfChanged(ref isPressed_, value);
        }

        public InputBindingKeyboardKeyVm(string label, int keyCode, double width)
        {
            Label = label;
            KeyCode = keyCode;
            Width = width;
        }
    }
}
