/*
 * Checks a KeyMap for conflicting or incomplete key assignments and returns each problem as a
 * message instead of throwing. Validate runs the jog-key checks first and the command-key checks
 * second, and both append to one shared issue list, so messages come out in that order. Jog keys
 * and feed chords are checked against each other. Each command chord is then checked against the
 * registry's command definition, the jog keys, the feed chords and the command chords seen before
 * it. Key codes of zero or below count as unassigned in the jog-key handling.
 */
using Solsarel.Cnc.Machine.Jogging;
using System;
using System.Collections.Generic;
using System.Linq;

namespace Solsarel.Cnc.Machine.Jogging
{
    public class KeyMapValidationIssue
    {
        public string Message { get; }

        public KeyMapValidationIssue(string message)
        {
            Message = message;
        }

        public override string ToString() => Message;
    }

    public static class KeyMapValidationService
    {
        public static IReadOnlyList<KeyMapValidationIssue> Validate(
            KeyMap keyMap,
            IMachineKeyCommandRegistry registry)
        {
            var issues = new List<KeyMapValidationIssue>();
            // A null map yields one issue and skips all other checks; an empty list means the map
            // passed.
            if (keyMap == null)
            {
                issues.Add(new KeyMapValidationIssue("Key map is missing."));
                return issues;
            }

            ValidateJogKeys(keyMap, issues);
            ValidateCommandKeys(keyMap, registry, issues);
            return issues;
        }

        private static void ValidateJogKeys(KeyMap keyMap, List<KeyMapValidationIssue> issues)
        {
            // Maps each key code to the first jog role that claimed it, so a later duplicate is
            // reported with both role descriptions.
            var usedSingleKeys = new Dictionary<int, string>();
            foreach (var key in keyMap.Keys ?? Enumerable.Empty<JogKeyEntry>())
            {
                AddSingleKey(usedSingleKeys, key.PositiveKeyCode, AxisName(key.AxisIndex) + " positive jog", issues);
                AddSingleKey(usedSingleKeys, key.NegativeKeyCode, AxisName(key.AxisIndex) + " negative jog", issues);
            }

            ValidateFeedChord(keyMap.MediumSpeedModifierChord, "Medium feed modifier", usedSingleKeys, issues);
            ValidateFeedChord(keyMap.HighSpeedModifierChord, "High feed modifier", usedSingleKeys, issues);

            // ChordsEqual is false when either chord is null or empty, so two unset feed modifiers
            // are not reported as a clash.
            if (ChordsEqual(keyMap.MediumSpeedModifierChord, keyMap.HighSpeedModifierChord))
            {
                issues.Add(new KeyMapValidationIssue("High feed modifier uses the same chord as medium feed modifier."));
            }
        }

        private static void ValidateCommandKeys(
            KeyMap keyMap,
            IMachineKeyCommandRegistry registry,
            List<KeyMapValidationIssue> issues)
        {
            // This map is rebuilt without reporting issues, and the first role for a key keeps its
            // description. The set below also takes every feed modifier key and is used at the end
            // of the loop to reject single-key commands on those keys.
            var jogKeyMap = BuildJogKeyMap(keyMap);
            var jogKeys = new HashSet<int>(jogKeyMap.Keys);
            AddChordKeys(jogKeys, keyMap.MediumSpeedModifierChord);
            AddChordKeys(jogKeys, keyMap.HighSpeedModifierChord);
            // Only non-empty feed chords are reserved, so an unset modifier never matches a
            // command chord.
            var reservedChords = new List<Tuple<KeyChord, string>>();
            AddReservedChord(reservedChords, keyMap.MediumSpeedModifierChord, "medium feed modifier");
            AddReservedChord(reservedChords, keyMap.HighSpeedModifierChord, "high feed modifier");
            var assignedChords = new List<Tuple<KeyChord, string>>();

            foreach (var entry in keyMap.CommandKeys ?? Enumerable.Empty<CommandKeyEntry>())
            {
                if (entry == null)
                {
                    continue;
                }

                // Each failed check below records one issue and moves on to the next entry, so
                // later checks can rely on a known command and a non-empty chord.
                if (string.IsNullOrWhiteSpace(entry.CommandId))
                {
                    issues.Add(new KeyMapValidationIssue("Command key entry is missing a command."));
                    continue;
                }

                // With no registry, every named command is reported as unknown.
                var command = registry?.GetCommand(entry.CommandId);
                if (command == null)
                {
                    issues.Add(new KeyMapValidationIssue("Command key entry references unknown command '" + entry.CommandId + "'."));
                    continue;
                }

                if (entry.Chord == null || entry.Chord.IsEmpty)
                {
                    issues.Add(new KeyMapValidationIssue(command.DisplayName + " is missing a key chord."));
                    continue;
                }

                // An unprotected chord is reported but checking goes on, so one entry can collect
                // several issues.
                if (command.RequiresProtectedChord && !entry.Chord.IsProtected)
                {
                    issues.Add(new KeyMapValidationIssue(command.DisplayName + " requires a protected multi-key chord."));
                }

                foreach (var keyCode in entry.Chord.KeyCodes)
                {
                    if (jogKeyMap.TryGetValue(keyCode, out var jogDescription))
                    {
                        issues.Add(new KeyMapValidationIssue(command.DisplayName + " includes the key used for " + jogDescription + ". Command chords cannot contain jog keys."));
                    }
                }

                foreach (var reserved in reservedChords)
                {
                    if (ChordsEqual(entry.Chord, reserved.Item1))
                    {
                        issues.Add(new KeyMapValidationIssue(command.DisplayName + " uses the same chord as the " + reserved.Item2 + "."));
                    }
                }

                // Each pair of command chords is compared once: the later entry is compared
                // against the earlier ones. Equal chords skip the overlap test. Overlap means one
                // chord holds every key of the other plus at least one more; for example, {16, 82}
                // against {16, 17, 82} is reported as overlap.
                foreach (var existing in assignedChords)
                {
                    if (ChordsEqual(entry.Chord, existing.Item1))
                    {
                        issues.Add(new KeyMapValidationIssue(command.DisplayName + " uses the same chord as " + existing.Item2 + "."));
                        continue;
                    }

                    if (ChordContains(entry.Chord, existing.Item1) || ChordContains(existing.Item1, entry.Chord))
                    {
                        issues.Add(new KeyMapValidationIssue(command.DisplayName + " overlaps the chord for " + existing.Item2 + "."));
                    }
                }

                assignedChords.Add(Tuple.Create(entry.Chord, command.DisplayName));

                // Only single-key chords are tested against the combined jog and feed key set. A
                // single jog key has already been reported by the per-key check above as well.
                if (entry.Chord.KeyCodes.Count == 1
                    && jogKeys.Contains(entry.Chord.PrimaryKeyCode))
                {
                    issues.Add(new KeyMapValidationIssue(command.DisplayName + " uses a jog or feed modifier key. Use a protected chord instead."));
                }
            }
        }

