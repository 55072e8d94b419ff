/*
 * Defines a fixed keyboard jog map that gives each axis index one positive and one negative key
 * code, plus a command key list built from two default sets.
 */
using System.Collections.Generic;

namespace Solsarel.Cnc.Machine.Jogging.Gui.WPF
{
    public class ArrowJogKeyMap : KeyMap
    {
        /// <summary>
        /// The name, the codes 116 and 118 (which IntToKeyConverter displays as Shift and Ctrl) and
        /// the axis table all go straight to the KeyMap base constructor. In the table, U takes
        /// axis index 8, so indices 6 and 7 get no keys from this map.
        /// </summary>
        public ArrowJogKeyMap() : base(
             "Arrow Key Map",
             116, 118,
             new List<JogKeyEntry> 
             {
                 new JogKeyEntry {   // X axis
                     AxisIndex = 0, PositiveKeyCode = 25, NegativeKeyCode = 23 },
                 new JogKeyEntry {   // Y axis
                     AxisIndex = 1, PositiveKeyCode = 24, NegativeKeyCode = 26 },
                 new JogKeyEntry {   // Z axis
                     AxisIndex = 2, PositiveKeyCode = 19, NegativeKeyCode = 20 },
                 new JogKeyEntry {   // A axis
                     AxisIndex = 3, PositiveKeyCode = 22, NegativeKeyCode = 21 },
                 new JogKeyEntry {   // B axis
                     AxisIndex = 4, PositiveKeyCode = 31, NegativeKeyCode = 32 },
                 new JogKeyEntry { //C axis
                     AxisIndex = 5, PositiveKeyCode = 81, NegativeKeyCode = 78 },
                 new JogKeyEntry { //U axis
                     AxisIndex = 8, PositiveKeyCode = 82, NegativeKeyCode = 79 },
             },
             BuildCommandKeys())
        { }

        private static List<CommandKeyEntry> BuildCommandKeys()
        {
            // Common command keys come first and work-offset axis keys are appended after them, so
            // the returned list keeps that order.
            var commands = DefaultCommandKeyMapBuilder.BuildCommonCommandKeys();
            commands.AddRange(DefaultCommandKeyMapBuilder.BuildWorkOffsetAxisCommandKeys());
            return commands;
        }
    }
}
