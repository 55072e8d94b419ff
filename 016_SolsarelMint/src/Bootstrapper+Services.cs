/*
 * Builds the machine-side service graph at startup and registers each piece in the local service
 * scope, usually under both its concrete type and the interfaces or command-handler types that
 * other code resolves. Inputs come from three places on rootScope_: the remote service scope
 * (status, command, HAL and message services), the machine configuration, and application settings
 * objects. Order matters: later controllers take earlier ones in their constructors or fetch them
 * back with GetScopeObject, so a registration must come before any lookup of it. Settings-backed
 * controllers are seeded from their settings object and paired with a synchronizer built from the
 * scheduler, the live object and that settings object. Optional hardware such as lifters, the tilt
 * head, the light tower, the drill and the tube stabilizer is wired only when its config section
 * or HAL component exists.
 */
using Solsarel.Cnc.Machine.Automatic;
using Solsarel.Cnc.Machine.Offsets.Tooling;
using Solsarel.Cnc.Machine.Offsets.Work;
using Solsarel.Cnc.Machine.Probing;
using Solsarel.Core.Command;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Windows;

using Path = System.IO.Path;
using Position = Solsarel.Core.Numeric.Position;
using System.Windows.Media.Media3D;
using System.Windows.Input;

using devDept.Velsadex;
using devDept.Velsadex.Entities;
using devDept.Graphics;

using Solsarel.Cnc.Configuration;
using Solsarel.Cnc.Machine.Axis;
using Solsarel.Cnc.Machine.Notifications;
using Solsarel.Cnc.Machine.Pose;
using Solsarel.Cnc.Machine.Files;
using Solsarel.Cnc.Machine.Io;
using Solsarel.Cnc.Machine.Override;
using Solsarel.Cnc.Machine.Jogging;
using Solsarel.Cnc.Machine.Jogging.Gui.WPF;
using Solsarel.Cnc.Machine.Power;
using Solsarel.Cnc.Machine.Lifter;
using Solsarel.Cnc.Machine.Homing;
using Solsarel.Cnc.Machine.Spindle;
using Solsarel.Cnc.Machine.Parking;
using Solsarel.Cnc.Machine.Tooling;
using Solsarel.Cnc.Machine.Indication;
using Solsarel.Cnc.Machine.Attachments;
using Solsarel.Cnc.Machine.Parameters;
using Solsarel.Cnc.Machine.Mdi;
using Solsarel.Cnc.Machine.Bellefen;
using Solsarel.Cnc.Machine.Launching;
using Solsarel.Cnc.Machine.Offsets;

using Solsarel.Cnc.Interp;
using Solsarel.Cnc.Interp.Gui;
using Solsarel.Cnc.Nc;
using Solsarel.Cnc.Nc.Rs274;
using Solsarel.Cnc.Machine;
using Solsarel.Cnc.Machine.Automatic;
using Solsarel.Cnc.Cam;

using Solsarel.Cnc.Plasma;
using Solsarel.SheetCam;
using MahApps.Metro.IconPacks;


using Bellefen.Core;
using Bellefen.Core.Interface;
using Bellefen.Service;

using Solsarel.Core;
using Solsarel.Core.Files;
using Solsarel.Core.Gui;
using Solsarel.Core.Command;
using Solsarel.Core.Reactive;
using Solsarel.Core.Numeric;
using Solsarel.Core.Units;
using Solsarel.Core.Tasks;
using Solsarel.Core.Factory;
using Solsarel.Tech.Plasma;
using ReactiveUI;
using DynamicData;

using Solsarel.Mint;
using Solsarel.Mint.Settings;
using Solsarel.Mint.Scopes;
using Serilog;
using Serilog.Sinks.File;

using System.Collections.Concurrent;
using System.Reactive.Concurrency;
using System.Reactive.Linq;
using System.Security.Cryptography.X509Certificates;

namespace Solsarel.Mint {
    public partial class Bootstrapper {

