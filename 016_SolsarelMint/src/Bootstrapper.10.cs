using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.IO;
using System.Linq;
using System.Threading;
using System.Threading.Tasks;
using System.Windows;
using System.Windows.Threading;
using Bellefen.Core;
using Renci.SshNet;
using Solsarel.Cnc.Configuration;
using Solsarel.Cnc.Machine.Automatic;
using Solsarel.Cnc.Machine.Automatic.Gui;
using Solsarel.Cnc.Machine.Io;
using Solsarel.Cnc.Machine.Io.Gui;
using Solsarel.Cnc.Machine.Indication;
using Solsarel.Cnc.Machine.Launching;
using Solsarel.Cnc.Machine.Launching.Gui;
using Solsarel.Cnc.Machine.Power;
using Solsarel.Cnc.Workspaces;
using Solsarel.Core;
using Solsarel.Core.Command;
using Solsarel.Core.Dialog;
using Solsarel.Core.Files;
using Solsarel.Core.Menus;
using Solsarel.Core.Tasks;
using Solsarel.Mint.Diagnostics;
using Solsarel.Mint.Scopes;

namespace Solsarel.Mint
{
    /// <summary>
    /// The start-up steps the normal path names: the local mirror, the controller's network
    /// presence and preparation, its firmware, the machine configuration chosen by its flash
    /// record, the generated configuration files, and the window and menu handlers.
    /// </summary>
    public partial class Bootstrapper
    {
        /// <summary>
        /// The folder on the controller that its runtime files are synchronized into.
        /// </summary>
        private const string RemoteRuntimeRoot = "/tmp/solsarel";

        private void Unhandled_Exception(object sender, DispatcherUnhandledExceptionEventArgs e)
        {
            log_.Error(e.Exception, "Unhandled exception on the UI thread");
            e.Handled = true;
            // Only the first failure is shown; later ones are only logged, and none is shown
            // while shutting down.
            if (shuttingDown_ || Interlocked.Exchange(ref unhandledExceptionReported_, 1) != 0)
            {
                return;
            }

            rootScope_?.DialogService?.ShowMessageDialog(new DialogDescriptorOkMessageBox(
                "Error", "An unexpected error occurred.", e.Exception.GetBaseException().Message, "Error", false));
        }

        /// <summary>
        /// Closing the splash before the main window is up ends the program; the splash closed by
        /// start-up itself, once the main window is shown, does not.
        /// </summary>
        private void Splashview_Closed(object sender, EventArgs e)
        {
            if (shuttingDown_ || Application.Current?.MainWindow is MainWindow)
            {
                return;
            }

            log_.Information("Splash closed before start-up finished, shutting down");
            shuttingDown_ = true;
            Application.Current?.Shutdown();
        }

        private void Mainwindow_Closing(object sender, CancelEventArgs e)
        {
            log_.Information("Main window closing, shutting down");
            shuttingDown_ = true;
            uiWatchdog_?.Dispose();
            rootScope_.RemoteServiceScope?.StopRemoteServices();
            rootScope_.RemoteServiceScope?.StopRemotePoller();
            Application.Current?.Shutdown();
        }

        private void StartUiWatchdog(MainWindowVm mainWindowVm)
        {
            uiWatchdog_?.Dispose();
            uiWatchdog_ = new UiDispatcherWatchdog(Application.Current.Dispatcher, () => mainWindowVm?.ActiveWorkspaceVm?.Title);
        }

        /// <summary>
        /// The controller's runtime folder is emptied when it is prepared, so the local copy starts
        /// empty as well, in a fresh folder for each run.
        /// </summary>
        private Task PrepareLocalMirror(ConnectionInfo connectionInfo, MultipleTaskHandler handler)
        {
            const string taskName = "Local mirror";
            handler.Execute(new TaskCommand(this, taskName, "Preparing the local copy of the controller files"));
            rootScope_.FileRepository = new RemoteFileRepository(
                new SftpRemoteFileSystem(connectionInfo),
                CreateCleanTempDirectory("mint-local"),
                RemoteRuntimeRoot);
            handler.Execute(new TaskCommand(this, taskName));
            return Task.CompletedTask;
        }

        private Task PingSearchForHost(string hostname, MultipleTaskHandler handler)
        {
            return WaitForPing(handler, hostname);
        }