        private static Dictionary<int, string> BuildJogKeyMap(KeyMap keyMap)
        {
            var jogKeys = new Dictionary<int, string>();
            foreach (var key in keyMap.Keys ?? Enumerable.Empty<JogKeyEntry>())
            {
                AddJogKey(jogKeys, key.PositiveKeyCode, AxisName(key.AxisIndex) + " positive jog");
                AddJogKey(jogKeys, key.NegativeKeyCode, AxisName(key.AxisIndex) + " negative jog");
            }

            return jogKeys;
        }

        private static void AddJogKey(Dictionary<int, string> jogKeys, int keyCode, string description)
        {
            // Unassigned codes are skipped, and the first description for a key is kept.
            if (keyCode <= 0 || jogKeys.ContainsKey(keyCode))
            {
                return;
            }

            jogKeys.Add(keyCode, description);
        }

        private static void AddReservedChord(
            List<Tuple<KeyChord, string>> reservedChords,
            KeyChord chord,
            string description)
        {
            if (chord == null || chord.IsEmpty)
            {
                return;
            }

            reservedChords.Add(Tuple.Create(chord, description));
        }

        private static void ValidateFeedChord(
            KeyChord chord,
            string description,
            Dictionary<int, string> jogKeys,
            List<KeyMapValidationIssue> issues)
        {
            if (chord == null || chord.IsEmpty)
            {
                return;
            }

            foreach (var keyCode in chord.KeyCodes)
            {
                if (jogKeys.TryGetValue(keyCode, out string jogDescription))
                {
                    issues.Add(new KeyMapValidationIssue(description + " uses the same key as " + jogDescription + "."));
                }
            }
        }

        private static void AddChordKeys(HashSet<int> keys, KeyChord chord)
        {
            if (chord == null)
            {
                return;
            }

            foreach (var keyCode in chord.KeyCodes)
            {
                keys.Add(keyCode);
            }
        }

        private static bool ChordsEqual(KeyChord left, KeyChord right)
        {
            // Equality itself is KeyChord.Equals; the guards only exclude null and empty chords.
            if (left == null || right == null || left.IsEmpty || right.IsEmpty)
            {
                return false;
            }

            return left.Equals(right);
        }

        private static bool ChordContains(KeyChord candidateSuperset, KeyChord candidateSubset)
        {
            // The superset must have strictly more keys, so equal chords never count as
            // containment. Every subset key must then be found in the superset.
            if (candidateSuperset == null
                || candidateSubset == null
                || candidateSuperset.IsEmpty
                || candidateSubset.IsEmpty
                || candidateSuperset.KeyCodes.Count <= candidateSubset.KeyCodes.Count)
            {
                return false;
            }

            return candidateSubset.KeyCodes.All(candidateSuperset.Contains);
        }

        private static void AddSingleKey(
            Dictionary<int, string> used,
            int keyCode,
            string description,
            List<KeyMapValidationIssue> issues)
        {
            if (keyCode <= 0)
            {
                return;
            }

            // A duplicate is reported against the first owner and is not recorded, so the first
            // owner stays the reference for any third use.
            if (used.TryGetValue(keyCode, out string existing))
            {
                issues.Add(new KeyMapValidationIssue(description + " uses the same key as " + existing + "."));
                return;
            }

            used.Add(keyCode, description);
        }

        private static string AxisName(int axisIndex)
        {
            // Indexes outside the axis name table fall back to a generic label; for example, -1
            // gives "Axis -1".
            if (axisIndex >= 0 && axisIndex < MachineStrings.AxisNames.Length)
            {
                return MachineStrings.AxisNames[axisIndex];
            }

            return $"Axis {axisIndex}";
        }
    }
}
