/*
 * Each test builds its own ControllerConnection and disposes it when the test ends, then drives
 * commands and watches the status topics. Commands go through SendCompleted, which fails unless
 * the final status is Completed. Status arrives asynchronously on separate topics, so results are
 * polled with WaitUntil rather than read once.
 */
using System.Collections.Concurrent;
using System.IO;
using System.Linq;
using Bellefen.Core;
using DynamicData;
using Xunit;

namespace Solsarel.Tests.Bellefen
{
    /// <summary>
    /// The Bellefen jobs run against the controller stand-in (stubs/Controller), reached as Mint
    /// reaches a controller: DNS-SD on the loopback interface, then the remote services.
    /// </summary>
    public class ControllerJobTests
    {
        [Fact]
        public void Discover_FindsEveryChannelOnLoopbackAndConnects()
        {
            using var c = new ControllerConnection();

            var services = c.Instance.Services.Items.ToDictionary(s => s.Type);
            // The list is sorted, so the order of discovery does not matter; ToDictionary would
            // throw if two services shared a type.
            Assert.Equal(new[] { "command", "error", "halrcmd", "halrcomp", "launcher", "launchercmd", "status" },
                services.Keys.OrderBy(k => k));
            // All ports were requested as 0, so the expected URI uses the port the host actually
            // bound, reached through 127.0.0.1.
            Assert.Equal($"tcp://127.0.0.1:{c.Host.StatusPort}", services["status"].ResolvedUri);
            Assert.Equal($"tcp://127.0.0.1:{c.Host.HalCommandPort}", services["halrcmd"].ResolvedUri);
            Assert.Equal(3, c.Status.MachineConfigTopic.NumAxes);
            // The launcher list comes later than the ready flags the connection waited for, so it
            // is polled.
            ControllerConnection.WaitUntil(() => c.Launchers.Ready && c.Launchers.Launchers.Count == 1, "launcher list");
        }

        [Fact]
        public void Jog_MovesTheAxisSeenInStatus()
        {
            using var c = new ControllerConnection();
            c.PowerOn(TaskMode.Manual);

            // The test expects Y to end at -5.0: a 5.0 step in the direction given by the negative
            // -20.0.
            c.SendCompleted(cb => c.Command.SendEmcAxisIncrJog(1, -20.0, 5.0, cb, 5000));

            ControllerConnection.WaitUntil(() => c.Status.MotionStatusTopic.Position.Y == -5.0, "Y at -5");
        }

        [Fact]
        public void HomeAll_HomesEveryAxis()
        {
            using var c = new ControllerConnection();
            c.PowerOn(TaskMode.Manual);
            // X is moved to 7 first, so the X == 0 check below shows that homing moved it back.
            c.SendCompleted(cb => c.Command.SendEmcAxisIncrJog(0, 10.0, 7.0, cb, 5000));

            c.SendCompleted(cb => c.Command.SendEmcAxisHome(-1, cb, 5000));

            // The Count == 3 check keeps All from passing on an empty axis collection.
            ControllerConnection.WaitUntil(() => c.Status.MotionStatusTopic.Axes.Count == 3
                && c.Status.MotionStatusTopic.Axes.Items.All(a => a.Homed)
                && c.Status.MotionStatusTopic.Position.X == 0.0, "all axes homed at 0");
        }

        [Fact]
        public void Mdi_LineMovesTheMachine()
        {
            using var c = new ControllerConnection();
            c.PowerOn(TaskMode.MDI);

            // The parenthesised comment is part of the line, and the interpreter status must echo
            // the whole line including it.
            c.SendCompleted(cb => c.Command.SendEmcTaskPlanExecute("G0 X12.5 Y-3 (rapid)", cb, 5000));

            // Motion and interpreter status are separate topics, each may arrive first.
            var motion = c.Status.MotionStatusTopic;
            ControllerConnection.WaitUntil(() => motion.Position.X == 12.5 && motion.Position.Y == -3.0
                && c.Status.InterpStatusTopic.Command == "G0 X12.5 Y-3 (rapid)", "MDI position and command");
        }

