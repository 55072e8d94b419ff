/*
 * Tests keyboard jogging against a MachineRig. A KeyboardController turns key codes into moves on
 * a JogController, and a JogActivityStatus reports whether any jog is running. A SoftwareBitInput
 * handed to the JogController can block jogging. The last test sends a KeyJogConfig through
 * Json.NET and back, then runs KeyMapValidationService over key maps whose command chords collide.
 */
using System.Linq;
using Bellefen.Core;
using Newtonsoft.Json;
using Solsarel.Cnc.Machine.Io;
using Solsarel.Cnc.Machine.Jogging;
using Solsarel.Tests.Bellefen;
using Xunit;

namespace Solsarel.Tests.Machine
{
    public class JoggingTests
    {
        /// <summary>
        /// Builds a KeyMap named "test" whose medium-speed chord is key 116 and high-speed chord is
        /// keys 116 and 118, as the round-trip test reads back. Its single jog entry moves axis 0
        /// positively on key 25 and negatively on key 23. The command entries passed in become its
        /// command keys.
        /// </summary>
        private static KeyMap ArrowKeys(params CommandKeyEntry[] commands) => new KeyMap("test", 116, 118,
            new[] { new JogKeyEntry { AxisIndex = 0, PositiveKeyCode = 25, NegativeKeyCode = 23 } }, commands);

        [Fact]
        public void KeyPress_JogsTheAxisAndTheReadoutFollows()
        {
            using var rig = new MachineRig();
            rig.PowerOnHomed(TaskMode.Manual);
            var activity = new JogActivityStatus();
            using var jog = new JogController(rig.Schedulers, rig.Axes, rig.C.Status, rig.Homing, new SoftwareBitInput(), rig.C.Command, activity);
            // The middle number, 0.5, is what the round-trip test reads back as
            // MediumJogFeedPercentage.
            using var keyboard = new KeyboardController(rig.Schedulers, jog) { Config = new KeyJogConfig(ArrowKeys(), 0.05, 0.5, 1.0) };
            // Keys are pressed only after every jog axis reports Enabled; the blocked test shows
            // that a key press on a disabled axis leaves it Idle.
            ControllerConnection.WaitUntil(() => jog.Axes.Items.All(a => a.Enabled), "jogging enabled");

            // Two increments queued at once: the second waits for the first to complete.
            new JogIncrementKeyboardController(jog).SelectSlot(5);
            // Both presses return true at once, and the readout ends at X 2.0, so both increments
            // were applied rather than the second being dropped.
            Assert.True(keyboard.KeyPressed(25));
            Assert.True(keyboard.KeyPressed(25));
            ControllerConnection.WaitUntil(() => rig.Position.AbsolutePosition.MachinePosition.X == 2.0, "readout at X2");
            // The queued increments must finish first, or the AnyJogActive checks below could see
            // the last increment instead of the continuous jog.
            ControllerConnection.WaitUntil(() => !activity.AnyJogActive, "jog finished");

            // Continuous: moving while the key is held, stopped when it is released.
            jog.MachineJogIncrement = -1;
            // Through the immediate schedulers, a press or release acts before it returns, so
            // AnyJogActive can be asserted without waiting.
            Assert.True(keyboard.KeyPressed(23));
            Assert.True(activity.AnyJogActive);
            Assert.True(keyboard.KeyReleased(23));
            Assert.False(activity.AnyJogActive);
        }

        [Fact]
        public void JogBlocked_KeyIsConsumedButNothingMoves()
        {
            using var rig = new MachineRig();
            rig.PowerOnHomed(TaskMode.Manual);
            var block = new SoftwareBitInput();
            // No JogActivityStatus is passed here; the block input is the only extra dependency
            // this test uses.
            using var jog = new JogController(rig.Schedulers, rig.Axes, rig.C.Status, rig.Homing, block, rig.C.Command);
            using var keyboard = new KeyboardController(rig.Schedulers, jog) { Config = new KeyJogConfig(ArrowKeys(), 0.05, 0.5, 1.0) };
            jog.MachineJogIncrement = 1.0;

            // Raising the block takes effect at once: the next line finds the first axis disabled
            // without any wait.
            block.AssignedLogicValue = true;

            Assert.False(jog.Axes.Items.First().Enabled);
            // KeyPressed still returns true because the key is consumed, yet the axis stays Idle.
            Assert.True(keyboard.KeyPressed(25));
            Assert.Equal(AxisJogState.Idle, jog.Axes.Items.First().JogState);
        }

        [Fact]
        public void KeyMap_SavedLoadedAndConflictingChordRefused()
        {
            // A default command registry with a no-op AutoRun action; validation checks the map's
            // command ids against it.
            var registry = MachineKeyCommandRegistry.CreateDefaultCatalog(autoRun: () => { });
            var run = new CommandKeyEntry { CommandId = MachineKeyCommandIds.AutoRun, Chord = new KeyChord(new[] { 17, 82 }) };
            var config = new KeyJogConfig(ArrowKeys(run), 0.05, 0.5, 1.0);

            // Serializing and deserializing with Json.NET must keep every part of the map: feed
            // percentage, jog keys, both modifier chords and command chords.
            var loaded = JsonConvert.DeserializeObject<KeyJogConfig>(JsonConvert.SerializeObject(config));

            Assert.Equal(0.5, loaded.MediumJogFeedPercentage);
            Assert.Equal(25, loaded.KeyMap.Keys.Single().PositiveKeyCode);
            Assert.Equal(new[] { 116 }, loaded.KeyMap.MediumSpeedModifierChord.KeyCodes);
            Assert.Equal(new[] { 116, 118 }, loaded.KeyMap.HighSpeedModifierChord.KeyCodes);
            Assert.Equal(run.Chord, loaded.KeyMap.CommandKeys.Single().Chord);
            // A map with no colliding chords yields no validation issues after loading.
            Assert.Empty(KeyMapValidationService.Validate(loaded.KeyMap, registry));

            // The keys 82 and 17 are those of the Run chord in the other order, and the issue
            // naming both Step and Run shows that chord order does not matter.
            var step = new CommandKeyEntry { CommandId = MachineKeyCommandIds.AutoStep, Chord = new KeyChord(new[] { 82, 17 }) };
            // Key 25 is already the positive jog key, so binding Stop to it is reported as its own
            // issue.
            var jogKeyCommand = new CommandKeyEntry { CommandId = MachineKeyCommandIds.AutoStop, Chord = KeyChord.FromKeyCode(25) };
            var issues = KeyMapValidationService.Validate(ArrowKeys(run, step, jogKeyCommand), registry);

            Assert.Contains(issues, i => i.Message.Contains("Step") && i.Message.Contains("Run"));
            Assert.Contains(issues, i => i.Message.Contains("Stop"));
        }
    }
}