        /// <summary>
        /// Sets the controller's clock and clears what an earlier run left there; throws when the
        /// controller cannot be reached, so the caller tries again.
        /// </summary>
        private async Task PrepareRemote(RemoteMachine remoteMachine, MultipleTaskHandler handler)
        {
            const string taskName = "Prepare remote";
            handler.Execute(new TaskCommand(this, taskName, "Preparing the controller"));
            try
            {
                await Task.Run(() => remoteMachine.SynchronizeRemoteClock(DateTime.Now));
            }
            catch (Exception ex)
            {
                log_.Warning(ex, "Preparing the controller failed");
                handler.Execute(new TaskCommand(this, taskName, "Retrying: " + ex.GetBaseException().Message));
                throw;
            }

            handler.Execute(new TaskCommand(this, taskName));
        }

        /// <summary>
        /// A controller whose firmware description cannot be read leaves the description null,
        /// which the caller treats as a firmware mismatch.
        /// </summary>
        private async Task ResolveControlVersion(RemoteMachine remoteMachine, MultipleTaskHandler handler)
        {
            const string taskName = "Control version";
            handler.Execute(new TaskCommand(this, taskName, "Reading the controller firmware version"));
            try
            {
                rootScope_.RemoteControlConfig = await Task.Run(() => remoteMachine.QueryControlConfig());
            }
            catch (Exception ex)
            {
                log_.Warning(ex, "Reading the controller firmware version failed");
                rootScope_.RemoteControlConfig = null;
            }

            handler.Execute(new TaskCommand(this, taskName));
        }

        /// <summary>
        /// The controller's flash record names the machine type, the file name of its
        /// configuration. When the record cannot be read or names no known configuration, the
        /// operator picks one; the choice is written to the controller. Cancelling leaves no
        /// machine configuration, which ends start-up.
        /// </summary>
        private async Task ResolveMachineConfig(
            RemoteMachine remoteMachine,
            MultipleTaskHandler handler,
            MachineMainConfigFactory factory,
            ICommandHandler<MachineFlashEditCommand> flashEditor,
            IEnumerable<string> configPaths)
        {
            const string taskName = "Machine configuration";
            handler.Execute(new TaskCommand(this, taskName, "Reading the machine flash record"));
            FlashMachineConfig flashConfig = null;
            try
            {
                flashConfig = await Task.Run(() => remoteMachine.QueryRemoteFlashConfig());
            }
            catch (Exception ex)
            {
                log_.Warning(ex, "Reading the machine flash record failed");
            }

            string FindConfig(FlashMachineConfig flash) => flash == null ? null
                : EnumerateAvailableConfigFiles(configPaths, factory.FileExtensionDescriptor.Extensions)
                    .OrderBy(x => x)
                    .FirstOrDefault(x => Path.GetFileNameWithoutExtension(x).CompareLowerNoWhitespace(flash.MachineType));

            var configPath = FindConfig(flashConfig);
            while (configPath == null)
            {
                var edit = new MachineFlashEditCommand(flashConfig);
                flashEditor.Execute(edit);
                if (edit.NewConfig == null)
                {
                    rootScope_.MachineConfigScope = null;
                    handler.Execute(new TaskCommand(this, taskName, "No machine configuration chosen", TaskCommand.Finished, false));
                    return;
                }

                flashConfig = edit.NewConfig;
                await Task.Run(() =>
                {
                    remoteMachine.UploadFlashConfig(flashConfig);
                    remoteMachine.AssignRemoteFlashConfig();
                });
                configPath = FindConfig(flashConfig);
            }

            var overlayedConfigFactory = new OverlayedMachineMainConfig(factory);
            overlayedConfigFactory.BuildFromTop(configPath);
            var baseConfig = overlayedConfigFactory.OverlayedConfig;
            var resolvedConfig = VariantResolver.Resolve(baseConfig, flashConfig.Options) ?? baseConfig;
            rootScope_.MachineConfigScope = MachineConfigScope.ResolveMachineConfig(
                flashConfig,
                resolvedConfig,
                rootScope_.UnitProvider,
                rootScope_.FileRepository.LocalRoot.Path,
                rootScope_.FileRepository.RemoteRoot.Path,
                baseConfig.Components.OfType<MachineAttachmentConfig>());
            handler.Execute(new TaskCommand(this, taskName));
        }