        [Fact]
        public void Program_OpenAndRun_TaskStateFollows()
        {
            // The directory is deleted in finally even when an assertion fails; the connection
            // declared inside try is disposed before that happens.
            var dir = Directory.CreateTempSubdirectory("controller-job-").FullName;
            try
            {
                var file = Path.Combine(dir, "part.ngc");
                // These five lines give TotalLines 5. The move to X10 Y10 is absolute, G1 X20 is
                // absolute, and under G91 the Y5 is relative, so Y ends at 10 + 5 = 15.
                File.WriteAllLines(file, new[] { "G21 G90", "G0 X10 Y10", "G1 X20 F1000", "G91 Y5", "M2" });
                using var c = new ControllerConnection();
                var states = new ConcurrentQueue<InterpState>();
                // The handler is attached before the program runs so the Reading state is
                // recorded; a concurrent queue is used because the handler may run on another
                // thread than the test.
                c.Status.InterpStatusTopic.StateChanged += (s, e) => states.Enqueue(c.Status.InterpStatusTopic.State);
                c.PowerOn(TaskMode.Automatic);

                c.SendCompleted(cb => c.Command.SendEmcTaskPlanOpen(file, cb, 5000));
                ControllerConnection.WaitUntil(() => c.Status.TaskStatusTopic.File == file && c.Status.TaskStatusTopic.TotalLines == 5, "file open");
                c.SendCompleted(cb => c.Command.SendEmcTaskPlanRun(0, cb, 5000));

                // Idle alone would also match the state before the run starts, so a recorded
                // Reading is required as well.
                ControllerConnection.WaitUntil(() => states.Contains(InterpState.Reading) && c.Status.InterpStatusTopic.State == InterpState.Idle,
                    "program run to its end");
                Assert.Equal(TaskExecState.Done, c.Status.TaskStatusTopic.ExecState);
                Assert.Equal(20.0, c.Status.MotionStatusTopic.Position.X);
                Assert.Equal(15.0, c.Status.MotionStatusTopic.Position.Y);
            }
            finally
            {
                Directory.Delete(dir, true);
            }
        }

        [Fact]
        public void RefusedCommand_ReportedToCallerAndOnErrorChannel()
        {
            using var c = new ControllerConnection();
            var messages = new BlockingCollection<RemoteMessageEventArgs>();
            c.Messages.RemoteMessageReceived += (s, e) => messages.Add(e);
            // The test waits for the message channel to connect so the error published for the
            // refused jog is not missed.
            ControllerConnection.WaitUntil(() => c.Messages.CommunicationChannels[0].State == global::Bellefen.Service.Channels.ChannelState.Connected,
                "message channel connected");

            // The machine starts in estop, so a jog is refused.
            var result = c.Send(cb => c.Command.SendEmcAxisJog(0, 10.0, cb, 5000));

            // The refusal reaches both the command callback and the error channel with the same
            // text.
            Assert.Equal(CommandStatusType.Error, result.CommandStatus);
            Assert.Equal("The machine is not on", result.Message);
            // TryTake waits up to the connection's 10 seconds for the error message.
            Assert.True(messages.TryTake(out var message, ControllerConnection.Wait));
            Assert.Equal(RemoteMessageType.NmlError, message.Type);
            Assert.Equal("The machine is not on", message.Notes.Single());
            // The refused jog must leave X where it was.
            Assert.Equal(0.0, c.Status.MotionStatusTopic.Position.X);
        }

        [Fact]
        public void HalComponent_BoundAndSynced()
        {
            var pinOut = new HalPin("speed", HalValueType.Float, HalPinDirection.Out);
            var pinIn = new HalPin("ready", HalValueType.Bit, HalPinDirection.In);
            var component = new HalComponent("gui-test", true, new[] { pinOut, pinIn });
            using var c = new ControllerConnection(new[] { component });

            // Synced must be true as well as Ready, showing the component was bound and its pins
            // received values.
            ControllerConnection.WaitUntil(() => c.Hal.Ready && component.Synced, "component bound");
            // Pin handles are assigned by the controller; the test requires each to differ from
            // uint.MaxValue and from the other pin's handle.
            Assert.NotEqual(uint.MaxValue, pinOut.Handle);
            Assert.NotEqual(pinOut.Handle, pinIn.Handle);
        }
    }
}
