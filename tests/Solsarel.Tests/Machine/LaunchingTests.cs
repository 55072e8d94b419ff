/*
 * Tests the path from the controller's launcher to ready services, using the controller connection
 * of a MachineRig. RemoteServiceStartupMonitor and MachineStartingVm each start the launcher and
 * wait for a list of services. Failure is reported as a RemoteServiceStartupException that lists
 * each service's state. InstanceSearchVm closes once it finds the instance at a set address.
 * FlashMachineSelectionManager reads machine configs from folders and edits a FlashMachineConfig
 * through FlashDialog, which answers in place of a user.
 */
using System;
using System.IO;
using System.Linq;
using System.Reactive.Linq;
using System.Threading.Tasks;
using Bellefen.Core;
using Bellefen.Service;
using DynamicData;
using Solsarel.Cnc.Configuration;
using Solsarel.Cnc.Machine.Launching;
using Solsarel.Cnc.Machine.Launching.Gui;
using Solsarel.Core;
using Solsarel.Core.Dialog;
using Solsarel.Core.Gui;
using Solsarel.Core.Translation;
using Solsarel.Tests.Bellefen;
using Xunit;

namespace Solsarel.Tests.Machine
{
    /// <summary>
    /// Starting the controller's services through its launcher (the stand-in's), finding the
    /// controller among the discovered services, and editing the flash configuration.
    /// </summary>
    public class LaunchingTests
    {
        /// <summary>
        /// Waits until exactly one launcher is listed before taking it, so the test never picks
        /// from a list that is still filling.
        /// </summary>
        private static Launcher FirstLauncher(MachineRig rig)
        {
            ControllerConnection.WaitUntil(() => rig.C.Launchers.Launchers.Count == 1, "the launcher list");
            return rig.C.Launchers.Launchers.Items.First();
        }

        [Fact]
        public async Task StartupMonitor_StartsTheLauncher_ThenFailsWithServiceStatusWhenRefused()
        {
            using var rig = new MachineRig();
            var launcher = FirstLauncher(rig);
            // Starts at -1 so that a progress callback that never fires fails the check of 2.
            int readyReported = -1;

            // The callback receives the ready count and the total; after a successful start the
            // last report is 2, one for each service passed.
            await RemoteServiceStartupMonitor.StartAsync(rig.C.Launchers, launcher, new IService[] { rig.C.Status, rig.C.Command },
                TimeSpan.FromSeconds(10), (ready, total) => readyReported = ready);
            Assert.Equal(2, readyReported);
            ControllerConnection.WaitUntil(() => launcher.Running, "launcher running");

            // This StatusService is bound to an instance whose service cache is empty and is
            // driven by an observable that never ticks, so it never becomes ready.
            var nowhere = new StatusService("status", true, Observable.Never<long>(), rig.C.Poller, new BellefenInstance("none.", "127.0.0.1", "none",
                new SourceCache<ServiceDescriptor, string>(d => d.Name).AsObservableCache()));
            // The launcher is already running and refuses a second start, so CommandError contains
            // "already running". The monitor throws, listing each service's state in the order the
            // services were given.
            var failure = await Assert.ThrowsAsync<RemoteServiceStartupException>(() => RemoteServiceStartupMonitor.StartAsync(
                rig.C.Launchers, launcher, new IService[] { rig.C.Command, nowhere }, TimeSpan.FromSeconds(10)));
            Assert.Equal("Controller start failed.", failure.UserMessage);
            Assert.Contains("already running", failure.CommandError);
            Assert.Equal(new[] { "Command Service: Ready", "Status Service: Not Ready" }, failure.Services.Select(s => $"{s.DisplayName}: {s.StatusText}"));
        }

        [Fact]
        public void StartingDialog_StartsTheLauncherAndClosesWhenServicesAreReady()
        {
            using var rig = new MachineRig();
            var launcher = FirstLauncher(rig);
            var vm = new MachineStartingVm(rig.Schedulers, new NoTranslationTranslator(), rig.C.Launchers,
                new IService[] { rig.C.Status, rig.C.Command, rig.C.Hal }, "splash.png");

            // Activation alone is enough: the view model starts the launcher itself and sets Close
            // once all three services are ready, with Progress at 100.
            vm.NonFrameworkActivate();

            ControllerConnection.WaitUntil(() => vm.Close, "the dialog closing");
            Assert.True(vm.AllServicesReady);
            Assert.Equal(100, vm.Progress);
            ControllerConnection.WaitUntil(() => launcher.Running, "launcher running");
            // Deactivated before the rig is disposed at the end of the using scope.
            vm.NonFrameworkDeactivate();
        }

