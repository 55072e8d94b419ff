/*
 * Holds a named keyboard map with per-axis jog key entries, command key bindings and two
 * speed-modifier chords. The integer constructor turns the modifier key codes into chords and
 * forwards to the chord constructor. That constructor copies both entry sequences into private
 * lists, which are exposed read-only. Null chords become empty chords, while null entry sequences
 * throw.
 */
using System.Collections.Generic;
using Solsarel.Core;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;

namespace Solsarel.Cnc.Machine.Jogging;

[JsonConverter(typeof(JogKeyMapJsonConverter))]
public class KeyMap
{
    private readonly List<JogKeyEntry> jogKeys_ = new();
    private readonly List<CommandKeyEntry> commandKeys_ = new();

    /// <summary>
    /// When both codes are set and differ, the high-speed chord becomes medium plus fast, so the
    /// fast key alone does not select high speed.
    /// </summary>
    public KeyMap(string mapname, int mediumModifierKeyCode, int fastModifierKeyCode,
        IEnumerable<JogKeyEntry> jogKeys, IEnumerable<CommandKeyEntry> commandKeys)
        : this(mapname, KeyChord.FromKeyCode(mediumModifierKeyCode), BuildLegacyHighModifierChord(mediumModifierKeyCode, fastModifierKeyCode), jogKeys, commandKeys)
    {
    }

    public KeyMap(string mapname, KeyChord mediumModifierChord, KeyChord fastModifierChord,
        IEnumerable<JogKeyEntry> jogKeys, IEnumerable<CommandKeyEntry> commandKeys)
    {
        MapName = mapname;
        // Null chords are replaced with Empty, so ChordIsPressed sees an empty chord that never
        // counts as pressed.
        MediumSpeedModifierChord = mediumModifierChord ?? KeyChord.Empty;
        HighSpeedModifierChord = fastModifierChord ?? KeyChord.Empty;

        if (jogKeys == null)
        {
            throw new System.ArgumentNullException(nameof(jogKeys));
        }

        foreach (var jogKey in jogKeys)
        {
            jogKeys_.Add(jogKey);
        }

        if (commandKeys == null)
        {
            throw new System.ArgumentNullException(nameof(commandKeys));
        }

        foreach (var commandKey in commandKeys)
        {
            commandKeys_.Add(commandKey);
        }
    }

    public string MapName { get; set; }

    public KeyChord MediumSpeedModifierChord { get; }

    public KeyChord HighSpeedModifierChord { get; }

    /// <summary>
    /// Gives only the smallest code of the chord, so a two-key high chord reports just its lower
    /// code here.
    /// </summary>
    public int MediumSpeedModifierKeyCode => MediumSpeedModifierChord?.PrimaryKeyCode ?? 0;

    public int HighSpeedModifierKeyCode => HighSpeedModifierChord?.PrimaryKeyCode ?? 0;

    public IEnumerable<JogKeyEntry> Keys
    {
        // These are read-only views over the live lists, so keys added later with AddJogKey show
        // up through a view obtained earlier.
        get { return jogKeys_.AsReadOnly(); }
    }

    public IEnumerable<CommandKeyEntry> CommandKeys
    {
        get { return commandKeys_.AsReadOnly(); }
    }

    public void AddJogKey(JogKeyEntry key)
    {
        if (key == null)
        {
            throw new System.ArgumentNullException(nameof(key));
        }

        jogKeys_.Add(key);
    }

    public static KeyMap GetDefault()
    {
        // Zero modifier codes give empty chords, so neither speed modifier can activate with this
        // map until it is replaced.
        return new KeyMap("New Key Map", 0, 0, new List<JogKeyEntry>(), new List<CommandKeyEntry>());
    }

    /// <summary>
    /// Examples: (0, 0) gives Empty; (0, 16) or (16, 16) gives [16]; (17, 16) gives [16, 17],
    /// sorted by the chord constructor.
    /// </summary>
    private static KeyChord BuildLegacyHighModifierChord(int mediumModifierKeyCode, int fastModifierKeyCode)
    {
        if (fastModifierKeyCode <= 0)
        {
            return KeyChord.Empty;
        }

        if (mediumModifierKeyCode <= 0 || mediumModifierKeyCode == fastModifierKeyCode)
        {
            return KeyChord.FromKeyCode(fastModifierKeyCode);
        }

        return new KeyChord(new[] { mediumModifierKeyCode, fastModifierKeyCode });
    }
}
