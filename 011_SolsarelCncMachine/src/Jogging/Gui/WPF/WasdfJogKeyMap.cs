/*
 * Defines the default keyboard jog map: WasdfJogKeyMap hands its base a display name, two modifier
 * key codes, a positive/negative key pair per axis index and a list of command chords.
 * DefaultCommandKeyMapBuilder converts WPF Key values into int codes, so the map holds plain
 * integers, and generates digit chords for jog increment slots and work offset selection. A second
 * builder method yields Ctrl+O+letter chords that set a work offset per axis letter.
 */
using System.Collections.Generic;
using System.Linq;
using System.Windows.Input;
using Solsarel.Cnc.Machine;
using Solsarel.Cnc.Machine.Jogging;

namespace Solsarel.Cnc.Machine.Jogging.Gui.WPF
{
    public class WasdfJogKeyMap : KeyMap
    {
        /// <summary>
        /// The two ints before the list are LeftShift then LeftCtrl. D/A and W/S drive indices 0
        /// and 1, E/Q index 2; indices 3 and 5 are both given T/G, and indices 6 and 7 get no
        /// entry.
        /// </summary>
        public WasdfJogKeyMap()
            : base("WASDF Key Map", (int)Key.LeftShift, (int)Key.LeftCtrl, new List<JogKeyEntry>
            {
                new JogKeyEntry() { AxisIndex = 0, PositiveKeyCode = (int)Key.D, NegativeKeyCode = (int)Key.A},
                new JogKeyEntry() { AxisIndex = 1, PositiveKeyCode = (int)Key.W, NegativeKeyCode = (int)Key.S},
                new JogKeyEntry() { AxisIndex = 2, PositiveKeyCode = (int)Key.E, NegativeKeyCode = (int)Key.Q},
                new JogKeyEntry() { AxisIndex = 3, PositiveKeyCode = (int)Key.T, NegativeKeyCode = (int)Key.G},
                new JogKeyEntry() { AxisIndex = 4, PositiveKeyCode = (int)Key.R, NegativeKeyCode = (int)Key.F},
                new JogKeyEntry() { AxisIndex = 5, PositiveKeyCode = (int)Key.T, NegativeKeyCode = (int)Key.G},
                new JogKeyEntry() { AxisIndex = 8, PositiveKeyCode = (int)Key.Y, NegativeKeyCode = (int)Key.H},
            }, DefaultCommandKeyMapBuilder.BuildCommonCommandKeys())
        {
        }
    }

    internal static class DefaultCommandKeyMapBuilder
    {
        public static List<CommandKeyEntry> BuildCommonCommandKeys()
        {
            var entries = new List<CommandKeyEntry>
            {
                Command("jog.increment.continuous",                                Key.LeftCtrl,       Key.J, Key.D0),
            };

            // Gives Ctrl+J+1 through Ctrl+J+5 to increment slots 1 to 5.
            for (int index = 1; index <= 5; index++)
            {
                entries.Add(Command(MachineKeyCommandIds.JogIncrementSlot(index),  Key.LeftCtrl,       Key.J, DigitKey(index)));
            }

            // Starts at 1, so work coordinate index 0 gets no chord; with a length of 7, indices 1
            // to 6 map to Ctrl+O+1 through Ctrl+O+6. Any index above 9 would end in Key.None
            // through DigitKey.
            for (int index = 1; index < MachineStrings.WorkCoordinates.Length; index++)
            {
                entries.Add(Command(MachineKeyCommandIds.WorkOffsetSelect(index),  Key.LeftCtrl,       Key.O, DigitKey(index)));
            }

            return entries;
        }

        /// <summary>
        /// Shares the Ctrl+O prefix with work offset selection; the third key, a letter rather than
        /// a digit, tells the two apart.
        /// </summary>
        public static IEnumerable<CommandKeyEntry> BuildWorkOffsetAxisCommandKeys()
        {
            return new[]
            {
                Command(MachineKeyCommandIds.WorkOffsetSetAxis("X"),                 Key.LeftCtrl,       Key.O, Key.X),
                Command(MachineKeyCommandIds.WorkOffsetSetAxis("Y"),                 Key.LeftCtrl,       Key.O, Key.Y),
                Command(MachineKeyCommandIds.WorkOffsetSetAxis("Z"),                 Key.LeftCtrl,       Key.O, Key.Z),
                Command(MachineKeyCommandIds.WorkOffsetSetAxis("A"),                 Key.LeftCtrl,       Key.O, Key.A),
                Command(MachineKeyCommandIds.WorkOffsetSetAxis("B"),                 Key.LeftCtrl,       Key.O, Key.B),
                Command(MachineKeyCommandIds.WorkOffsetSetAxis("C"),                 Key.LeftCtrl,       Key.O, Key.C),
                Command(MachineKeyCommandIds.WorkOffsetSetAxis("U"),                 Key.LeftCtrl,       Key.O, Key.U),
                Command(MachineKeyCommandIds.WorkOffsetSetAxis("V"),                 Key.LeftCtrl,       Key.O, Key.V),
                Command(MachineKeyCommandIds.WorkOffsetSetAxis("W"),                 Key.LeftCtrl,       Key.O, Key.W),
            };
        }

        /// <summary>
        /// Keys are cast to their int codes in the order the caller gives them, so each chord lists
        /// the modifier, then the prefix, then the final key.
        /// </summary>
        private static CommandKeyEntry Command(string commandId, params Key[] keys)
        {
            return new CommandKeyEntry()
            {
                CommandId = commandId,
                Chord = new KeyChord(keys.Select(key => (int)key)),
            };
        }

        /// <summary>
        /// Maps 0 to 9 onto the top-row digit keys D0 to D9, not the numeric keypad; any other
        /// value yields Key.None.
        /// </summary>
        private static Key DigitKey(int value)
        {
            switch (value)
            {
                case 0: return Key.D0;
                case 1: return Key.D1;
                case 2: return Key.D2;
                case 3: return Key.D3;
                case 4: return Key.D4;
                case 5: return Key.D5;
                case 6: return Key.D6;
                case 7: return Key.D7;
                case 8: return Key.D8;
                case 9: return Key.D9;
                default: return Key.None;
            }
        }
    }
}
