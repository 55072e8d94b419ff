/*
 * Tests CommandService against a router socket from BellefenTestRig that plays the controller. The
 * first test checks that a home command reaches the router with its ticket and axis index. It then
 * checks that an Executed reply followed by a Completed reply for that ticket bring the callback
 * to Completed. The second test sends a pause with a 300 ms timeout, never replies, and expects
 * the callback to report TimedOut.
 */
using System.Threading.Tasks;
using Bellefen.Core;
using Bellefen.ProtocolBuffers;
using Bellefen.Service;
using Xunit;

namespace Solsarel.Tests.Bellefen
{
    public class CommandServiceTests
    {
        [Fact]
        public async Task CommandArrivesAndItsTicketReplyCompletesIt()
        {
            using var rig = new BellefenTestRig();
            var router = rig.Router("command");
            var service = rig.Own(new CommandService("command", true, rig.Ticks, rig.Poller, rig.Instance));
            // RunContinuationsAsynchronously keeps the awaiting test code from running inline
            // inside the callback that calls TrySetResult.
            var completed = new TaskCompletionSource<CommandStatusEventArgs>(TaskCreationOptions.RunContinuationsAsynchronously);

            int ticket = service.SendEmcAxisHome(2, e =>
            {
                // Only Completed ends the wait; the Executed reply sent first reaches this
                // callback and is ignored.
                if (e.CommandStatus == CommandStatusType.Completed) completed.TrySetResult(e);
            });

            // The client identity is kept because a router reply must be addressed with it.
            var sent = BellefenTestRig.Receive(router, out var client);
            Assert.Equal(ContainerType.MsgEmcAxisHome, sent.Type);
            Assert.Equal(ticket, sent.Ticket);
            Assert.Equal(2u, sent.EmcCommandParams.Index);

            // The replies are matched to the command by ReplyTicket, and Executed is sent before
            // Completed.
            BellefenTestRig.Reply(router, client, new Container { Type = ContainerType.MsgCmdExecuted, ReplyTicket = ticket });
            BellefenTestRig.Reply(router, client, new Container { Type = ContainerType.MsgCmdCompleted, ReplyTicket = ticket });
            // If no Completed status arrives within the rig's 15 seconds, WaitAsync fails the test
            // with a TimeoutException.
            var result = await completed.Task.WaitAsync(BellefenTestRig.Wait);
            Assert.Equal(ticket, result.TicketId);
        }

        [Fact]
        public async Task CommandWithoutReplyTimesOut()
        {
            using var rig = new BellefenTestRig();
            var router = rig.Router("command");
            var service = rig.Own(new CommandService("command", true, rig.Ticks, rig.Poller, rig.Instance));
            var finished = new TaskCompletionSource<CommandStatusType>(TaskCreationOptions.RunContinuationsAsynchronously);

            // No reply is ever sent, so the first status the callback sees should be the 300 ms
            // timeout.
            service.SendEmcTaskPlanPause(e => finished.TrySetResult(e.CommandStatus), msTimeout: 300);

            // Taking the command off the router shows it was sent; it is deliberately left
            // unanswered.
            BellefenTestRig.Receive(router, out _);
            Assert.Equal(CommandStatusType.TimedOut, await finished.Task.WaitAsync(BellefenTestRig.Wait));
        }
    }
}