        /// <summary>
        /// Runs once and wires everything in one pass. Several lookups use the ! operator: the
        /// emergency HAL component, CultureSettings, ToolChangerSettings, AttachmentSettings, the
        /// tool changer HAL component, and a probe Role. When one of these is missing, a
        /// NullReferenceException ends the method partway, after some services are already
        /// registered. Two missing pieces throw InvalidOperationException with a message instead: a
        /// configured abort-cause latch without its HAL component, and a trajectory shadow config
        /// when the command service lacks sideband transport.
        /// </summary>
        private void CreateLocalServices() {
            RemoteServiceScope machineService = rootScope_.RemoteServiceScope;
            MachineConfigScope machineConfig = rootScope_.MachineConfigScope;
            LocalServiceScope localServices = rootScope_.LocalServiceScope;

            // First EmergencyHalComponent, or null. The power controller below dereferences it
            // with !, so in practice it must exist. The same component is looked up again further
            // down as machineDebouncedReserved.
            HalComponent? reserved = machineService.HalService.Components.Items.FirstOrDefault(c => c is EmergencyHalComponent);

            // Runs before every GetSettingsObject call in this method.
            RegisterMachineSettings(machineConfig, rootScope_.ApplicationSettings);

            // The same handler instance is also passed to the NC program workspace, so workspace
            // errors and MachineErrorMessageCommand go through one dialog path.
            var errorDialogHandler = new MachineErrorMessageDialogHandler(rootScope_.DialogService);
            localServices.RegisterScopeObject(typeof(ICommandHandler<MachineErrorMessageCommand>), errorDialogHandler);

            // Remote machine messages reach the notification service through the Bellefen adapter.
            // The logging wrapper is then registered as both INotificationService and
            // ILoggingService<Notification>, so both names resolve to one history.
            var loggingService = new LoggingNotificationService(new BellefenNotificationService (machineService.RemoteMessageService));
            // Stored history is restored only when the settings object exists and holds at least
            // one entry. The length limit is assigned before the entries are appended.
            var messageHistory = rootScope_.ApplicationSettings.GetSettingsObject(typeof(NotificationHistorySettings), null) as NotificationHistorySettings;
            if (messageHistory != null && messageHistory.History.Count > 0) {
                loggingService.MaximumLogLength = messageHistory.LogLength;
                loggingService.AppendRangeToHistory(messageHistory.History);
            }
            // Built even when messageHistory is null. The synchronizer receives whatever the
            // settings lookup returned.
            var microSync = new LoggingServiceSettingsSynchronizer<Notification>(rootScope_.SchedulerProvider, loggingService, messageHistory);
            localServices.RegisterScopeObject(typeof(INotificationService), loggingService);
            localServices.RegisterScopeObject(typeof(ILoggingService<Notification>), loggingService);

            // The abort-cause latch and the health provider that depends on it exist only when the
            // machine config contains a MachineAbortCauseLatchConfig. Otherwise
            // abortCauseCoordinator stays null and nothing in this block is registered.
            var abortCauseLatchConfig = machineConfig.RawConfig.Components.OfType<MachineAbortCauseLatchConfig>().FirstOrDefault();
            AbortCauseCoordinator? abortCauseCoordinator = null;
            if (abortCauseLatchConfig != null) {
                var causeComp = machineService.HalService.Components.Items
                    .OfType<AbortCauseHalComponent>()
                    .FirstOrDefault();
                // The latch config is useless without the matching HAL component, so startup stops
                // here with a clear message instead of failing later.
                if (causeComp == null) {
                    throw new InvalidOperationException("Abort cause latch is configured, but gui-cause was not registered with HALTalk.");
                }

                abortCauseCoordinator = new AbortCauseCoordinator(
                    rootScope_.SchedulerProvider,
                    causeComp,
                    abortCauseLatchConfig,
                    rootScope_.DialogService,
                    loggingService);
                localServices.RegisterScopeObject(typeof(AbortCauseCoordinator), abortCauseCoordinator);
                // Four communication sources are monitored: status, command, HAL and message. The
                // last constructor flag is true for the first three and false for message. Head
                // breakaway comes through ?., so it is null if no emergency component was found.
                // The EtherCAT diagnostics component is optional and may be null.
                MachineHealthProvider machineHealthProvider = new(
                    causeComp,
                    abortCauseLatchConfig,
                    (reserved as EmergencyHalComponent)?.HeadBreakaway,
                    new MachineCommunicationHealthSource[] {
                        new("status", "Status", machineService.StatusService, true),
                        new("command", "Command", machineService.CommandService, true),
                        new("hal", "HAL", machineService.HalService, true),
                        new("message", "Message", machineService.RemoteMessageService, false),
                    },
                    machineService.StatusService.TaskStatusTopic,
                    machineService.HalService.Components.Items
                        .OfType<EthercatDiagnosticsHalComponent>()
                        .FirstOrDefault());
                // Registered under both types. The IMachineHealthProvider lookups for the
                // auto-abort input and the light tower depend on this registration, and they fall
                // back when the latch is not configured.
                localServices.RegisterScopeObject(typeof(MachineHealthProvider), machineHealthProvider);
                localServices.RegisterScopeObject(typeof(IMachineHealthProvider), machineHealthProvider);
            }

            // Built from every unit the unit provider offers. It is passed twice to the position
            // converter, filling two separate constructor parameters.
            Solsarel.Cnc.Machine.Bellefen.BellefenUnitDetailConverter unitConverter = new(rootScope_.UnitProvider.GetAvailableUnits());
            Solsarel.Cnc.Machine.Pose.PositionConverter positionConverter = new(
              machineService.StatusService,
              unitConverter,
              unitConverter,
              machineConfig.Axes);
            // Only the IPositionProvider interface is registered. The tool offset, work offset,
            // lifter, attachment HAL and NC workspace code receive positionConverter directly
            // instead.
            localServices.RegisterScopeObject(typeof(IPositionProvider), positionConverter);

            // The manager itself and its ActiveTasks list are registered separately, so consumers
            // can observe running tasks without a reference to the manager. The NGC open-file
            // handler uses this manager.
            var backgroundTaskManager = new BackgroundTaskManager ();
            localServices.RegisterScopeObject(typeof(BackgroundTaskManager), backgroundTaskManager);
            localServices.RegisterScopeObject(typeof(IObservableList<BackgroundTask>), backgroundTaskManager.ActiveTasks);

            // Power reset watches the emergency component's watchdog pin, and its list holds the
            // EmergencyStop and CommsReady inputs. The ! operators make an EmergencyHalComponent
            // mandatory from this point on.
            PowerResetController powerController = new(
                machineService.StatusService,
                machineService.CommandService,
                (reserved as EmergencyHalComponent)!.Watchdog,
                new() { (reserved as EmergencyHalComponent)!.EmergencyStop, (reserved as EmergencyHalComponent)!.CommsReady });
            localServices.RegisterScopeObject(typeof(IMachinePowerStatus), powerController);
            localServices.RegisterScopeObject(typeof(ICommandHandler<MachinePowerCommand>), powerController);

            // Receives the DeviceOutputHalComponent or null when none is registered. The same
            // controller is used later by the device-output pre-run check.
            DeviceOutputOverrideController overrideController = new(machineService.HalService.Components.Items.FirstOrDefault(c => c is DeviceOutputHalComponent) as DeviceOutputHalComponent);
            localServices.RegisterScopeObject(typeof(IDeviceOutputOverrideController), overrideController);
            localServices.RegisterScopeObject(typeof(ICommandHandler<MachineDeviceOutputOverrideCommand>), overrideController);

            // The IO status component is itself the provider, so the HAL object is registered
            // directly under both types, and only when present.
            var machineIoStatus = machineService.HalService.Components.Items.OfType<MachineIoStatusHalComponent>().FirstOrDefault();
            if (machineIoStatus != null) {
                localServices.RegisterScopeObject(typeof(MachineIoStatusHalComponent), machineIoStatus);
                localServices.RegisterScopeObject(typeof(IMachineIoStatusProvider), machineIoStatus);
            }

            // Stays null unless the config has position-dependent outputs and LifterSettings
            // exists. HomingController then receives null and homes without a lifter precheck.
            IHomingPrechecker? homingPrechecker = null;
            if (machineConfig.RawConfig.Components.FirstOrDefault(c => c is MachinePositionDependentOutputsConfig) != null) {
                var lifterSettings = rootScope_.ApplicationSettings.GetSettingsObject(typeof(LifterSettings), null) as LifterSettings;
                if (lifterSettings != null) {
                    // Lifters come from settings, and the HAL settings component may be null when
                    // it is not registered. The prechecker built from this controller is handed to
                    // homing below, so lifters must be constructed before homing.
                    LifterController lifterController = new(
                        machineConfig.MachineLinearUnits,
                        machineService.HalService.Components.Items.FirstOrDefault(c => c is MachinePositionDependentOutputSettingsHalComponent) as MachinePositionDependentOutputSettingsHalComponent,
                        positionConverter,
                        lifterSettings.Lifters);
                    var lifterSync = new LifterSettingsSynchronizer(rootScope_.SchedulerProvider, lifterController.Lifters, lifterSettings);
                    localServices.RegisterScopeObject(typeof(LifterController), lifterController);
                    localServices.RegisterScopeObject(typeof(ICommandHandler<MachineLifterSettingCommand>), lifterController);
                    homingPrechecker = new LifterCanHomePrechecker(rootScope_.DialogService, lifterController);
                }
            }

            // Homing is shared by MDI, the primary attachment handler, parking, auto run and
            // jogging, so it must exist before any of them.
            HomingController homingController = new(
              rootScope_.SchedulerProvider,
              machineConfig.Axes,
              machineService.StatusService,
              machineService.CommandService,
              homingPrechecker);

            localServices.RegisterScopeObject(typeof(IHomingStatusProvider), homingController);
            localServices.RegisterScopeObject(typeof(HomingController), homingController);

            // Despite the variable name this is the feed/motion override controller. It reads
            // machine config and motion status topics and sends through the command service.
            OverrideController overrideSettings = new(
                machineService.StatusService.MachineConfigTopic,
                machineService.StatusService.MotionStatusTopic,
                machineService.CommandService);

            localServices.RegisterScopeObject(typeof(IOverrideStatus), overrideSettings);
            localServices.RegisterScopeObject(typeof(ICommandHandler<MachineOverrideCommand>), overrideSettings);

            // One shared remote-file sync instance. MDI, the NC workspace, auto run, the jog block
            // aggregator and the reset handler all take it, and the parameter and tool file
            // managers attach to it as listeners further down.
            MachinekitRemoteFileRepositorySyncHandler remoteFileSync = new (
                rootScope_.SchedulerProvider, 
                machineService.CommandService,
                machineService.StatusService,
                rootScope_.FileRepository);

            localServices.RegisterScopeObject(typeof(ICommandHandler<SyncRemoteCommand>), remoteFileSync);
            localServices.RegisterScopeObject(typeof(IRemoteSyncDiagnostics), remoteFileSync);

            // One shared jog activity object is handed to MDI, auto and jog controllers so all
            // three see the same state.
            JogActivityStatus jogRuntimeStatus = new();
            localServices.RegisterScopeObject(typeof(JogActivityStatus), jogRuntimeStatus);

            // The raw MDI controller. Parking, work offsets and reset receive this object
            // directly, so their commands do not pass through the history decorator built next.
            var mdiController = new MdiController(
                machineService.StatusService,
                machineService.CommandService,
                homingController,
                remoteFileSync,
                jogRuntimeStatus);

            // The decorator wraps the controller and is what gets registered for
            // ICommandHandler<MachineMdiCommand>. Callers that resolve that handler from the
            // scope, such as the work offset keyboard controller, therefore go through the
            // history.
            var mdiHistory = new MdiHistoryDecorator(mdiController);
            var mdiLogSettings = rootScope_.ApplicationSettings.GetSettingsObject(typeof(MdiHistorySettings), null) as MdiHistorySettings;
            if (mdiLogSettings != null && mdiLogSettings.History.Count > 0) {
                mdiHistory.MaximumLogLength = mdiLogSettings.LogLength;
                mdiHistory.AppendRangeToHistory(mdiLogSettings.History);
            }
            // Same restore-then-sync pattern as the notification history, with MDI commands as the
            // entry type. mdiLogSettings may be null here.
            var mdiHistorySync = new LoggingServiceSettingsSynchronizer<MachineMdiCommand>(rootScope_.SchedulerProvider, mdiHistory, mdiLogSettings);
            localServices.RegisterScopeObject(typeof(ICommandHandler<MachineMdiCommand>), mdiHistory);
            localServices.RegisterScopeObject(typeof(ILoggingService<MachineMdiCommand>), mdiHistory);

            var unitOpt = rootScope_.ApplicationSettings.GetSettingsObject(typeof(CultureSettings), null) as CultureSettings;
            // CultureSettings must exist. Only the exact string "mm" selects G21 (metric). Any
            // other unit, for example "in", or a different spelling or case such as "MM", gives
            // G20 (inch).
            string mdiCmd = unitOpt!.UserLengthUnit == "mm" ? "G21" : "G20";

            // Receives the MDI history decorator and the unit G-code chosen above. It is not
            // registered in the scope.
            var primaryAttachment = new PrimaryAttachmentHandler(
                rootScope_.SchedulerProvider,
                homingController,
                mdiHistory,
                mdiCmd);

            NcParameterManager paramMan = new NcParameterManager();

            var paramOpt = rootScope_.ApplicationSettings.GetSettingsObject(typeof(NcParameterSettings), null) as NcParameterSettings;
            // Stored parameters are applied first, and only when the settings list is non-empty.
            if (paramOpt != null && paramOpt.Parameters.Count > 0) {
                paramMan.SetParameterRange(paramOpt.Parameters);
            }

            // Axis config with index 8, if any. Its max velocity is published as a named NC
            // parameter "_ini[axis_8]max_velocity" with number -1. This runs after the stored
            // parameters are applied.
            var maxAxisConfig = machineConfig.Axes.FirstOrDefault(c => c.Index.Value == 8);
            if (maxAxisConfig != null) {
                paramMan.SetParameterRange(new[] { new NcParameter(-1, maxAxisConfig.MaxVelocity.Value, "_ini[axis_8]max_velocity") });
            }

            var paramSync = new NcParametersSettingsSynchronizer(rootScope_.SchedulerProvider, paramMan, paramOpt);
            // paramMan fills two constructor parameters. Adding the file manager as a listener
            // ties the remote parameter file at ParameterFilePath to remote sync events.
            var remoteParamListener = new BellefenNcParameterFileManager(paramMan, paramMan, machineConfig.ParameterFilePath);
            remoteFileSync.AddListener(remoteParamListener);

            // Not registered on its own. It is added to the composite NC interp sync handler
            // below, together with the tool offset synchronizer.
            NcParameterInterpSynchronizer paramNcSync = new NcParameterInterpSynchronizer(paramMan);
            localServices.RegisterScopeObject(typeof(ICommandHandler<NcParameterCommand>), paramMan);
            localServices.RegisterScopeObject(typeof(INcParameterProvider), paramMan);


            SpindleOverrideController spindleOverrideController = new(
                rootScope_.SchedulerProvider,
                machineService.CommandService,
                machineService.StatusService);

            localServices.RegisterScopeObject(typeof(ICommandHandler<MachineSpindleOverrideCommand>), spindleOverrideController);



            // Parking gets the raw MDI controller, not the history decorator, along with homing
            // and the axis list.
            ParkingCommandHandler parkingController = new(
                rootScope_.SchedulerProvider,
                mdiController,
                homingController,
                machineConfig.Axes);

            localServices.RegisterScopeObject(typeof(ICommandHandler<MachineParkingCommand>), parkingController);


			// Dynamic axis limits exist only when AxisDynamicSettings is present. Stored entries
			// are filtered against the configured axes and units by ResolveApplicableConfigs, and
			// any problems it reports are sent to the Serilog warning log instead of stopping
			// startup.
			var dynamicAxisSettings = rootScope_.ApplicationSettings.GetSettingsObject(typeof(AxisDynamicSettings), null) as AxisDynamicSettings;
            if (dynamicAxisSettings != null) {
                var axisDynamicController = new AxisDynamicConfigController(
                    rootScope_.SchedulerProvider,
				    machineConfig.MachineLinearUnits,
				    machineConfig.MachineAngularUnits,
				    machineService.StatusService.TaskStatusTopic,
				    machineService.CommandService,
				    machineConfig.Axes,
                    AxisDynamicConfigLoader.ResolveApplicableConfigs(
                        dynamicAxisSettings.DynamicAxes,
                        machineConfig.Axes,
                        rootScope_.UnitProvider,
                        message => Log.Warning(message)));
                localServices.RegisterScopeObject(typeof(AxisDynamicConfigController), axisDynamicController);
                localServices.RegisterScopeObject(typeof(ICommandHandler<MachineDynamicAxisSettingCommand>), axisDynamicController);
                var axisDynamicSync = new AxisDynamicSettingsSynchronizer(
                    rootScope_.SchedulerProvider, 
                    axisDynamicController.AxisDynamicConfigs,
                    dynamicAxisSettings);
            }

            // The tool table always has exactly 55 entries, indices 1 through 55 (the loop stops
            // before 56). Stored offsets with indices outside that range are ignored. When an
            // index appears twice, the first match wins.
            List<ToolOffset> tools = new();

            var toolSettings = rootScope_.ApplicationSettings.GetSettingsObject(typeof(ToolTableSettings), null) as ToolTableSettings;
            for (int i = 1; i < 56; i++) {
                var t = toolSettings?.Offsets.FirstOrDefault(c => c.Index == i);
                if (t != null) {
                    // A stored offset without its own unit falls back to the machine's units. For
                    // example, an offset stored with "in" keeps inches, while one with no linear
                    // unit takes the machine linear unit.
                    var offsetLinearUnits = rootScope_.UnitProvider.GetUnitByAbbreviation(t.Offset?.LinearUnits?.Abbreviation ?? machineConfig.MachineLinearUnits.Abbreviation);
                    var offsetAngularUnits = rootScope_.UnitProvider.GetUnitByAbbreviation(t.Offset?.AngularUnits?.Abbreviation ?? machineConfig.MachineAngularUnits.Abbreviation);
                    tools.Add(new ToolOffset(t.Index, new UnitizedPosition(offsetLinearUnits, offsetAngularUnits, t.Offset!.Position), t.Pocket, t.Diameter, t.Description));
                } else {
                    // A missing index gets a zero position in machine units, and its pocket equals
                    // its index. Index 7, for example, becomes tool 7 in pocket 7 with all offsets
                    // zero.
                    tools.Add(new ToolOffset(i, new UnitizedPosition(machineConfig.MachineLinearUnits, machineConfig.MachineAngularUnits, new Position()), i));
                }
            }

            // One availability stream, derived from task and interpreter status, gates offset
            // editing for both tool offsets and work offsets.
            IObservable<bool> taskStatus = 
                OffsetEditAvailability.Observe(
                    machineService.StatusService.TaskStatusTopic, 
                    machineService.StatusService.InterpStatusTopic);

            ToolOffsetController toolOffsetController = new(
                machineService.CommandService,
                machineService.StatusService.IoStatusTopic,
                positionConverter,
                tools,
                taskStatus);
            localServices.RegisterScopeObject(typeof(IToolOffsetController), toolOffsetController);
            localServices.RegisterScopeObject(typeof(ToolOffsetController), toolOffsetController);

            // toolSettings may be null here when no ToolTableSettings object exists.
            var toolTableSync = new ToolTableSettingsSynchronizer(rootScope_.SchedulerProvider, toolOffsetController, toolSettings);

            // May be null. The same lookup is repeated later as tChanger, and that one is
            // dereferenced with !.
            var toolChange = machineService.HalService.Components.Items.FirstOrDefault(c => c is ToolChangerHalComponent) as ToolChangerHalComponent;

            // PRIMARY_HEAD_TOOL_NUM is the same value given to the work offset controller, so both
            // refer to the same primary-head tool entry.
            PrimaryHeadToolOffsetHalController primaryToolOffsetHalController = new(
                toolOffsetController,
                toolChange,
                machineConfig.MachineLinearUnits,
                PRIMARY_HEAD_TOOL_NUM);
            localServices.RegisterScopeObject(typeof(PrimaryHeadToolOffsetHalController), primaryToolOffsetHalController);

            var toolChangerSettings = rootScope_.ApplicationSettings.GetSettingsObject(typeof(ToolChangerSettings), null) as ToolChangerSettings;
            // Reads numbered NC parameters through paramMan and IO status from the status service.
            var toolChangeController = new ToolChangerController(rootScope_.SchedulerProvider, toolChange, machineService.StatusService.IoStatusTopic, paramMan, paramMan.NumberedParameters, machineConfig.MachineLinearUnits, machineConfig.MachineAngularUnits);
            // ToolChangerSettings must exist. Its config is assigned before the synchronizer is
            // built, so the synchronizer starts from the applied state.
            toolChangeController.AssignConfig(toolChangerSettings!.Config);
            var toolChangerSync = new ToolChangerSettingsSynchronizer(rootScope_.SchedulerProvider, toolChangeController, toolChangerSettings);

            localServices.RegisterScopeObject(typeof(IToolChangeController), toolChangeController);
            localServices.RegisterScopeObject(typeof(ToolChangerController), toolChangeController);

            // Combines the tool changer and the tool offsets with dialogs and translation. The
            // trailing 1 and 40 are passed as given.
            var manualToolChange = new ManualToolChangeController(rootScope_.SchedulerProvider, rootScope_.Translator, rootScope_.UnitProvider, rootScope_.DialogService, toolChangeController, toolOffsetController, 1, 40);
            localServices.RegisterScopeObject(typeof(ManualToolChangeController), manualToolChange);

            // Second listener on the shared remote sync. It connects the remote tool file at
            // ToolFilePath to both the offset and changer controllers.
            var remoteToolListener = new BellefenRemoteToolFileManager(toolOffsetController, toolChangeController, machineConfig.ToolFilePath);
            remoteFileSync.AddListener(remoteToolListener);

            ToolOffsetInterpSynchronizer toolOffsetSync = new ToolOffsetInterpSynchronizer(toolOffsetController);

            // Depends on parameters, raw MDI, positions and tool offsets. It is registered only as
            // IWorkOffsetController, and the keyboard controller later resolves it under that
            // type.
            var workOffsetController = new WorkOffsetController(paramMan.NumberedParameters, paramMan, mdiController, positionConverter, toolOffsetController, PRIMARY_HEAD_TOOL_NUM, taskStatus);
            localServices.RegisterScopeObject(typeof(IWorkOffsetController), workOffsetController);

            // May be null. It is still passed to both probe seeding and legacy retirement below.
            var probeSettings = rootScope_.ApplicationSettings.GetSettingsObject(typeof(ProbeSettings), null) as ProbeSettings;

            // Only GPIO probes with ProbeIndex from 0 to 8 inclusive are kept. Probes of other
            // kinds or other indices never reach the probe controller.
            var gpioProbes = machineConfig.RawConfig.Components
                .OfType<MachineProbeConfig>()
                .SelectMany(probe => probe.Probes.OfType<MachineGpioProbeConfig>())
                .Where(probe => probe.ProbeIndex >= 0 && probe.ProbeIndex < 9)
                .ToList();
            var attachmentConfigs = machineConfig.RawConfig.Components.OfType<MachineAttachmentConfig>().ToList();

            // Keyed by probe index. If two probes share an index, the later one in config order
            // replaces the earlier.
            var probeMachineDefinitions = new Dictionary<int, ProbeMachineDef>();

            foreach (MachineGpioProbeConfig gpioProbe in gpioProbes) {
                
                // -1 marks a probe with no attachment and no tool. This is kept when HalName is
                // empty or when no attachment lists that HAL name among its probe keys.
                int attachmentIndex = -1;
                int toolNumber = -1;
                if (!string.IsNullOrEmpty(gpioProbe.HalName))
                {
                    // The first attachment whose probe keys contain this probe's HAL name owns the
                    // probe and supplies its index and tool number.
                    var attachment = attachmentConfigs.FirstOrDefault(a => a.Probes.Any(r => r.Key.Value == gpioProbe.HalName));
                    if (attachment != null)
                    {
                        attachmentIndex = attachment.Index!.Value;
                        toolNumber = attachment.ToolNumber;
                    }
                }

                // Role must be set on every kept probe. The actuation channel name is derived from
                // the probe config by DeviceOutputHal.
                probeMachineDefinitions[gpioProbe.ProbeIndex] = new ProbeMachineDef(attachmentIndex, toolNumber, gpioProbe.EnableMCode, gpioProbe.DisableMCode, gpioProbe.Role!.Value, DeviceOutputHal.GetProbeActuationChannelName(gpioProbe));
            }

            // Seeds use the same filtered GPIO probe list as the machine definitions, so both
            // describe the same index range.
            var probeConfigs = BuildProbeSeeds(machineConfig.MachineLinearUnits, machineConfig.MachineAngularUnits, gpioProbes, probeSettings);

            var probeOffsetController = new ProbeOffsetController(
                machineConfig.MachineLinearUnits,
                machineConfig.MachineAngularUnits,
                paramMan,
                paramMan.NumberedParameters,
                probeConfigs,
                probeMachineDefinitions);

            // Must be registered before the pre-run check lookup further down, which fetches it
            // with GetScopeObject.
            localServices.RegisterScopeObject(typeof(ProbeOffsetController), probeOffsetController);
            localServices.RegisterScopeObject(typeof(ICommandHandler<MachineProbeSettingCommand>), probeOffsetController);

            // Runs only after the probe controller has been built from probeSettings, so the
            // stored values are consumed before any retirement.
            RetireLegacyProbeSettings(
                probeSettings,
                rootScope_.ApplicationSettings,
                rootScope_.MachineConfigScope.SettingsScopeName);

            var attachmentSettings = rootScope_.ApplicationSettings.GetSettingsObject(typeof(AttachmentSettings), null) as AttachmentSettings;

            var attachmentConfigSource = machineConfig.RawConfig.Components.OfType<MachineAttachmentConfig>();

            // AttachmentSettings must exist. Attachments come from the machine config and their
            // parameters from settings.
            AttachmentController attachmentController = new(
                machineConfig.MachineLinearUnits,
                toolOffsetController,
                workOffsetController,
                attachmentConfigSource,
                attachmentSettings!.AttachmentParameters);

            // Only a non-empty setting changes the default. Each attachment's display name is
            // compared with CompareLowerNoWhitespace. The last match in Items wins, and with no
            // match the default stays "Laser Pointer".
            if (!string.IsNullOrEmpty(attachmentSettings.DefaultMeasuringAttachment)) {
                var d = "Laser Pointer";
                foreach (var s in attachmentController.Attachments.Items) {
                    if (attachmentController.GetDisplayName(s).CompareLowerNoWhitespace(attachmentSettings.DefaultMeasuringAttachment))
                        d = attachmentController.GetDisplayName(s);
                }
                attachmentController.DefaultAttachmentName = d;
            }

            var attachmentSync = new AttachmentSettingsSynchronizer(rootScope_.SchedulerProvider, attachmentController, attachmentSettings);


            localServices.RegisterScopeObject(typeof(AttachmentController), attachmentController);
            localServices.RegisterScopeObject(typeof(ICommandHandler<MachineAttachmentSettingCommand>), attachmentController);

            var attachmentHal = machineService.HalService.Components.Items.FirstOrDefault(c => c is AttachmentHalComponent) as AttachmentHalComponent;
            // Not registered. It connects the attachment HAL component, which may be null, to the
            // controllers, and also receives the laser indicator component, or null.
            var attachmentHalController = new AttachmentHalController(rootScope_.SchedulerProvider, attachmentHal, attachmentController, positionConverter, toolChangeController, paramMan, machineService.HalService.Components.Items.FirstOrDefault(c => c is LaserIndicatorHalComponent) as LaserIndicatorHalComponent);

            // One registered handler fans NcInterpSyncCommand out to the tool offset sync first,
            // then the parameter sync. The same composite is given to the interpreter factory.
            var compositeNcOffsets = new CompositeCommandHandler<NcInterpSyncCommand>(rootScope_.SchedulerProvider);
            compositeNcOffsets.AddHandler(toolOffsetSync);
            compositeNcOffsets.AddHandler(paramNcSync);
            localServices.RegisterScopeObject(typeof(ICommandHandler<NcInterpSyncCommand>), compositeNcOffsets);

            // controlling the NCInterp Configuration
            var ncSettings = rootScope_.ApplicationSettings.GetSettingsObject(typeof(Rs274InterpSettings), null) as Rs274InterpSettings;
            // ncSettings may be null when no Rs274InterpSettings object exists.
            Rs274InterpFactory ncInterpFactory = new(rootScope_.UnitProvider, machineConfig.MachineLinearUnits, ncSettings, compositeNcOffsets);

            PlasmaNcRestartBuilder restartBuilder = new(machineConfig.Axes);

            // Local and remote NC directories plus protected file paths, all taken from the
            // machine config.
            var ncWorkspaceConfig = new NcWorkspaceConfig(
                machineConfig.LocalNcDirectory,
                machineConfig.RemoteNcDirectory,
                machineConfig.GetProtectedNcFilePaths());

            // Central NC program holder. It is registered as INcProgramWorkspace and
            // ILastExecutedProvider, then used by auto run, reset and the open-file handler.
            MachineNcProgramWorkspace ncWorkspace = new (
                rootScope_.SchedulerProvider,
                positionConverter,
                ncInterpFactory, 
                machineService.CommandService,
                machineService.StatusService,
                ncWorkspaceConfig,
                remoteFileSync,
                restartBuilder,
                errorDialogHandler);

            localServices.RegisterScopeObject(typeof(INcProgramWorkspace), ncWorkspace);
            localServices.RegisterScopeObject(typeof(ILastExecutedProvider), ncWorkspace);

            NcUserInteractionService ncViewService = new(rootScope_.SchedulerProvider);
            localServices.RegisterScopeObject(typeof(NcUserInteractionService), ncViewService);
            localServices.RegisterScopeObject(typeof(INcDisplayUserSelectionProvider), ncViewService);

            // The device-output override check looks up the probe controller from the scope, which
            // depends on the probe registration above. The composite pre-run handler wraps this
            // checker and is given to the auto controller.
            var preRunCheckHandler = new PreRunCheckHandler(rootScope_.SchedulerProvider, rootScope_.Translator, rootScope_.DialogService);
            preRunCheckHandler.AddCheck(new DeviceOutputOverridePreRunCheck(overrideController, localServices.GetScopeObject<ProbeOffsetController>()));
            var preRunHandler = new CompositePreRunHandler(preRunCheckHandler);

            localServices.RegisterScopeObject(typeof(PreRunCheckHandler), preRunCheckHandler);
            localServices.RegisterScopeObject(typeof(CompositePreRunHandler), preRunHandler);

            var machineDebouncedReserved = machineService.HalService.Components.Items.FirstOrDefault(c => c is EmergencyHalComponent) as EmergencyHalComponent;

            // With the health provider registered, auto run is blocked by its RunBlockInput.
            // Otherwise it falls back to the emergency component's head breakaway input.
            IMachineInput<bool> autoAbortRunBlockInput = localServices.GetScopeObject<IMachineHealthProvider>()?.RunBlockInput
                ?? machineDebouncedReserved!.HeadBreakaway;

            TpShadowCaptureController? tpShadowCaptureController = null;
            // Shadow capture is created only when the config contains MachineTpShadowConfig.
            // Otherwise null is passed to the auto controller.
            if (machineConfig.RawConfig.Components.OfType<MachineTpShadowConfig>().Any()) {
                if (machineService.CommandService is not ICommandSidebandTransport shadowCommandSidebands) {
                    throw new InvalidOperationException(
                        "The command service does not expose the required shadow sideband transport.");
                }

                tpShadowCaptureController = new TpShadowCaptureController(
                    rootScope_.RemoteMachine,
                    new TpShadowBellefenReceiverFactory(shadowCommandSidebands));
                // A capture failure is only logged here. The message records that auto run was
                // stopped and the NC program left unchanged.
                tpShadowCaptureController.Failed += (_, args) => {
                    Log.Error(
                        $"Auto stopped because trajectory shadow capture failed: {args.RemotePath}. " +
                        $"{args.Reason}. The NC program was not changed.");
                };
                localServices.RegisterScopeObject(typeof(TpShadowCaptureController), tpShadowCaptureController);
            }

            // The auto controller combines homing, the workspace, remote sync, pre-run checks, the
            // run-block input, optional shadow capture and jog activity. It also drives the key
            // commands, cycle timer, stop/reset handlers, spindle monitor and light tower.
            var autocont = new AutoController(
                machineService.StatusService,
                machineService.CommandService,
                homingController,
                ncWorkspace,
                remoteFileSync,
                preRunHandler,
                autoAbortRunBlockInput,
                tpShadowCaptureController,
                jogRuntimeStatus);

            localServices.RegisterScopeObject(typeof(IAutoController), autocont);
            localServices.RegisterScopeObject(typeof(AutoController), autocont);

            // Merges the auto controller, head breakaway and remote sync into one jog block
            // stream. JogController consumes that stream.
            MintJogBlockAggregator jogBlockAggregator = new(
                rootScope_.SchedulerProvider,
                autocont,
                machineDebouncedReserved!.HeadBreakaway,
                remoteFileSync);

            JogController? jogController = new(
                rootScope_.SchedulerProvider,
                machineConfig.Axes,
                machineService.StatusService,
                homingController,
                jogBlockAggregator.AggregatedJogBlock,
                machineService.CommandService,
                jogRuntimeStatus);
            localServices.RegisterScopeObject(typeof(JogController), jogController);

            // Declared here but assigned further down, after the keyboard controller it depends on
            // exists.
            MachineResetHandler? resetHandler = null;


            /*
             * Keyboard controllers
             */

            var keyboardLaserComp = machineService.HalService.Components.Items.FirstOrDefault(c => c is LaserIndicatorHalComponent) as LaserIndicatorHalComponent;

            // Wraps the jog controller so key commands can change the jog increment.
            var jogKeyboardController = new JogIncrementKeyboardController(jogController);
            // All three dependencies are resolved from the scope. The MDI handler is the history
            // decorator, because that is what was registered for
            // ICommandHandler<MachineMdiCommand>.
            var workOffsetKeyboardController = new WorkOffsetKeyboardController(
                localServices.GetScopeObject<IWorkOffsetController>(),
                localServices.GetScopeObject<ICommandHandler<MachineMdiCommand>>(),
                localServices.GetScopeObject<AttachmentController>());

            // Run resumes from the start line, step, pause, stop and reload main go to the auto
            // controller with its enable streams. The laser toggle has no action; its enable
            // follows the laser output, or stays off when there is no laser component.
            MachineKeyCommandRegistry keyCommandRegistry = MachineKeyCommandRegistry.CreateDefaultCatalog(
                autoRun: () => autocont.SendRun(0),
                autoStep: autocont.SendStep,
                autoPause: autocont.SendPause,
                autoStop: autocont.SendStop,
                autoReloadMain: autocont.RevertControlToMain,
                autoRunEnabledObs: autocont.RunEnabledObs,
                autoStepEnabledObs: autocont.StepEnabled,
                autoPauseEnabledObs: autocont.PauseEnabled,
                autoStopEnabledObs: autocont.StopEnabledObs,
                autoReloadMainEnabledObs: autocont.RevertControlEnabled,
                laserToggleEnabledObs: keyboardLaserComp?.LaserEnable?.EnabledObs ?? Observable.Return(false),
                jogIncrementController: jogKeyboardController,
                workOffsetKeyboardController: workOffsetKeyboardController);

            // Registered under both the interface and the concrete type, next to the two keyboard
            // helper controllers it contains.
            localServices.RegisterScopeObject(typeof(IMachineKeyCommandRegistry), keyCommandRegistry);
            localServices.RegisterScopeObject(typeof(MachineKeyCommandRegistry), keyCommandRegistry);
            localServices.RegisterScopeObject(typeof(JogIncrementKeyboardController), jogKeyboardController);
            localServices.RegisterScopeObject(typeof(WorkOffsetKeyboardController), workOffsetKeyboardController);

            // Falls back to a fresh settings object when none is stored, so inputBindingSettings
            // is never null after this line.
            var inputBindingSettings = rootScope_.ApplicationSettings.GetSettingsObject(typeof(InputBindingSettings), null) as InputBindingSettings
                ?? new InputBindingSettings();

            // Without a key map, a default arrow-key map with the literal values 0.05, 0.5 and 1.0
            // is used.
            KeyJogConfig keyJogConfig = inputBindingSettings?.Config?.KeyMap != null
                ? inputBindingSettings.Config
                : new(new ArrowJogKeyMap(), 0.05, 0.5, 1.0);

            KeyboardController keyboardController = new(rootScope_.SchedulerProvider, jogController, keyCommandRegistry)
            {
                Config = keyJogConfig
            };

            if (inputBindingSettings != null) {
                // Writes the effective config back, so the settings object matches what the
                // keyboard controller uses even when the default was chosen.
                inputBindingSettings.Config = keyJogConfig;
            }

            // Built after the config is written back, so it starts from the same state as the
            // keyboard controller.
            var inputBindingSync = new InputBindingSettingsSynchronizer(rootScope_.SchedulerProvider, keyboardController, inputBindingSettings);

            localServices.RegisterScopeObject(typeof(ICommandHandler<LockKeysCommand>), keyboardController);
            localServices.RegisterScopeObject(typeof(KeyboardController), keyboardController);

            /*
             * controller for the following machines
             */

            CycleTimeMonitor cycleController = new(rootScope_.SchedulerProvider, autocont);
            // The cycle time monitor observes the auto controller and is exposed only as
            // ICycleTimeProvider.
            localServices.RegisterScopeObject(typeof(ICycleTimeProvider), cycleController);

            // Stop requests are routed to the auto controller.
            MachineStopHandler stopHandler = new(autocont);
            localServices.RegisterScopeObject(typeof(ICommandHandler<MachineStopCommand>), stopHandler);

            // Reset reaches remote sync, auto run, the workspace, the keyboard controller and the
            // raw MDI controller, so every one of them must exist before this line.
            resetHandler = new MachineResetHandler(remoteFileSync, autocont, ncWorkspace, keyboardController, mdiController);
            localServices.RegisterScopeObject(typeof(ICommandHandler<MachineResetCommand>), resetHandler);

            // ToolChange Spindle Monitoring
            var tChanger = machineService.HalService.Components.Items.FirstOrDefault(c => c is ToolChangerHalComponent) as ToolChangerHalComponent;
            // Requires a tool changer HAL component because of the ! operator. The monitor takes
            // its spindle error input and is not registered in the scope.
            SpindleFaultMonitor spindleFaultMonitor = new(rootScope_.SchedulerProvider, tChanger!.SpindleError, autocont, rootScope_.DialogService);


            // Three fixed post-processor metadata providers. The TubeCam provider gets the rotary
            // axis inverted flag, or false when the machine has no rotary axis.
            var ncPostProcessors = new List<INcPostMetaDataProvider>{
                new SheetCamNcPostMetaDataProvider (),
                new GcmXr12NcPostMetaDataProvider(),
                new TubeCamNcPostMetaDataProvider (machineConfig.RotaryAxis?.InvertedAxis.Value ?? false)
            };

            // Uses the same interpreter factory as the workspace.
            MachineNcPreconverter normalizationPreConverter = new(ncInterpFactory, ncPostProcessors);

            // No handlers are added here. It is registered in the scope and passed to the
            // open-file handler.
            CompositeCommandHandler<DoPostNgcLoadedCommand> doPostNgcLoadedHandler = new(rootScope_.SchedulerProvider);
            localServices.RegisterScopeObject(typeof(CompositeCommandHandler<DoPostNgcLoadedCommand>), doPostNgcLoadedHandler);

            // Opening an NGC file runs as a background task through the manager above, and passes
            // through the preconverter before reaching the workspace.
            NgcOpenFileCommandHandler ngcOpenFileHandler = new(backgroundTaskManager, ncWorkspace, rootScope_.DialogService, InterpGuiStrings.NgcFileExtensionDescriptor, normalizationPreConverter, doPostNgcLoadedHandler);
            localServices.RegisterScopeObject(typeof(ICommandHandler<NgcOpenFileCommand>), ngcOpenFileHandler);

            var tubeStabilizer = machineService.HalService.Components.Items.FirstOrDefault(c => c is TubeStabilizerHalComponent) as TubeStabilizerHalComponent;
            if (tubeStabilizer != null) {
                var tubeStabSettings = rootScope_.ApplicationSettings.GetSettingsObject(typeof(TubeStabilizerSettings), null) as TubeStabilizerSettings;
                // The stabilizer pin is set once from settings at startup. TubeStabilizerSettings
                // must exist whenever the HAL component does.
                tubeStabilizer.TubeStabilizerEnable.SetValue(tubeStabSettings!.Enabled);
            }

            var drillAttachment = machineService.HalService.Components.Items.FirstOrDefault(c => c is DrillHalComponent) as DrillHalComponent;
            if (drillAttachment != null) {
                var drillSettings = rootScope_.ApplicationSettings.GetSettingsObject(typeof(DrillSettings), null) as DrillSettings;
                // Drill enable comes from DrillSettings, which must exist when the component is
                // present. The purge target is then set to -1.
                drillAttachment.DrillEnable.SetValue(drillSettings!.Enabled);
                drillAttachment.UserPurgeTarget.SetValue(-1);
            }

            var tl = machineService.HalService.Components.Items.FirstOrDefault(c => c is LightTowerHalComponent) as LightTowerHalComponent;
            if (tl != null) {
                // The light tower reads status, auto run, head breakaway and the health provider.
                // The health provider may be absent when no abort-cause latch is configured.
                LightTowerController lightController = new(rootScope_.SchedulerProvider, machineService.StatusService, autocont, tl, machineDebouncedReserved!.HeadBreakaway, localServices.GetScopeObject<IMachineHealthProvider>());
                localServices.RegisterScopeObject(typeof(LightTowerController), lightController);
            }

            var tiltHead = machineService.HalService.Components.Items.FirstOrDefault(c => c is TiltHeadHalComponent) as TiltHeadHalComponent;
            if (tiltHead != null) {
                var tiltHeadSettings = rootScope_.ApplicationSettings.GetSettingsObject(typeof(TiltHeadSettings), null) as TiltHeadSettings;
                // TiltHeadSettings must exist when the tilt head component is present. The
                // controller also reaches tool and work offsets.
                var tiltController = new TiltHeadController(
                    rootScope_.MachineConfigScope.MachineLinearUnits,
                    tiltHead,
                    toolOffsetController,
                    workOffsetController,
                    tiltHeadSettings!.Config);
                var tiltHeadSync = new TiltHeadSettingsSynchronizer(rootScope_.SchedulerProvider, tiltController, tiltHeadSettings);
                localServices.RegisterScopeObject(typeof(TiltHeadController), tiltController);
                localServices.RegisterScopeObject(typeof(ICommandHandler<MachineTiltHeadSettingCommand>), tiltController);
                // Pushes the current config to the HAL pins immediately after construction and
                // synchronizer setup.
                tiltController.SynchronizeHalPins(tiltController.TiltHeadConfig);
            }
        }
    }
}
