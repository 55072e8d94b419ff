/*
 * Tests Mint's --bellefen-shim start. The first test starts a ControllerHost on ports it reports
 * back and parses shim options pointing at those ports. It then builds a RemoteServiceScope from
 * the internal descriptor factory and polls until status and command services are ready. The
 * second resolves the shim's configuration path, generates config files and checks they reach the
 * local copy and the controller folder. A missing explicit config path is checked to throw.
 */
using System;
using System.IO;
using System.Threading;
using System.Threading.Tasks;
using Bellefen.Core;
using DynamicData;
using Solsarel.Core.Tasks;
using Solsarel.Mint;
using Solsarel.Mint.Diagnostics;
using Solsarel.Mint.Scopes;
using Solsarel.Mint.Settings;
using Solsarel.Stubs.Controller;
using Xunit;

namespace Solsarel.Tests.Mint
{
    /// <summary>
    /// Mint's --bellefen-shim start: its options, the remote services it builds from fixed service
    /// descriptors on 127.0.0.1, and the machine configuration it takes from ./cncconfigs/.
    /// </summary>
    public class ShimTests
    {
        [Fact]
        public void ShimServicesReachTheControllerStandInAndReceiveStatus()
        {
            // Ports are read back from the host after Start, so the options carry the ports
            // actually in use; DNS is given as -1.
            using var host = new ControllerHost(new ControllerOptions
            {
                StatusPort = 0, CommandPort = 0, LauncherPort = 0, LauncherCommandPort = 0, MessagePort = 0,
                HalComponentPort = 0, HalCommandPort = 0, DnsPort = -1,
            });
            host.Start();
            var options = BellefenShimDebugOptions.Parse(new[]
            {
                "--bellefen-shim", "--shim-status-port=" + host.StatusPort, "--shim-command-port=" + host.CommandPort,
                "--shim-launcher-port=" + host.LauncherPort, "--shim-launchercmd-port=" + host.LauncherCommandPort,
                "--shim-message-port=" + host.MessagePort, "--shim-halcomp-port=" + host.HalComponentPort,
                "--shim-halcmd-port=" + host.HalCommandPort, "/debug-config=\"machine.jdmconf\"", "--unknown",
            });
            Assert.True(options.Enabled);
            Assert.Equal("machine.jdmconf", options.ConfigPath);
            Assert.Equal("127.0.0.1", options.Host);

            var descriptors = (IObservableCache<ServiceDescriptor, string>)MintRig.CallInternal(
                "Solsarel.Mint.Diagnostics.DirectBellefenServiceDescriptors", "Create", options);
            var scope = new RemoteServiceScope(descriptors);
            try
            {
                // Early services start first; the late services need the direct instance created
                // from the parsed options.
                scope.StartEarlyServices();
                scope.RegisterLateServices(Array.Empty<HalComponent>(), scope.CreateDirectInstance(options.Hostname, options.Host, options.Uuid));

                // Polls for up to ten seconds, then fails with the message shown.
                var deadline = DateTime.UtcNow.AddSeconds(10);
                while (!(scope.StatusService.Ready && scope.CommandService.Ready && scope.StatusService.TaskStatusTopic.Ready))
                {
                    Assert.True(DateTime.UtcNow < deadline, "the shim services did not come up");
                    Thread.Sleep(20);
                }

                // A freshly started controller reports estop.
                Assert.Equal(TaskState.Estop, scope.StatusService.TaskStatusTopic.TaskState);
            }
            finally
            {
                // Stops the remote poller even when an assertion fails.
                scope.StopRemotePoller();
            }
        }

        [Fact]
        public async Task ShimTakesTheFirstConfigOfCncconfigsAndSyncsItsGeneratedFilesToTheController()
        {
            using var rig = new MintRig();
            // With default path settings the shim picks the first configuration found in
            // cncconfigs.
            var path = (string)rig.Call("ResolveShimConfigPath", new PathSettings(), rig.Factory);
            Assert.Equal("simulated.jdmconf", Path.GetFileName(path));

            var config = rig.Resolve(path);
            // Generation reads the machine configuration that Resolve set on the scope, so the
            // order matters.
            await (Task)rig.Call("GenerateAndSyncConfigFiles", new MultipleTaskHandler());

            // Generated into the local copy and synchronized into the controller's folder.
            Assert.True(File.Exists(Path.Combine(config.LocalConfigDirectory, "machine.ini")));
            Assert.True(File.Exists(Path.Combine(rig.Controller, "machine", "machine.ini")));
            // Joined by plain concatenation, so the remote directory string carries its own
            // trailing separator.
            Assert.True(rig.Scope.FileRepository.RemoteFileExistsInRepo(config.RemoteConfigDirectory + "machine.ini"));

            // An explicit --debug-config= that does not exist is an error, not a fallback.
            var boot = new Bootstrapper(new[] { "--bellefen-shim", "--debug-config=" + Path.Combine(rig.Root, "none.jdmconf") });
            // DoNotWrapExceptions in Call lets the FileNotFoundException surface as itself rather
            // than wrapped.
            Assert.Throws<FileNotFoundException>(() => MintRig.Call(boot, "ResolveShimConfigPath", new PathSettings(), rig.Factory));
        }
    }
}