        /// <summary>
        /// Writes the controller files of the resolved configuration into the local copy, as the
        /// configuration's generate command does, and synchronizes them to the controller.
        /// </summary>
        private async Task GenerateAndSyncConfigFiles(MultipleTaskHandler handler)
        {
            const string taskName = "Machine files";
            handler.Execute(new TaskCommand(this, taskName, "Generating the machine files"));
            var config = rootScope_.MachineConfigScope;
            var repository = rootScope_.FileRepository;
            await Task.Run(() =>
            {
                new MachinekitMachineMainConfigGenerator().Generate(
                    config.RawConfig, repository.LocalRoot.Path, "./systemnc/", config.FlashConfig.Options);
                repository.Synchronize();
            });
            handler.Execute(new TaskCommand(this, taskName));
        }

        /// <summary>
        /// Every file directly in an existing search folder whose extension (case ignored) is one
        /// of the given ones; missing folders are skipped.
        /// </summary>
        private static IEnumerable<string> EnumerateAvailableConfigFiles(IEnumerable<string> searchPaths, IEnumerable<string> extensions)
        {
            var wanted = new HashSet<string>((extensions ?? Enumerable.Empty<string>()).Select(x => x.ToLowerInvariant()));
            return (searchPaths ?? Enumerable.Empty<string>())
                .Where(p => !string.IsNullOrWhiteSpace(p) && Directory.Exists(p))
                .SelectMany(p => Directory.EnumerateFiles(p))
                .Where(f => wanted.Contains(Path.GetExtension(f).ToLowerInvariant()))
                .Select(Path.GetFullPath)
                .Distinct(StringComparer.OrdinalIgnoreCase)
                .ToList();
        }

        private MachineSpindleConfig GetActiveSpindleConfig()
        {
            return rootScope_.MachineConfigScope.RawConfig.Components.OfType<MachineSpindleConfig>().FirstOrDefault();
        }

        /// <summary>
        /// The toolbar entries every machine workspace shows: reset control, the NC program
        /// flyout, and the state of the head breakaway and the laser pointer when the machine has
        /// them. Entries are made when the set is applied, after the workspaces registered the
        /// flyout.
        /// </summary>
        private MenuContributionSet CreateCommonMachineControlContributions(LocalServiceScope scope, IEnumerable<HalComponent> halComponents)
        {
            var contributions = new List<MenuContribution>();
            void Add(string id, Func<IMenuEntry> createEntry) => contributions.Add(new MenuContribution
            {
                Id = id,
                Placement = MenuPlacement.Toolbar,
                GroupName = "MACHINE_CONTROL_TOOLBAR_GROUP",
                GroupTitle = "Machine",
                GroupOrder = 10,
                EntryOrder = contributions.Count,
                CreateEntry = createEntry,
            });

            var components = (halComponents ?? Enumerable.Empty<HalComponent>()).ToList();
            var resetHandler = scope.GetScopeObject<ICommandHandler<MachineResetCommand>>();
            if (resetHandler != null)
            {
                Add("machine-reset", () => new MachineResetMenuEntry(resetHandler));
            }

            Add("nc-program-flyout", () => new NcProgramFlyoutMenuCommand(scope.GetScopeObject<NcProgramFlyoutVm>()));

            var emergency = components.OfType<EmergencyHalComponent>().FirstOrDefault();
            if (emergency != null)
            {
                Add("head-breakaway", () => new OverridableBitInputMenuEntry(rootScope_.SchedulerProvider, emergency.HeadBreakaway) { Title = "Head Breakaway" });
            }

            var laser = components.OfType<LaserIndicatorHalComponent>().FirstOrDefault();
            if (laser != null)
            {
                Add("laser-pointer", () => new BitOutputMenuEntry(rootScope_.SchedulerProvider, laser.LaserEnable) { Title = "Laser" });
            }

            return new MenuContributionSet("common-machine-control", contributions);
        }

        private MenuContributionSet CreateWorkspaceSelectorToolbarContribution(MultipleWorkspaceManagerVm manager)
        {
            return new MenuContributionSet("workspace-selector", new[]
            {
                new MenuContribution
                {
                    Id = "workspace-selector",
                    Placement = MenuPlacement.Toolbar,
                    GroupName = "WORKSPACE_TOOLBAR_GROUP",
                    GroupTitle = string.Empty,
                    GroupOrder = 0,
                    EntryOrder = 0,
                    CreateEntry = () => new WorkspaceToolbarMenuEntry(manager),
                },
            });
        }
    }
}
