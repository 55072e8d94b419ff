/*
 * Publishes one full launcher update through the test rig and checks that LauncherService turns it
 * into an entry in its Launchers cache, found by the launcher's name. The entry carries fields
 * from the nested info and the stdout lines directly, and the service reports Ready afterwards.
 */
using Bellefen.ProtocolBuffers;
using Bellefen.Service;
using Xunit;
using PbLauncher = Bellefen.ProtocolBuffers.Launcher;

namespace Solsarel.Tests.Bellefen
{
    public class LauncherServiceTests
    {
        [Fact]
        public void LauncherListArrives()
        {
            using var rig = new BellefenTestRig();
            var publisher = rig.Publisher("launcher");
            var service = rig.Own(new LauncherService("launcher", true, rig.Ticks, rig.Poller, rig.Instance));

            var update = new Container { Type = ContainerType.MtLauncherFullUpdate };
            var launcher = new PbLauncher
            {
                Index = 3, Name = "plasma", Description = "Plasma table", Running = true, Returncode = 0,
                Info = new LauncherInfo { Manufacturer = "Solsarel", Model = "P1", Type = "plasma", Variant = "a" },
            };
            launcher.Outputs.Add(new StdoutLine { Index = 0, Line = "starting" });
            update.Launchers.Add(launcher);
            // The condition looks the launcher up by its Name, "plasma", not by its Index of 3, so
            // the wait ends only once the entry is in the cache under that key.
            BellefenTestRig.PublishUntil(publisher, "launcher", update, () => service.Launchers.Lookup("plasma").HasValue);

            var received = service.Launchers.Lookup("plasma").Value;
            Assert.Equal((3, "Solsarel", true, "starting"), (received.Index, received.Manufacturer, received.Running, received.OutputText));
            Assert.True(service.Ready);
        }
    }
}