        [Fact]
        public void InstanceSearch_ClosesOnTheControllerAtTheSetAddress()
        {
            using var rig = new MachineRig();
            var settings = new LaunchingSettings { UnicastIpAddress = "127.0.0.1" };
            var vm = new InstanceSearchVm(rig.Schedulers, new NoTranslationTranslator(), rig.C.Discovery.BroadcastServices, settings.UnicastIpAddress);

            vm.NonFrameworkActivate();

            // The search closes without user input as soon as an instance at the given address
            // appears among the broadcast services.
            ControllerConnection.WaitUntil(() => vm.Close, "the search closing");
            Assert.Equal("127.0.0.1", vm.SelectedInstance.IPAddress);
            vm.NonFrameworkDeactivate();
        }

        [Fact]
        public void FlashEdit_OffersTheMachineTypesAndReturnsTheEditedConfig()
        {
            // A temporary folder of config files, deleted in the finally block even if an
            // assertion fails.
            var folder = Directory.CreateTempSubdirectory("flash-").FullName;
            try
            {
                File.WriteAllText(Path.Combine(folder, "tube.jdmconf"), "{\"MachineName\":\"Tube\",\"Description\":\"Tube table\",\"Components\":[]}");
                File.WriteAllText(Path.Combine(folder, "base.jdmconf"), "{\"MachineName\":\"Base\",\"Description\":\"Base Configuration\",\"Components\":[]}");
                // Of the three files only the tube config is offered: the unparsable file and the
                // one described as "Base Configuration" are left out. The second folder, which
                // does not exist, causes no failure.
                File.WriteAllText(Path.Combine(folder, "broken.jdmconf"), "{ not json");
                var dialogs = new FlashDialog();
                // Immediate schedulers make the dialog run inside Execute, so the results can be
                // checked straight after the call.
                var services = new EditingVmCommonServices(new MachineRig.ImmediateSchedulers(), new NoTranslationTranslator(), null,
                    new Solsarel.Core.Units.DefaultUnitDetailProvider());
                var manager = new FlashMachineSelectionManager(services, dialogs, new[] { folder, Path.Combine(folder, "missing") },
                    new MachineMainConfigFactory(new JsonObjectSerializer()));
                // The starting config carries uuid-1, type tube, machine serial "old" and control
                // serial "cs-9".
                var edit = new MachineFlashEditCommand(new FlashMachineConfig("uuid-1", "tube", "old", "cs-9"));

                manager.Execute(edit);

                Assert.Equal(new[] { "Tube table" }, dialogs.Offered);
                // Uuid and type are kept, and the machine serial becomes what the dialog typed.
                // Both serials come back upper-cased: "ms-7" becomes "MS-7" and "cs-9" becomes
                // "CS-9".
                Assert.Equal(("uuid-1", "tube", "MS-7", "CS-9"), (edit.NewConfig.Uuid, edit.NewConfig.MachineType, edit.NewConfig.MachineSerial, edit.NewConfig.ControlSerial));
                // With Cancel, NewConfig is set to null even though the same command held a config
                // from the previous run.
                dialogs.Answer = DialogResult.Cancel;
                manager.Execute(edit);
                Assert.Null(edit.NewConfig);
            }
            finally
            {
                Directory.Delete(folder, true);
            }
        }

        /// <summary>
        /// Answers ShowMessageDialog without any UI. It records the descriptions of the machine
        /// types offered, types "ms-7" as the machine serial and returns Answer, which is Ok unless
        /// a test changes it. File dialogs return null.
        /// </summary>
        private sealed class FlashDialog : IDialogService
        {
            public string[] Offered { get; private set; }
            public DialogResult Answer { get; set; } = DialogResult.Ok;

            public DialogResultStandard ShowMessageDialog(DialogDescriptor descriptor)
            {
                // The cast throws if any other kind of dialog is shown, which fails the test.
                var vm = (FlashMachineConfigVm)descriptor.ViewModel;
                Offered = vm.AvailableMachineTypes.Select(t => t.Immutable.Description.Value).ToArray();
                vm.MachineSerialVm.Value = "ms-7";
                return new DialogResultStandard(Answer);
            }

            public FileDialogResult ShowFileDialog(DialogDescriptorFiles descriptor) => null;
        }
    }
}
