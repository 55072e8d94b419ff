/*
 * Checks two Mint behaviours end to end. First, an update feed written to a temp folder is read by
 * the update manager while Velopack's locator reports an installed 1.0.0, and the offered version
 * can then be ignored through the prompt settings. Second, a drill settings page pushes an edited
 * value both to its settings object and to the drill HAL component. The feed override is set
 * through a static call, so it is cleared in a finally block before the prompt checks run.
 */
using System;
using System.IO;
using System.Linq;
using System.Threading;
using System.Threading.Tasks;
using Solsarel.Cnc.Configuration;
using Solsarel.Cnc.Machine.Attachments;
using Solsarel.Mint;
using Solsarel.Mint.Settings;
using Solsarel.Mint.Settings.Gui;
using Solsarel.Mint.Updating;
using Velopack;
using Velopack.Locators;
using Xunit;

namespace Solsarel.Tests.Mint
{
    public class UpdateAndSettingsPageTests
    {
        /// <summary>
        /// Mint as an installed 1.0.0 against an update feed folder of the test (--update-feed=).
        /// </summary>
        [Fact]
        public async Task AFeedVersionIsOfferedUntilTheOperatorIgnoresIt()
        {
            using var rig = new MintRig();
            var feed = Directory.CreateDirectory(Path.Combine(rig.Root, "feed")).FullName;
            // One release file per channel name, so the feed answers whichever channel the running
            // platform asks for.
            foreach (var channel in new[] { "win", "linux", "osx" })
            {
                File.WriteAllText(Path.Combine(feed, $"releases.{channel}.json"),
                    "{\"Assets\":[{\"PackageId\":\"mint\",\"Version\":\"2.0.0\",\"Type\":\"Full\",\"FileName\":\"mint-2.0.0-full.nupkg\",\"SHA1\":\"00\",\"SHA256\":\"00\",\"Size\":1}]}");
            }

            VelopackApp.Build().SetLocator(new TestVelopackLocator("mint", "1.0.0", Directory.CreateDirectory(Path.Combine(rig.Root, "packages")).FullName, null)).Run();
            MintStrings.SetUpdateRemoteUrlOverride(feed);
            try
            {
                var manager = new MintUpdateManager();
                var update = await manager.CheckForUpdateAsync();
                Assert.Equal("2.0.0", update?.TargetFullRelease?.Version?.ToString());
            }
            finally
            {
                MintStrings.SetUpdateRemoteUrlOverride(null);
            }

            var prompts = new UpdatePromptSettings();
            rig.Scope.ApplicationSettings.AddSettingsObject(prompts);
            bool Suppressed(string version) => (bool)rig.Call("ShouldSuppressUpdatePrompt", version);
            Assert.False(Suppressed("2.0.0"));

            // Ignoring the same version twice must still leave a single stored entry, and 2.1.0
            // stays offered because only the exact string 2.0.0 was ignored.
            rig.Call("IgnoreUpdateVersion", "2.0.0");
            rig.Call("IgnoreUpdateVersion", "2.0.0");
            Assert.True(Suppressed("2.0.0"));
            Assert.False(Suppressed("2.1.0"));
            Assert.Single(prompts.IgnoredVersions);
        }

        [Fact]
        public void ASettingsPageWritesItsValueToTheMachineAndTheSettings()
        {
            using var rig = new MintRig();
            var drill = new DrillHalComponent(new MachineHalGuiCompConfig("gui-drill"));
            var settings = new DrillSettings();
            var page = new DrillSettingsVm(rig.Scope.SchedulerProvider, rig.Scope.Translator, drill, settings);
            page.Activator.Activate();

            page.EnableVm.Value = true;

            // The value reaches the settings asynchronously, so the test polls every 20 ms for up
            // to 5 s and fails with a message once the deadline passes.
            var deadline = DateTime.UtcNow.AddSeconds(5);
            while (!settings.Enabled)
            {
                Assert.True(DateTime.UtcNow < deadline, "the page did not apply its value");
                Thread.Sleep(20);
            }
            Assert.True(drill.DrillEnable.Value);
        }
    }
}
