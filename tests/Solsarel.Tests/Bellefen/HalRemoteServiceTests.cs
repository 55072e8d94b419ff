/*
 * Stands in for the controller's HAL side, with a router for commands and a publisher for
 * component updates. The test checks the bind message, then publishes a full update that assigns
 * handles 7 and 8 by pin name. It then publishes an incremental update on handle 8 to set Done.
 * Finally it checks that setting Request makes the service send SetPin for handle 7.
 */
using System;
using System.Linq;
using Bellefen.Core;
using Bellefen.ProtocolBuffers;
using Bellefen.Service;
using Xunit;
using HalPinDirection = Bellefen.Core.HalPinDirection;

namespace Solsarel.Tests.Bellefen
{
    public class HalRemoteServiceTests
    {
        private sealed class TestComponent : HalComponent
        {
            public TestComponent() : base("gui-test")
            {
                // The constructor body runs after the property initializers, so Request and Done
                // already exist here; this add order is the pin order asserted in the bind
                // message.
                AddHalPin(Request);
                AddHalPin(Done);
            }

            /// <summary>
            /// Out is the pin this side writes, and In is the pin the remote side sets.
            /// </summary>
            public HalPin Request { get; } = new HalPin("request", HalValueType.Bit, HalPinDirection.Out);
            public HalPin Done { get; } = new HalPin("done", HalValueType.Bit, HalPinDirection.In);
        }

        [Fact]
        public void ComponentIsBoundAndPinChangesPassBothWays()
        {
            using var rig = new BellefenTestRig();
            var commands = rig.Router("halrcmd");
            var updates = rig.Publisher("halrcomp");
            var component = new TestComponent();
            rig.Own(new HalRemoteService("hal", true, new[] { component }, rig.Ticks, rig.Poller, rig.Instance));

            // Bind is the first command the service sends once it starts.
            var bind = BellefenTestRig.Receive(commands, out var client);
            Assert.Equal(ContainerType.MtHalrcommandBind, bind.Type);
            Assert.Equal("gui-test", bind.Comps.Single().Name);
            // Pin names in the bind message are prefixed with the component name.
            Assert.Equal(new[] { "gui-test.request", "gui-test.done" }, bind.Comps[0].Pins.Select(p => p.Name));

            var full = new Container { Type = ContainerType.MtHalrcompFullUpdate };
            full.Comps.Add(new Component { Name = "gui-test" });
            // The full update matches pins by name and assigns handle 7 to request and 8 to done.
            full.Comps[0].Pins.Add(new Pin { Name = "gui-test.request", Handle = 7, Halbit = false });
            full.Comps[0].Pins.Add(new Pin { Name = "gui-test.done", Handle = 8, Halbit = false });
            BellefenTestRig.PublishUntil(updates, "gui-test", full, () => component.Synced);

            var pinUpdate = new Container { Type = ContainerType.MtHalrcompIncrementalUpdate };
            // The incremental update names the pin only by its handle, so handle 8 sets Done.
            pinUpdate.Pins.Add(new Pin { Handle = 8, Halbit = true });
            BellefenTestRig.PublishUntil(updates, "gui-test", pinUpdate, () => component.Done.Bit);

            component.Request.Bit = true;
            Container set;
            // Any other command the service sends before SetPin is skipped.
            do
            {
                set = BellefenTestRig.Receive(commands, out _);
            } while (set.Type != ContainerType.MtHalrcommandSetPin);
            // The SetPin must use handle 7, which the full update gave to request.
            Assert.Equal((7u, true), (set.Pins.Single().Handle, set.Pins[0].Halbit));
        }
    }
}
