/*
 * Wires up parts of the application at startup: a factory that maps menu entry models to their
 * view models, default global settings, the update check-and-restart flow, the HAL components a
 * machine configuration asks for, and the remote machine services. The update methods share
 * rootScope_ and move every dialog onto the WPF dispatcher, because their awaits use
 * ConfigureAwait(false) and may resume on a pool thread. On the remote side,
 * CreateRemoteServiceScope maps directories and finds the remote instance before late services are
 * registered. StartRemoteServices relies on the NC directory map and the EtherCAT config file that
 * MapMachineDirectories set on the scope.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Reactive.Linq;
using System.Threading.Tasks;
using DynamicData;
using Solsarel.Cnc.Machine.Files;
using Solsarel.Cnc.Configuration;
using Solsarel.Cnc.Core.Settings;
using Solsarel.Cnc.Machine.Automatic;
using Solsarel.Cnc.Machine.Attachments;
using Solsarel.Cnc.Machine.Axis;
using Solsarel.Cnc.Machine.Indication;
using Solsarel.Cnc.Machine.Power;
using Solsarel.Cnc.Machine.Io;
using Solsarel.Cnc.Machine.Io.Gui;
using Solsarel.Cnc.Machine.Probing;
using Solsarel.Cnc.Machine.Tooling;
using Solsarel.Cnc.Plasma;
using Solsarel.Cnc.Plasma.Gui;
using Solsarel.Core;
using Solsarel.Core.Command;
using Solsarel.Core.Dialog;
using Solsarel.Core.Files;
using Solsarel.Core.Gui;
using Solsarel.Core.Tasks;
using Bellefen.Core;
using Serilog;
using System.Net;
using System.Windows;
using Solsarel.Core.Factory;
using Solsarel.Mint.Scopes;
using Solsarel.Cnc.Cam.Wizards;
using Solsarel.Mint.Settings;
using Solsarel.Cnc.Gui.Machine.WPF;
using Solsarel.Core.Gui.WPF;
using Solsarel.Mint.Updating;
using Velopack;

namespace Solsarel.Mint;

public partial class Bootstrapper
{
    /// <summary>
    /// Each registration maps a menu entry model type to a lambda that builds its view model from
    /// the scheduler provider, translator and menu item in the factory args.
    /// </summary>
    private IFactory<MenuEntryVmBase, MenuVmFactoryArgs> CreateMenuVmFactory()
    {
        var menuVmFactory = new MenuEntryVmFactory();

        // The item is cast with "as", so a menu item of a different type than the registered key
        // would reach the view model constructor as null.
        menuVmFactory.Register(typeof(BitOutputMenuEntry), args => new BitOutputMenuEntryVm(args.SchedulerProvider, args.Translator, args.MenuItem as BitOutputMenuEntry));
        menuVmFactory.Register(typeof(BitInputMenuEntry), args => new BitInputMenuEntryVm(args.SchedulerProvider, args.Translator, args.MenuItem as BitInputMenuEntry));
        menuVmFactory.Register(typeof(OverridableBitInputMenuEntry), args => new OverridableBitInputMenuEntryVm(args.SchedulerProvider, args.Translator, args.MenuItem as OverridableBitInputMenuEntry));
        menuVmFactory.Register(typeof(ThcLockoutMenuEntry), args => new ThcLockoutMenuEntryVm(args.SchedulerProvider, args.Translator, args.MenuItem as ThcLockoutMenuEntry));
        menuVmFactory.Register(typeof(ThcEdgeLockoutMenuEntry), args => new ThcEdgeLockoutMenuEntryVm(args.SchedulerProvider, args.Translator, args.MenuItem as ThcEdgeLockoutMenuEntry));
        menuVmFactory.Register(typeof(WorkspaceToolbarMenuEntry), args => new WorkspaceToolbarMenuEntryVm(args.SchedulerProvider, args.Translator, args.MenuItem as WorkspaceToolbarMenuEntry));
        menuVmFactory.Register(typeof(MachineHealthToolbarMenu), args => new MachineHealthToolbarMenuVm(args.SchedulerProvider, args.Translator, args.MenuItem as MachineHealthToolbarMenu));

        return menuVmFactory;
    }

    /// <summary>
    /// Each settings type is registered first and then looked up; a default instance is added only
    /// when none exists, so values already held by the manager are kept.
    /// </summary>
    private void RegisterGlobalSettings(ISettingsManager settingsManager)
    {
        //cultures
        settingsManager.RegisterSettingsObjectType(typeof(CultureSettings));
        if (settingsManager.GetSettingsObject(typeof(CultureSettings)) == null)
        {
            settingsManager.AddSettingsObject(new CultureSettings());
        }

        // connection
        settingsManager.RegisterSettingsObjectType(typeof(ConnectionSettings));
        if (settingsManager.GetSettingsObject(typeof(ConnectionSettings)) == null)
        {
            settingsManager.AddSettingsObject(new ConnectionSettings());
        }

        // user popup
        settingsManager.RegisterSettingsObjectType(typeof(UserPopupSettings));
        if (settingsManager.GetSettingsObject(typeof(UserPopupSettings)) == null)
        {
            settingsManager.AddSettingsObject(new UserPopupSettings());
        }

        // toolbar panels
        settingsManager.RegisterSettingsObjectType(typeof(ToolbarPanelSettings));
        if (settingsManager.GetSettingsObject(typeof(ToolbarPanelSettings)) == null)
        {
            settingsManager.AddSettingsObject(new ToolbarPanelSettings());
        }

        // Holds the list of update versions the user chose to ignore, read by
        // ShouldSuppressUpdatePrompt and extended by IgnoreUpdateVersion.
        settingsManager.RegisterSettingsObjectType(typeof(UpdatePromptSettings));
        if (settingsManager.GetSettingsObject(typeof(UpdatePromptSettings)) == null)
        {
            settingsManager.AddSettingsObject(new UpdatePromptSettings());
        }

        // calibration gauge
        settingsManager.RegisterSettingsObjectType(typeof(CalibrationGaugeSettings));
        if (settingsManager.GetSettingsObject(typeof(CalibrationGaugeSettings)) == null)
        {
            settingsManager.AddSettingsObject(new CalibrationGaugeSettings());
        }

        // Machine config paths
        settingsManager.RegisterSettingsObjectType(typeof(PathSettings));
        if (settingsManager.GetSettingsObject(typeof(PathSettings)) == null)
        {
            // Two config search paths are seeded, the per-machine one first and then the relative
            // "config/". The root is joined by plain string concatenation, so a root of
            // "D:/machines/m1/" yields "D:/machines/m1/config/".
            var pathSettings = new PathSettings
            {
                MachineConfigPaths = new System.Collections.ObjectModel.ObservableCollection<string>
                {
                    settingsManager.PerMachineRootPath + "config/",
                    "config/"
                }
            };
            settingsManager.AddSettingsObject(pathSettings);
        }
    }

    /// <summary>
    /// Both the startup and the user-initiated entry points run the same flow, so they ask the same
    /// questions and apply the same suppression rules.
    /// </summary>
    private async Task HandleStartupUpdateFlowAsync()
    {
        await HandleUpdateFlowAsync().ConfigureAwait(false);
    }

    private async Task HandleUserInitiatedUpdateCheckAsync()
    {
        await HandleUpdateFlowAsync().ConfigureAwait(false);
    }

    /// <summary>
    /// Steps run in this order: refresh the installed state, offer any already downloaded update,
    /// check for a newer release, skip ignored versions, ask the user, download, and offer a
    /// restart. Any early return or exception ends the flow without further prompts.
    /// </summary>
    private async Task HandleUpdateFlowAsync()
    {
        // With no update manager or no application settings there is nothing to check or store, so
        // the flow ends quietly.
        if (rootScope_?.UpdateManager == null || rootScope_.ApplicationSettings == null)
        {
            return;
        }

        try
        {
            rootScope_.UpdateManager.RefreshInstalledState();
            // When the application is not running as an installed copy, the flow stops here before
            // any check or download.
            if (!rootScope_.UpdateManager.IsInstalled)
            {
                return;
            }

            // A true result means a pending update was applied and shutdown has started, so
            // nothing else must run.
            if (await PromptForPendingRestartAsync().ConfigureAwait(false))
            {
                return;
            }

            var updateInfo = await rootScope_.UpdateManager.CheckForUpdateAsync().ConfigureAwait(false);
            // Any null along the chain gives a null version, which the next check treats as "no
            // update available".
            var availableVersion = updateInfo?.TargetFullRelease?.Version?.ToString();
            if (string.IsNullOrWhiteSpace(availableVersion) || ShouldSuppressUpdatePrompt(availableVersion))
            {
                return;
            }

            var decision = await PromptForAvailableUpdateAsync(availableVersion).ConfigureAwait(false);
            // Ignoring a version stores it, so later checks that find the same version stop before
            // the prompt.
            if (decision == UpdatePromptDecision.IgnoreVersion)
            {
                IgnoreUpdateVersion(availableVersion);
                return;
            }

            if (decision == UpdatePromptDecision.RemindLater)
            {
                return;
            }

            // A false result from the download ends the flow without a restart prompt.
            var downloaded = await rootScope_.UpdateManager.DownloadUpdateAsync(updateInfo).ConfigureAwait(false);
            if (!downloaded)
            {
                return;
            }

            await PromptToRestartForUpdateAsync(availableVersion).ConfigureAwait(false);
        }
        catch
        {
            // Updates are best-effort and should not impact startup/critical workflows.
        }
    }

    private bool ShouldSuppressUpdatePrompt(string version)
    {
        if (rootScope_.ApplicationSettings.GetSettingsObject(typeof(UpdatePromptSettings)) is not UpdatePromptSettings settings)
        {
            return false;
        }

        // The match ignores case, so an ignored "1.2.0-Beta" also suppresses "1.2.0-beta".
        return settings.IgnoredVersions.Any(x => string.Equals(x, version, StringComparison.OrdinalIgnoreCase));
    }

    private void IgnoreUpdateVersion(string version)
    {
        if (rootScope_.ApplicationSettings.GetSettingsObject(typeof(UpdatePromptSettings)) is not UpdatePromptSettings settings)
        {
            return;
        }

        // The same case-insensitive test keeps duplicate entries out of the ignored list.
        if (!settings.IgnoredVersions.Any(x => string.Equals(x, version, StringComparison.OrdinalIgnoreCase)))
        {
            settings.IgnoredVersions.Add(version);
        }
    }

    /// <summary>
    /// Runs synchronously and returns a completed task. It yields true only when the user says yes
    /// and the pending update is applied; a "no" or a failed apply lets the normal update check go
    /// on.
    /// </summary>
    private Task<bool> PromptForPendingRestartAsync()
    {
        if (!rootScope_.UpdateManager.HasPendingRestartUpdate)
        {
            return Task.FromResult(false);
        }

        var pendingVersion = rootScope_.UpdateManager.PendingRestartVersion;
        // The message box is shown through the dispatcher because this may be called from a
        // thread-pool continuation.
        var dialogResult = ShowDialogOnUiThread(() => rootScope_.DialogService.ShowMessageDialog(
            new DialogDescriptorYesNoMessageBox(
                "Update Ready",
                $"MINT {pendingVersion} has been downloaded and is ready to install. Restart now?")));

        if (dialogResult.Result != DialogResult.Yes)
        {
            return Task.FromResult(false);
        }

        if (rootScope_.UpdateManager.ApplyPendingUpdateAndRestart())
        {
            // The application shuts down right after the apply succeeds, which lets the update be
            // installed on restart.
            ShowShutdownOnUiThread();
            return Task.FromResult(true);
        }

        return Task.FromResult(false);
    }

    /// <summary>
    /// The window is built and shown inside the UI-thread callback, since WPF windows must be
    /// created and shown on the dispatcher thread.
    /// </summary>
    private Task<UpdatePromptDecision> PromptForAvailableUpdateAsync(string version)
    {
        var result = InvokeOnUiThread(() =>
        {
            var vm = new UpdatePromptVm(rootScope_.SchedulerProvider, rootScope_.Translator, version);
            var window = new UpdatePromptWindow(vm);
            // The main window becomes the owner so the modal prompt stays in front of it; the
            // reference check keeps a window from being made its own owner.
            if (Application.Current?.MainWindow != null && !ReferenceEquals(window, Application.Current.MainWindow))
            {
                window.Owner = Application.Current.MainWindow;
            }

            var accepted = window.ShowDialog();
            // A closed or cancelled window (false or null) counts as RemindLater, so only an
            // explicit choice can ignore a version or start a download.
            return accepted == true ? window.SelectedDecision : UpdatePromptDecision.RemindLater;
        });

        return Task.FromResult(result);
    }

    private Task PromptToRestartForUpdateAsync(string version)
    {
        var dialogResult = ShowDialogOnUiThread(() => rootScope_.DialogService.ShowMessageDialog(
            new DialogDescriptorYesNoMessageBox(
                "Restart to Install Update",
                $"MINT {version} has been downloaded and is ready to install. Restart now?")));

        // The restart happens only on "Yes" and a successful apply; otherwise the downloaded
        // update stays pending, and PromptForPendingRestartAsync offers it on the next run of the
        // flow.
        if (dialogResult.Result == DialogResult.Yes && rootScope_.UpdateManager.ApplyPendingUpdateAndRestart())
        {
            ShowShutdownOnUiThread();
        }

        return Task.CompletedTask;
    }

    private DialogResultStandard ShowDialogOnUiThread(Func<DialogResultStandard> showDialog)
    {
        return InvokeOnUiThread(showDialog);
    }

    /// <summary>
    /// With no application dispatcher, or when already on the UI thread, the callback runs inline;
    /// otherwise Dispatcher.Invoke runs it synchronously on the UI thread and returns its value.
    /// </summary>
    private T InvokeOnUiThread<T>(Func<T> callback)
    {
        var dispatcher = Application.Current?.Dispatcher;
        if (dispatcher == null || dispatcher.CheckAccess())
        {
            return callback();
        }

        return dispatcher.Invoke(callback);
    }

    private void ShowShutdownOnUiThread()
    {
        // Without a WPF application there is no dispatcher to shut down through, so the process
        // exits directly with code 0.
        if (Application.Current == null)
        {
            Environment.Exit(0);
            return;
        }

        if (Application.Current.Dispatcher.CheckAccess())
        {
            Application.Current.Shutdown();
            return;
        }

        // Shutdown is marshalled because Application.Shutdown must be called on the dispatcher
        // thread.
        Application.Current.Dispatcher.Invoke(() => Application.Current.Shutdown());
    }

    /// <summary>
    /// Builds the HAL component list for one machine. Tool changer, attachment, laser indicator and
    /// emergency components are always present; every other component is added only when the raw
    /// config, the HAL GUI components or the axis list call for it.
    /// </summary>
    private IEnumerable<HalComponent> CreateHalComponents(MachineConfigScope config)
    {
        var comps = new List<HalComponent>
        {
            new ToolChangerHalComponent(),
            new AttachmentHalComponent(),
            new LaserIndicatorHalComponent(),
            new EmergencyHalComponent()
        };

        // Only machines that declared latch members in their config
        // (via MachineAbortCauseLatchConfig) instantiate the abort cause component.
        if (config.RawConfig.Components.OfType<MachineAbortCauseLatchConfig>().Any())
        {
            comps.Add(new AbortCauseHalComponent());
        }

        // The diagnostics component is added only when the builder returns at least one node from
        // the configured components.
        IReadOnlyList<EthercatDiagnosticNode> ethercatDiagnosticNodes = MachineEthercatDiagnostics.Build(config.RawConfig.Components);

        if (ethercatDiagnosticNodes.Count > 0)
        {
            comps.Add(new EthercatDiagnosticsHalComponent(ethercatDiagnosticNodes));
        }

        // Only the first probe config is used, and a config with an empty probe list adds no
        // component.
        var probeConfig = config.RawConfig.Components.OfType<MachineProbeConfig>().FirstOrDefault();
        if (probeConfig != null && probeConfig.Probes.Count > 0)
        {
            var descriptors = probeConfig.Probes.Select(p => new ProbeDescriptor(p.HalSafeName, p.DisplayName));
            comps.Add(new ProbeHalComponent(descriptors));
        }

        // These checks look up HAL GUI components by name, so the light tower and tube stabilizer
        // depend on the HAL config rather than on the raw component list.
        if (config.GetHalGuiCompByName("gui-light-tower") != null)
        {
            comps.Add(new LightTowerHalComponent());
        }

        if (config.GetHalGuiCompByName("gui-tube-stab") != null)
        {
            comps.Add(new TubeStabilizerHalComponent());
        }

        // Drilling attachment - only when the machine config declares the attachment.
        var drillComponent = config.RawConfig.Components.OfType<MachineDrillControlConfig>().FirstOrDefault();
        if (drillComponent != null)
        {
            // The drill component receives a GUI config derived from the declared drill control
            // config.
            comps.Add(new DrillHalComponent(drillComponent.CreateGuiComponentConfig()));
        }

        // Position-dependent outputs settings component - only present when declared in the machine config.
        var positionDependentOutputsConfig = config.RawConfig.Components
            .FirstOrDefault(x => x is MachinePositionDependentOutputsConfig) as MachinePositionDependentOutputsConfig;
        if (positionDependentOutputsConfig != null)
        {
            comps.Add(new MachinePositionDependentOutputSettingsHalComponent(positionDependentOutputsConfig));
        }

        // Device outputs - channels with manual override enabled.
        if (config.RawConfig.Components.FirstOrDefault(x => x is MachineDeviceOutputsConfig) is MachineDeviceOutputsConfig)
        {
            // Channel descriptors come from the raw components and the flash config options; only
            // channels with manual override enabled are kept, and no component is added when none
            // remain.
            var deviceOutputChannels = MachineDeviceOutputsConfig
                .BuildChannelDescriptors(config.RawConfig.Components, config.FlashConfig.Options)
                .Where(c => c.ManualOverrideEnabled)
                .ToList();
            if (deviceOutputChannels.Count > 0)
            {
                comps.Add(new DeviceOutputHalComponent(deviceOutputChannels));
            }
        }

        // The IO status component is created only when at least one status channel is built from
        // the components.
        IReadOnlyList<MachineIoStatusChannelDescriptor> ioStatusChannels = MachineIoStatusChannelBuilder.Build(config.RawConfig.Components);
        if (ioStatusChannels.Count > 0)
        {
            comps.Add(new MachineIoStatusHalComponent(ioStatusChannels));
        }

        // Axis status only for axes with a configured homing signal GPIO that are not faked.
        foreach (MachineAxisConfig a in config.Axes.Where(
            a => a?.HomingConfig?.SignalGpio != null && !a.AxisIsFaked))
        {
            // One component is added per matching axis, keyed by the lower-cased coordinate, so an
            // axis with coordinate "Z" gets a component for "z".
            comps.Add(new MachineAxisStatusHalComponent(a.Coordinate.Value.ToLowerInvariant()));
        }

        // SGD7S hardware-level tuning - one instance per EtherCAT axis using the SGD7S driver type.
        foreach (MachineAxisConfig a in config.Axes.Where(
            a => a?.EthercatAxisConfig != null
                 && !a.AxisIsFaked
                 && Solsarel.Core.StringExtensions.CompareLowerNoWhitespace(a.EthercatAxisConfig.EthercatSlaveType, "SGD7S")))
        {
            // The tuning component uses the same lower-cased coordinate key as the axis status
            // component.
            comps.Add(new SGD7SHalTuningComponent(a.Coordinate.Value.ToLowerInvariant()));
        }

        // tilt head - present on machines whose hal config declares gui-tilt.
        if (config.GetHalGuiCompByName("gui-tilt") != null)
        {
            comps.Add(new TiltHeadHalComponent());
        }

        return comps;
    }

    /// <summary>
    /// Copies the given components into a new list and appends the four plasma components after
    /// them, so the input sequence itself is left unchanged.
    /// </summary>
    public IEnumerable<HalComponent> AppendPlasmaHalComponents(IEnumerable<HalComponent> existingComps)
    {
        return new List<HalComponent>(existingComps)
        {
            new PlasmaConsumableHalComponent(),
            new PlasmaTorchHalComponent(),
            new PlasmaThcSettingsHalComponent(),
            new PlasmaThcHalComponent()
        };
    }

    #region remote machine stuff

    /// <summary>
    /// Order matters here: directory maps and the config file are set before early services start,
    /// and late services are registered only once the remote instance has been found.
    /// IPAddress.Parse throws on a malformed subnet or address, and the netmask is fixed to
    /// 255.255.255.0.
    /// </summary>
    private async Task CreateRemoteServiceScope(MultipleTaskHandler handler, IEnumerable<HalComponent> halComps, string subnet, string remoteAddress, string remoteUuid)
    {
        var settings = new ServiceDiscoverySettings(IPAddress.Parse(subnet), IPAddress.Parse("255.255.255.0"),
            IPAddress.Parse(remoteAddress), "_machinekit._tcp.local.");
        // The new scope is stored on rootScope_ before its services start, so later steps such as
        // StartRemoteServices can reach it there.
        rootScope_.RemoteServiceScope = new RemoteServiceScope(settings);
        MapMachineDirectories(rootScope_.RemoteServiceScope);
        rootScope_.RemoteServiceScope.StartEarlyServices();
        var instance =
            await FindRemoteInstance(remoteUuid, handler, rootScope_.RemoteServiceScope.ServiceDiscoveryManager.BroadcastServices);
        rootScope_.RemoteServiceScope.RegisterLateServices(halComps, instance);
    }

    /// <summary>
    /// The NC directory is mirrored both ways, and the EtherCAT configuration generated beside the
    /// machine files is the one the controller's master is given.
    /// </summary>
    private void MapMachineDirectories(RemoteServiceScope scope)
    {
        // Directory paths come from the machine config scope already held on rootScope_.
        var config = rootScope_.MachineConfigScope;
        // The two true flags are the two directions of the mirror described above.
        scope.DirMapIrp.Add(new RemoteDirectoryMap(
            new RemoteDirectoryConfigMap(RemoteDirectoryMap.NcFilesType, config.LocalNcDirectory, config.RemoteNcDirectory), true, true));
        // The file path is built by concatenation, so LocalConfigDirectory has to end with a
        // separator for the file to sit inside it.
        scope.MksConfigFileObservable = new System.IO.FileInfo(config.LocalConfigDirectory + "machine-ec.xml");
    }

    /// <summary>
    /// Fetches remote BellefenInstance. The instance is being observed as it might not be found immediately.
    /// </summary>
    private async Task<BellefenInstance> GetRemoteInstance(MultipleTaskHandler handler,
        DynamicData.IObservableCache<ServiceDescriptor, string> descriptors, string uuid)
    {
        //always new as remote connection is quite dynamic.
        var instance = new BellefenInstance();

        //wait for and set the remote instance uuid
        bool found = false;
        // The cache is watched for the given key; an Add sets the instance uuid from the
        // descriptor's host uuid once, and a Remove clears the flag so the wait below continues.
        descriptors
            .Watch(uuid)
            .Subscribe(change =>
            {
                if (change.Reason == DynamicData.ChangeReason.Add && !found)
                {
                    instance.Uuid = change.Current.HostUuid;
                    found = true;
                }
                else if (change.Reason == DynamicData.ChangeReason.Remove)
                {
                    found = false;
                }
            });
        // Polls once per second and reports a progress message on each pass until a matching
        // service has been added.
        while (!found)
        {
            handler.Execute(new TaskCommandProgress(this, "Machine remote",
                $"searching for machine with uuid {uuid}"));
            await Task.Delay(TimeSpan.FromSeconds(1));
        }

        // A plain TaskCommand under the same name follows the progress messages once the search
        // ends.
        handler.Execute(new TaskCommand(this, "Machine remote"));

        return instance;
    }

    /// <summary>
    /// Runs the remote start-up steps in order: NC watcher, pull sync, EtherCAT config upload,
    /// remote listing, matching by id, and announcing the config. Each failing step logs a warning,
    /// reports the task as aborted and returns without throwing.
    /// </summary>
    private async Task StartRemoteServices(MultipleTaskHandler handler, RemoteServiceScope scope)
    {
        string taskName = "Remote services";
        handler.Execute(new TaskCommand(this, taskName, 2));
        scope.CommandService.AttachDebugLogging("remote services");
        //start nc config filewatcher so people can edit nc file while running
        var ncDirSync = scope.DirMapIrp.FirstOrDefault(d => d.ConfigMap.FileType == "task-nc-files");
        // The watcher starts only when the NC directory map is mirrored in both directions.
        if (ncDirSync != null && ncDirSync.LocalToRemote && ncDirSync.RemoteToLocal)
        {
            //for times when people edit the files externally
            scope.NcFilesWatcherScope = new RemoteNcWatcherScope(ncDirSync, rootScope_.LocalServiceScope.GetScopeObject<ICommandHandler<SyncRemoteCommand>>());
            // The watcher start is registered with the task handler under this task's name and
            // awaited before the sync.
            await handler.AddTask(scope.NcFilesWatcherScope.StartAsync(), taskName);
        }

        handler.Execute(new TaskCommandProgress(this, taskName, "Syncing files..."));
        //make sure most recent configs are in local dir before file services are started.
        var postsyncResult = await SyncRemoteCommandRunner.ExecuteAsync(
            rootScope_.LocalServiceScope.GetScopeObject<ICommandHandler<SyncRemoteCommand>>(),
            SyncRemoteDirection.Pull,
            timeout: TimeSpan.Zero);
        // A failed pull stops before any upload, so stale local configs are never pushed to the
        // remote.
        if (!postsyncResult.Succeeded)
        {
            log_.Warning("Remote services start skipped because post sync failed: {SyncResult}", postsyncResult);
            handler.Execute(new TaskCommand(this, taskName, $"Aborted, post sync failed: {postsyncResult}", -1, false));
            return;
        }

        //sync from local dir to remote before remote config can be determined via uuid
        handler.Execute(new TaskCommandProgress(this, taskName, $"uploading local mks files to remote at '{scope.MksRemoteConfig.ConfigDir}'"));
        try
        {
            // The upload has to finish before the listing below, otherwise the remote could not
            // list the local file.
            await BellefenDependencyResolver.UploadEthercatConfigsAsync(
                scope.FileClient, scope.MksConfigFileObservable, scope.MksRemoteConfig);
        }
        catch (Exception ex)
        {
            log_.Warning(ex, "Remote services start skipped because file service upload failed");
            handler.Execute(new TaskCommand(this, taskName, $"Aborted, file service upload failed: {ex.GetBaseException().Message}", -1, false));
            return;
        }
        //fetch remote mks config
        handler.Execute(new TaskCommandProgress(this, taskName,
            $"requesting matching uuid config file from remote at '{scope.MksRemoteConfig.ConfigDir}'"));
        List<RemoteFileItem> remoteFileItems;
        try
        {
            // The listing is what the local file item is matched against in the next step.
            remoteFileItems = await BellefenDependencyResolver.GetListingResponseAsync(scope.FileClient, scope.MksRemoteConfig);
        }
        catch (Exception ex)
        {
            log_.Warning(ex, "Remote services start skipped because remote file listing failed");
            handler.Execute(new TaskCommand(this, taskName, $"Aborted, file service listing failed: {ex.GetBaseException().Message}", -1, false));
            return;
        }
        //define local mks file item, which must be contained in fetched remote mks config
        var localFileItem = scope.MksLocalFileItemObservable;
        //match local with remote
        var matchingRemoteFileItem = remoteFileItems.FirstOrDefault(i => i.Id == localFileItem.Id);
        //tell remote about available local mks file item
        //this enables remote commands to create ethercat master on remote called 'local-master'
        if (matchingRemoteFileItem == null)
        {
            log_.Warning("Remote services start skipped because remote file does not match local file {LocalFileId}", localFileItem.Id);
            handler.Execute(new TaskCommand(this, taskName, "Aborted, remote does not have the same file (humantypes), try again after you see the header", -1, false));
            return;
        }

        handler.Execute(new TaskCommandProgress(this, taskName, "Starting remote services..."));
        scope.HalService.AttachHalComponentDebugLogging("remote services");
        // Announcing the matched local file item to the command service is the last step, after
        // which the task is reported as finished.
        BellefenDependencyResolver.AnnounceRemoteEthercatConfig(scope.CommandService, localFileItem);
        handler.Execute(new TaskCommand(this, taskName));
    }

    /// <summary>
    /// Pushes the local files to the remote; throws when the synchronization fails.
    /// </summary>
    private async Task FinalSyncToRemote(MultipleTaskHandler handler, LocalServiceScope scope)
    {
        var taskName = "FinalSync";
        handler.Execute(new TaskCommand(this, taskName, "Final synchronization..."));
        SyncRemoteCommandRunResult result = await SyncRemoteCommandRunner.ExecuteAsync(
            scope.GetScopeObject<ICommandHandler<SyncRemoteCommand>>(),
            SyncRemoteDirection.Push,
            FinalSyncTimeout).ConfigureAwait(true);
        if (!result.Succeeded)
        {
            // Before throwing, the failure is reported to the task handler and logged with the
            // sync result.
            handler.Execute(new TaskCommand(this, taskName, "Final synchronization failed: " + result, -1, false));
            log_.Error("Final sync failed {SyncResult}", result);
            throw new InvalidOperationException("Final synchronization failed: " + result);
        }

        handler.Execute(new TaskCommand(this, taskName));
    }

    #endregion
}
