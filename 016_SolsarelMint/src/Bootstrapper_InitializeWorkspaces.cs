/*
 * Builds the machine GUI's view models from services in the local service scope and gathers them
 * into tabbed workspaces on one MultipleWorkspaceManagerVm. A single MachineControlsVm
 * (workspaceVm) is shared by the plasma, MDI and offset workspaces. The probing and tube wizards
 * go on a second manager, which is wrapped in one wizard workspace on the main manager. Which
 * workspaces and settings view models exist depends on configHasPlasma, a rotary axis, configured
 * probe roles, named HAL GUI components and raw config components. Many view models are also
 * registered in the scope so that later steps can find them, including the settings screen that
 * collects every registered ISettingsVm at the end.
 */
using System;
using System.Linq;
using System.Collections.Generic;
using DynamicData;
using Solsarel.Cnc.Machine.Jogging;
using Solsarel.Cnc.Machine.Override;
using Solsarel.Cnc.Machine.Notifications;
using Solsarel.Cnc.Machine.Lifter;
using Solsarel.Cnc.Machine.Io;
using Solsarel.Cnc.Machine.Jogging.Gui;
using Solsarel.Cnc.Machine.Tooling.Gui;
using Solsarel.Cnc.Machine.Offsets.Work.Gui;
using Solsarel.Cnc.Machine.Pose.Gui;
using Solsarel.Cnc.Machine.Mdi;
using Solsarel.Cnc.Machine.Mdi.Gui;
using Solsarel.Cnc.Machine.Override.Gui;
using Solsarel.Cnc.Machine.Spindle.Gui;
using Solsarel.Cnc.Machine.Notifications.Gui;
using Solsarel.Mint.Workspaces;
using Solsarel.Mint.Workspaces.Plasma;
using Solsarel.Mint.Workspaces.Offsets;
using Solsarel.Mint.Workspaces.Status;
using Solsarel.Mint.Workspaces.Mdi;
using Solsarel.Mint.Scopes;
using Solsarel.Cnc.Machine.Automatic;
using Solsarel.Cnc.Machine.Automatic.Gui;
using Solsarel.Cnc.Machine.Attachments;
using Solsarel.Cnc.Machine.Axis;
using Solsarel.Cnc.Machine.Launching.Gui;
using Solsarel.Cnc.Machine.Homing;
using Solsarel.Cnc.Machine.Offsets.Tooling;
using Solsarel.Cnc.Machine.Offsets.Work;
using Solsarel.Cnc.Machine.Pose;
using Solsarel.Cnc.Machine.Power;
using Solsarel.Cnc.Machine.Probing;
using Solsarel.Cnc.Machine.Spindle;
using Solsarel.Cnc.Machine.Tooling;
using Solsarel.Cnc.Configuration;
using Solsarel.Cnc.Workspaces;
using Solsarel.Cnc.Cam.Wizards;
using Solsarel.Cnc.Cam.Wizards.Cutting;
using Solsarel.Cnc.Interp;
using Solsarel.Cnc.Interp.Gui;
using Solsarel.Cnc.Plasma.Gui;
using Solsarel.Cnc.Plasma;
using Solsarel.Core;
using Solsarel.Core.Gui;
using Solsarel.Core.Command;
using Solsarel.Core.Files;
using Solsarel.Core.Files.MultiDocument;
using Solsarel.Core.Menus;
using Solsarel.Mint.Settings;
using Solsarel.Mint.Settings.Gui;
using Solsarel.SheetCam;
using Solsarel.Mint.Updating;
using Solsarel.Tech.Plasma;
using PlasmaGui = Solsarel.Tech.Plasma.Gui.Selection;
using PlasmaGuiEdit = Solsarel.Tech.Plasma.Gui.Editing;
using MintPlasma = Solsarel.Mint.Workspaces.Plasma;
using PlasmaSettings = Solsarel.Mint.Settings.Gui;
using WorkspaceScopes = Solsarel.Mint.Workspaces;

namespace Solsarel.Mint
{
    public partial class Bootstrapper
    {
        /// <summary>
        /// Called with configHasPlasma, which turns on the plasma workspace, the plasma settings
        /// and editors, and (together with a rotary axis) the tube cut wizard.
        /// </summary>
        private void InitializeWorkspaces(bool configHasPlasma)
        {
            // Every GetScopeObject lookup below reads from this scope, and every
            // RegisterScopeObject writes to it. A view model registered early is therefore visible
            // to later lookups in this method, such as GetAllScopeObjects<ISettingsVm>() near the
            // end.
            var mScope = rootScope_.LocalServiceScope;
            var jogController = mScope.GetScopeObject<JogController>();

            //buildup joystick options
            var buttonLayouts = new Func<IObservableList<AxisJogController>, JogButtonLayoutVm>
                (axisJogControllers =>
                {
                    // Picks a jog button layout from the number of jog axes. Zero to three axes
                    // share the three-button layout. Five axes give MouseJog4L1RBVm, seven give
                    // MouseJog4L3RVm, and eight or more fall to the default MouseJog3L2RVm.
                    switch (axisJogControllers.Count)
                    {
                        case 0:
                        case 1:
                        case 2:
                        case 3: return new MouseJog3LVm();
                        case 4: return new MouseJog3L1RVm();
                        case 5: return new MouseJog4L1RBVm();
                        // With six axes the choice depends on whether any axis has the coordinate
                        // exactly "A" (an ordinal, case-sensitive string compare). The cast gives
                        // both branches of the conditional a common type. Example: axes X, Y, Z,
                        // A, B, C give MouseJog4L2RAVm, while X, Y, Z, U, V, W give
                        // MouseJog4L2RCVm.
                        case 6: return axisJogControllers.Items.FirstOrDefault(x => x.AxisCoordinate == "A") != null
                                ? (JogButtonLayoutVm)new MouseJog4L2RAVm()
                                : new MouseJog4L2RCVm();
                        case 7: return new MouseJog4L3RVm();
                        default: return new MouseJog3L2RVm();
                    }
                });
            // Receives the layout factory itself, not a finished layout, so MouseJogVm decides
            // when to call it with jogController.Axes.
            var mouseJogVm = new MouseJogVm(rootScope_.SchedulerProvider, rootScope_.Translator,
                buttonLayouts, jogController.Axes);
            var jogIncrementSelectionVm = new JogIncrementSelectionVm(
                rootScope_.SchedulerProvider, rootScope_.Translator, jogController);

            // Auto, override, work-offset, status, tool-changer, tool-status and MDI panels are
            // built here once and bundled into workspaceVm below.
            var autoControlVm = new AutoControlVm(rootScope_.SchedulerProvider, rootScope_.Translator,
                mScope.GetScopeObject<IAutoController>());

            var machineOverrideVm = new MachineOverrideVm(
                rootScope_.SchedulerProvider, rootScope_.Translator,
                mScope.GetScopeObject<IOverrideStatus>(),
                mScope.GetScopeObject<ICommandHandler<MachineOverrideCommand>>());

            var workOffsetShortcutVm = new WorkOffsetShortcutVm(
                rootScope_.SchedulerProvider, rootScope_.Translator,
                rootScope_.MachineConfigScope.Axes,
                mScope.GetScopeObject<IWorkOffsetController>(),
                mScope.GetScopeObject<ICommandHandler<MachineMdiCommand>>(),
                mScope.GetScopeObject<AttachmentController>());

            // Shows the active M and G codes from the remote interpreter status topic, together
            // with positions from the position provider.
            var statusVm = new CurrentCommandsVm(rootScope_.SchedulerProvider, rootScope_.Translator,
                mScope.GetScopeObject<IPositionProvider>(), rootScope_.UnitProvider,
                rootScope_.RemoteServiceScope.StatusService.InterpStatusTopic.MCodes,
                rootScope_.RemoteServiceScope.StatusService.InterpStatusTopic.GCodes,
                rootScope_.MachineConfigScope.Axes);

            var toolChangerActionsVm = new ToolChangerActionsVm(
                rootScope_.SchedulerProvider, rootScope_.Translator,
                mScope.GetScopeObject<ICommandHandler<MachineMdiCommand>>(),
                mScope.GetScopeObject<ToolChangerController>());

            // Tool status combines the motion status topic with three observables: the active tool
            // number, the velocity and the remaining delay.
            var statusToolVm = new ToolStatusVm(
                rootScope_.SchedulerProvider, rootScope_.Translator, rootScope_.UnitProvider,
                    rootScope_.RemoteServiceScope.StatusService.MotionStatusTopic,
                    mScope.GetScopeObject<IToolChangeController>().ActiveToolNumberObs,
                    mScope.GetScopeObject<IPositionProvider>().VelocityObs,
                    mScope.GetScopeObject<IPositionProvider>().DelayLeftObs);

            var mdiControlVm = new MdiControlVm(
                    rootScope_.SchedulerProvider, rootScope_.Translator,
                    mScope.GetScopeObject<ICommandHandler<MachineMdiCommand>>(),
                    mScope.GetScopeObject<ICommandHandler<LockKeysCommand>>(),
                    mScope.GetScopeObject<ICommandHandler<MachineStopCommand>>());

            // A null spindle config means no active spindle. SpindleOverrideVm is still
            // constructed in that case, with the null config, and the flags below hide it instead.
            var spindleConfig = GetActiveSpindleConfig();
            var showSpindle = spindleConfig != null;
            var machineSpindleOverrideCommand = new SpindleOverrideVm(
                rootScope_.SchedulerProvider, rootScope_.Translator,
                mScope.GetScopeObject<ICommandHandler<MachineSpindleOverrideCommand>>(),
                spindleConfig);

            // The same showSpindle flag drives the spindle parts of the override panel, the tool
            // status and MachineControlsVm, so all three show or hide together.
            machineOverrideVm.SpindleOverrideVm.IsVisible = showSpindle;
            statusToolVm.ShowSpindleVm = showSpindle;

            // This instance is passed to the plasma, MDI and offset workspaces, so their shared
            // control panels are the same objects with the same state.
            var workspaceVm = new MachineControlsVm(rootScope_.SchedulerProvider, rootScope_.Translator,
                autoControlVm, mdiControlVm, machineOverrideVm, statusVm, mouseJogVm,
                jogIncrementSelectionVm, workOffsetShortcutVm, toolChangerActionsVm, statusToolVm, machineSpindleOverrideCommand,
                showSpindle);
            // If no rotary axis is configured, the inverted flag falls back to false. Render
            // settings are read under the machine's settings scope name, and the "as" cast yields
            // null for any other type. `x != null == true` evaluates as `(x != null) == true`, so
            // the tilt head controller is passed only when a "gui-tilt" HAL GUI component exists,
            // and null otherwise.
            var ncDisplayVm = new MachineAwareNcDisplayVm(rootScope_.SchedulerProvider, rootScope_.Translator,
                mScope.GetScopeObject<IPositionProvider>(),
                mScope.GetScopeObject<ICycleTimeProvider>(),
                mScope.GetScopeObject<INcProgramWorkspace>(),
                mScope.GetScopeObject<NcUserInteractionService>(),
                rootScope_.MachineConfigScope.RotaryAxis?.InvertedAxis.Value ?? false,
                rootScope_.ApplicationSettings.GetSettingsObject(typeof(NcRenderSettings), rootScope_.MachineConfigScope.SettingsScopeName) as NcRenderSettings,
                mScope.GetScopeObject<AttachmentController>(),
                mScope.GetScopeObject<IToolChangeController>(),
                mScope.GetScopeObject<ProbeOffsetController>(),
                null,
                rootScope_.MachineConfigScope.GetHalGuiCompByName("gui-tilt") != null == true ?
                    mScope.GetScopeObject<TiltHeadController>() : null,
                rootScope_.RemoteServiceScope.StatusService.MotionStatusTopic);
            // Registered so other parts can resolve the program flyout; it wraps the same
            // ncDisplayVm that the plasma workspace uses.
            mScope.RegisterScopeObject(typeof(NcProgramFlyoutVm), new NcProgramFlyoutVm(rootScope_.SchedulerProvider, rootScope_.Translator, ncDisplayVm));

            // Applies the common machine-control menu contributions to the global menus before any
            // workspace is created.
            rootScope_.GlobalMenus.MenuContributionComposer.Apply(rootScope_.GlobalMenus.CommonMachineControlMenuContributions);

            // This manager is registered in the scope before any workspace is added to it.
            // Workspaces are then added to it in the order of the AddWorkspaceVm calls below.
            var manager = new MultipleWorkspaceManagerVm(rootScope_.SchedulerProvider, rootScope_.Translator, rootScope_.GlobalMenus);
            mScope.RegisterScopeObject(typeof(MultipleWorkspaceManagerVm), manager);

            if (configHasPlasma)
            {
                // The tech repository manager and the consumable usage controller are shared by
                // the tech selection VM, the assignment dialog handler and the workspace tech
                // selection VM.
                var techRepositoryManager = mScope.GetScopeObject<MultiplePlasmaTechRepositoryManager>();
                var consumableUsageController = mScope.GetScopeObject<PlasmaConsumableUsageController>();
                var techSelectionVm = new PlasmaGui.MultiplePlasmaTechRepositorySelectionVm(
                    mScope.GetScopeObject<PlasmaGui.PlasmaTechSelectionVmCommonServices>(), techRepositoryManager, consumableUsageController);
                // Registers the selection VM in the scope; this is a different instance from the
                // one the tube cut wizard builds later.
                mScope.RegisterScopeObject(typeof(PlasmaGui.MultiplePlasmaTechRepositorySelectionVm), techSelectionVm);
                var techAssignmentDialogHandler = new PlasmaGui.MultiPlasmaTechAssignmentDialogHandler(
                    rootScope_.DialogService, techSelectionVm, techRepositoryManager);
                var workspaceTechSelectionVm = new PlasmaWorkspaceTechSelectionVm(
                    mScope.GetScopeObject<PlasmaGui.PlasmaTechSelectionVmCommonServices>(), techRepositoryManager,
                    consumableUsageController, techAssignmentDialogHandler);
                // The THC HAL component is the first one in the remote HAL service's current items
                // that is a PlasmaThcHalComponent, or null if none is present.
                var thcControlVm = new PlasmaThcControlVm(rootScope_.SchedulerProvider, rootScope_.Translator,
                    rootScope_.UnitProvider, rootScope_.MachineConfigScope.MachineLinearUnits,
                    rootScope_.RemoteServiceScope.HalService.Components.Items.FirstOrDefault(x => x is PlasmaThcHalComponent) as PlasmaThcHalComponent,
                    mScope.GetScopeObject<ICommandHandler<PlasmaThcEdgeModifierCommand>>(),
                    rootScope_.GlobalMenus.MenuVmFactory);
                var torchControlVm = new PlasmaTorchControlVm(rootScope_.SchedulerProvider, rootScope_.Translator,
                    mScope.GetScopeObject<IPlasmaTorchController>(), rootScope_.GlobalMenus.MenuVmFactory);
                // Composes the shared controls, tech selection, THC and torch panels, and
                // ncDisplayVm into the plasma workspace. It is added first, so it comes before MDI
                // when plasma is configured.
                var plasmaWorkspaceVm = new PlasmaWorkspaceVm(rootScope_.SchedulerProvider, rootScope_.Translator,
                    workspaceVm, workspaceTechSelectionVm, thcControlVm, torchControlVm, ncDisplayVm, null);
                manager.AddWorkspaceVm(plasmaWorkspaceVm, "Fire");
                mScope.RegisterScopeObject(typeof(PlasmaWorkspaceVm), plasmaWorkspaceVm);
            }

            // The MDI workspace takes the logging service for MDI commands. LocalServiceScope is
            // the same scope as mScope.
            var mdiVm = new MdiWorkspaceVm(rootScope_.SchedulerProvider, rootScope_.Translator,
                rootScope_.LocalServiceScope.GetScopeObject<ILoggingService<MachineMdiCommand>>(),
                workspaceVm, null);
            manager.AddWorkspaceVm(mdiVm, "AlphaM");

            // The offset workspace edits tool and work offsets, can lock keys, and reuses the
            // shared workspaceVm.
            var offsetVm = new OffsetWorkspaceVm(rootScope_.EditingVmCommonServices,
                rootScope_.LocalServiceScope.GetScopeObject<IToolOffsetController>(),
                rootScope_.LocalServiceScope.GetScopeObject<IWorkOffsetController>(),
                rootScope_.LocalServiceScope.GetScopeObject<ICommandHandler<LockKeysCommand>>(),
                workspaceVm, null);
            manager.AddWorkspaceVm(offsetVm, "AxisArrow");

            // The same notification logging service feeds both the history VM and the tab that
            // contains it.
            var loggingService = mScope.GetScopeObject<ILoggingService<Notification>>();
            var notificationsVm = new NotificationsHistoryVm(loggingService,
                rootScope_.SchedulerProvider, rootScope_.Translator);
            // Added without a second argument, unlike the other workspaces.
            manager.AddWorkspaceVm(new NotificationsTabVm(rootScope_.SchedulerProvider, rootScope_.Translator, notificationsVm, loggingService));

            // May be null; the machine status workspace further down is created only when this
            // lookup returns a controller.
            var outputOverrideController = mScope.GetScopeObject<IDeviceOutputOverrideController>();

            // A separate manager for wizard tabs. It is not registered in the scope and reaches
            // the UI only through WizardWorkspaceVm.
            var wizardManager = new MultipleWorkspaceManagerVm(rootScope_.SchedulerProvider, rootScope_.Translator, rootScope_.GlobalMenus);
            // Creates ".ngc" files under the local file repository root and hands them to the
            // NgcOpenFileCommand handler. Every wizard below receives this handler.
            var createFileHandler = new NcFileCreationHandler(
                rootScope_.SchedulerProvider,
                mScope.GetScopeObject<ICommandHandler<NgcOpenFileCommand>>(),
                rootScope_.FileRepository.LocalRoot.Path,
                ".ngc");
            // Registered as the CreateNcFileCommand handler, so ToolChangerSettingsVm resolves
            // this same instance further down.
            mScope.RegisterScopeObject(typeof(ICommandHandler<CreateNcFileCommand>), createFileHandler);
            var probeOffsetController = mScope.GetScopeObject<ProbeOffsetController>();
            // Looks up the same service type as outputOverrideController, for use by the probe
            // override panel.
            var outputOverrideCommand = mScope.GetScopeObject<IDeviceOutputOverrideController>();

            // New jog and auto-control instances for the wizard workspace, so it does not share
            // these panels with workspaceVm. Both jog VMs still use the same jogController and
            // layout factory.
            var setupMouseJogVm = new MouseJogVm(rootScope_.SchedulerProvider, rootScope_.Translator,
                buttonLayouts, jogController.Axes);
            var setupJogIncrementSelectionVm = new JogIncrementSelectionVm(
                rootScope_.SchedulerProvider, rootScope_.Translator, jogController);
            var setupAutoControlVm = new AutoControlVm(rootScope_.SchedulerProvider, rootScope_.Translator,
                mScope.GetScopeObject<IAutoController>());
            var workProbeOverrideVm = new WorkProbeOverrideVm(rootScope_.SchedulerProvider,
                rootScope_.Translator, probeOffsetController, outputOverrideCommand);
            // Stays null unless a rotary axis is configured. The axis-center, alignment and rotary
            // wizards receive it either way.
            TiltHeadController headController = null;
            // Finds the first axis whose coordinate matches "w" under CompareLowerNoWhitespace, or
            // null if there is none.
            var linearAxisConfig = rootScope_.MachineConfigScope.Axes.FirstOrDefault(x => x.Coordinate.Value.CompareLowerNoWhitespace("w"));
            // True only when that W axis exists and is not marked as faked; only the single-probe
            // wizard uses it.
            var shouldLowerWorkTip = linearAxisConfig != null && !linearAxisConfig.AxisIsFaked;
            if (rootScope_.MachineConfigScope.RotaryAxis != null)
            {
                headController = mScope.GetScopeObject<TiltHeadController>();
            }

            // The four work-probe wizards are added only when a probe with the WorkProbe role
            // exists. The two out values are discarded because only existence matters.
            if (probeOffsetController.TryGetProbeByRole(ProbeRole.WorkProbe, out _, out _))
            {
                // Gauge settings are read with a null scope name, unlike the machine-scoped
                // settings elsewhere. Both the calibration and stress wizards get this object.
                var calibrationGaugeSettings = rootScope_.ApplicationSettings.GetSettingsObject(
                    typeof(CalibrationGaugeSettings), null) as CalibrationGaugeSettings;
                var probeVm = new SingleProbeWizardVm(rootScope_.SchedulerProvider, rootScope_.Translator,
                    rootScope_.UnitProvider, createFileHandler,
                    mScope.GetScopeObject<ICommandHandler<LockKeysCommand>>(),
                    probeOffsetController, mScope.GetScopeObject<IWorkOffsetController>(),
                    mScope.GetScopeObject<INcProgramWorkspace>() as MachineNcProgramWorkspace,
                    mScope.GetScopeObject<IAutoController>(), mScope.GetScopeObject<INcParameterProvider>(),
                    shouldLowerWorkTip);
                wizardManager.AddWorkspaceVm(probeVm, "ArrowExpandRight");

                var cornerProbeVm = new ProbeCornerWizardVm(
                    rootScope_.SchedulerProvider, rootScope_.Translator, rootScope_.UnitProvider, createFileHandler,
                    mScope.GetScopeObject<ICommandHandler<LockKeysCommand>>(),
                    probeOffsetController, mScope.GetScopeObject<IWorkOffsetController>(),
                    mScope.GetScopeObject<INcProgramWorkspace>() as MachineNcProgramWorkspace,
                    mScope.GetScopeObject<IAutoController>(), mScope.GetScopeObject<INcParameterProvider>());
                wizardManager.AddWorkspaceVm(cornerProbeVm, "ArrowTopRight");

                var calibrationVm = new WorkProbeCalibrationWizardVm(
                    rootScope_.SchedulerProvider, rootScope_.Translator, rootScope_.UnitProvider, calibrationGaugeSettings, createFileHandler, 
                    mScope.GetScopeObject<IPositionProvider>(), mScope.GetScopeObject<IWorkOffsetController>(), 
                    probeOffsetController,
                    mScope.GetScopeObject<ICommandHandler<LockKeysCommand>>(), rootScope_.EditingVmCommonServices,
					mScope.GetScopeObject<INcParameterProvider>(),
                    mScope.GetScopeObject<INcProgramWorkspace>() as MachineNcProgramWorkspace,
                    mScope.GetScopeObject<IAutoController>());
                wizardManager.AddWorkspaceVm(calibrationVm, "Crosshairs");

                var stressVm = new WorkProbeStressWizardVm(
                    rootScope_.SchedulerProvider, rootScope_.Translator, rootScope_.UnitProvider, 
                    calibrationGaugeSettings, createFileHandler, 
                    mScope.GetScopeObject<ICommandHandler<LockKeysCommand>>(),
                    probeOffsetController, mScope.GetScopeObject<INcParameterProvider>(),
                    mScope.GetScopeObject<INcProgramWorkspace>() as MachineNcProgramWorkspace,
                    mScope.GetScopeObject<IAutoController>());
                wizardManager.AddWorkspaceVm(stressVm, "Repeat");
            }

            // Axis center and alignment need only some probe: either an Ohmic or a WorkProbe role
            // is enough. With just an Ohmic probe, these two are the only probing wizards added.
            if (probeOffsetController.TryGetProbeByRole(ProbeRole.Ohmic, out _, out _) ||
                probeOffsetController.TryGetProbeByRole(ProbeRole.WorkProbe, out _, out _))
            {
                // headController and linearAxisConfig may each be null here, when there is no
                // rotary axis or no W axis.
                var probeVm = new ProbeAxisCenterWizardVm(rootScope_.SchedulerProvider, rootScope_.Translator,
                    rootScope_.UnitProvider, createFileHandler,
                    mScope.GetScopeObject<ICommandHandler<LockKeysCommand>>(),
                    probeOffsetController, mScope.GetScopeObject<INcParameterProvider>(),
                    mScope.GetScopeObject<IWorkOffsetController>(),
                    mScope.GetScopeObject<INcProgramWorkspace>() as MachineNcProgramWorkspace,
                    mScope.GetScopeObject<IAutoController>(),
                    headController, linearAxisConfig);
                wizardManager.AddWorkspaceVm(probeVm, "ArrowExpandHorizontal");

                var probeAlignmentVm = new ProbeAxisAlignmentWizardVm(rootScope_.SchedulerProvider,
                    rootScope_.Translator, rootScope_.UnitProvider, createFileHandler,
                    mScope.GetScopeObject<ICommandHandler<LockKeysCommand>>(),
                    probeOffsetController, mScope.GetScopeObject<INcParameterProvider>(),
                    mScope.GetScopeObject<IWorkOffsetController>(),
                    mScope.GetScopeObject<INcProgramWorkspace>() as MachineNcProgramWorkspace,
                    mScope.GetScopeObject<IAutoController>(),
                    headController, linearAxisConfig);
                wizardManager.AddWorkspaceVm(probeAlignmentVm, "AngleRight");
            }

            // The surface-level, round-tube and rectangular-tube wizards require a rotary axis.
            // They take it directly, along with the possibly null W axis config.
            if (rootScope_.MachineConfigScope.RotaryAxis != null)
            {
				var tiltHeadController = headController;
                var machineAxisConfig = linearAxisConfig;

                var zProbeVm = new ProbeLevelSurfaceWizardVm(rootScope_.SchedulerProvider,
                    rootScope_.Translator, rootScope_.UnitProvider, createFileHandler, rootScope_.MachineConfigScope.RotaryAxis,
                    mScope.GetScopeObject<ICommandHandler<LockKeysCommand>>(),
					tiltHeadController, machineAxisConfig,
                    probeOffsetController, mScope.GetScopeObject<INcParameterProvider>(),
                    mScope.GetScopeObject<IWorkOffsetController>(),
                    mScope.GetScopeObject<INcProgramWorkspace>() as MachineNcProgramWorkspace,
                    mScope.GetScopeObject<IAutoController>());
                wizardManager.AddWorkspaceVm(zProbeVm, "AngleRight");

                var tubeOdVm = new ProbeRoundTubeWizardVm(rootScope_.SchedulerProvider, rootScope_.Translator,
                    rootScope_.UnitProvider, createFileHandler, 
                    rootScope_.MachineConfigScope.RotaryAxis,
                    mScope.GetScopeObject<ICommandHandler<LockKeysCommand>>(),
                    tiltHeadController, machineAxisConfig,
                    probeOffsetController, mScope.GetScopeObject<INcParameterProvider>(),
                    mScope.GetScopeObject<ICommandHandler<NcParameterCommand>>(),
                    mScope.GetScopeObject<IWorkOffsetController>(),
                    mScope.GetScopeObject<INcProgramWorkspace>() as MachineNcProgramWorkspace,
                    mScope.GetScopeObject<IAutoController>());
                wizardManager.AddWorkspaceVm(tubeOdVm, "ArrowDownCircleOutline");

                var tubeIdVm = new ProbeRectangularTubeWizardVm(rootScope_.SchedulerProvider, 
                    rootScope_.Translator,
                    rootScope_.UnitProvider, createFileHandler,
                    rootScope_.MachineConfigScope.RotaryAxis,
                    mScope.GetScopeObject<ICommandHandler<LockKeysCommand>>(),
                    tiltHeadController, machineAxisConfig,
                    probeOffsetController,
					mScope.GetScopeObject<INcParameterProvider>(),
                    mScope.GetScopeObject<ICommandHandler<NcParameterCommand>>(),
                    mScope.GetScopeObject<IWorkOffsetController>(),
                    mScope.GetScopeObject<INcProgramWorkspace>() as MachineNcProgramWorkspace,
                    mScope.GetScopeObject<IAutoController>());
                wizardManager.AddWorkspaceVm(tubeIdVm, "ArrowDownBoldBoxOutline");
            }

            // The tube cut wizard needs both a rotary axis and plasma. Its menu list holds only an
            // empty "FILE_MENU" group.
            if (rootScope_.MachineConfigScope.RotaryAxis != null && configHasPlasma)
            {
                var menuEntries = new List<IMenuEntry>();
                var fileMenu = new MenuGroup("FILE_MENU");
                menuEntries.Add(fileMenu);
                var uiFactory = mScope.GetScopeObject<MultiplePlasmaTechRepositoryManager>();
                // Builds a separate tech selection VM from the repository manager, passing null
                // where the plasma block above passed the consumable usage controller.
                var availableTechData = new PlasmaGui.MultiplePlasmaTechRepositorySelectionVm(
					mScope.GetScopeObject<PlasmaGui.PlasmaTechSelectionVmCommonServices>(), uiFactory, null);
                var plasmaVm = new TubeCutWizardVm(rootScope_.SchedulerProvider, rootScope_.Translator,
                    rootScope_.UnitProvider,
                    createFileHandler, menuEntries, availableTechData,
                    mScope.GetScopeObject<ICommandHandler<LockKeysCommand>>());
                wizardManager.AddWorkspaceVm(plasmaVm, "CircleOutline");
            }

            // If adding tabs did not set an active tab, the first tab becomes active. With no
            // wizards added, FirstOrDefault returns null and ActiveTabVm stays null.
            if (wizardManager.ActiveTabVm == null)
            {
                wizardManager.ActiveTabVm = wizardManager.TabVms.Items.FirstOrDefault();
            }
            // The wizard workspace shares statusVm and machineOverrideVm with the main controls
            // but uses the setup jog and auto instances created above.
            var wizardVm = new WizardWorkspaceVm(rootScope_.SchedulerProvider, rootScope_.Translator, 
                wizardManager, statusVm, machineOverrideVm, setupMouseJogVm, setupJogIncrementSelectionVm, 
                setupAutoControlVm, workProbeOverrideVm);
            manager.AddWorkspaceVm(wizardVm, "AutoFix");

            // The culture settings object is used both to choose the initial workspace and by
            // UserSettingsVm below.
            var settingsCommand = rootScope_.ApplicationSettings.GetSettingsObject(typeof(CultureSettings), null) as CultureSettings;
            // Runs before the plasma editors, the machine status workspace and the settings
            // workspace are added. At this point the manager holds only the optional plasma, MDI,
            // offset, notifications and wizard workspaces.
            SelectInitialWorkspace(manager, settingsCommand);

            // Machine info is only registered in the scope here, not added to the manager as a
            // workspace.
            var machineInfoVm = new MachineInfoVm(rootScope_.SchedulerProvider, rootScope_.Translator,
                rootScope_.MachineConfigScope, mScope.GetScopeObject<ICommandHandler<MachineFlashEditCommand>>(),
                rootScope_.RemoteMachine, rootScope_.RemoteControlConfig);
            mScope.RegisterScopeObject(typeof(MachineInfoVm), machineInfoVm);

            // Receives the IDefaultWorkspace objects registered in the scope at this moment;
            // objects registered later are not included.
            var userSettingsVm = new UserSettingsVm(rootScope_.SchedulerProvider, rootScope_.Translator, rootScope_.UnitProvider,
                settingsCommand, mScope.GetAllScopeObjects<IDefaultWorkspace>());
            mScope.RegisterScopeObject(typeof(UserSettingsVm), userSettingsVm);

            // From here, settings view models are registered under their own types. MainSettingsVm
            // later collects those that are also registered as ISettingsVm.
            var attachmentVm = new AttachmentSettingsVm(rootScope_.EditingVmCommonServices,
                mScope.GetScopeObject<ICommandHandler<MachineAttachmentSettingCommand>>(),
                mScope.GetScopeObject<AttachmentController>());
            mScope.RegisterScopeObject(typeof(AttachmentSettingsVm), attachmentVm);
            

			// Uses the same "gui-tilt" HAL GUI component test as the tilt argument of ncDisplayVm.
			if (rootScope_.MachineConfigScope.GetHalGuiCompByName("gui-tilt") != null == true)
			{
				var tiltVm = new TiltHeadSettingsVm(rootScope_.EditingVmCommonServices, 
                    mScope.GetScopeObject<TiltHeadController>());

				mScope.RegisterScopeObject(typeof(TiltHeadSettingsVm), tiltVm);
			}

            // Gets the probe collection from the ProbeOffsetController in the scope.
            var probeSettingsVm = new ProbeSettingsVm(rootScope_.EditingVmCommonServices,
                mScope.GetScopeObject<ICommandHandler<MachineProbeSettingCommand>>(),
                mScope.GetScopeObject<ProbeOffsetController>().Probes);
            mScope.RegisterScopeObject(typeof(ProbeSettingsVm), probeSettingsVm);

            var axisNames = rootScope_.MachineConfigScope.Axes;
            // Receives the configured axes, the keyboard controller, the key command registry and
            // every KeyMap object in the scope.
            var inputBindingSettingsVm = new InputBindingSettingsVm(rootScope_.EditingVmCommonServices, 
                axisNames, mScope.GetScopeObject<KeyboardController>(),
                mScope.GetScopeObject<IMachineKeyCommandRegistry>(), mScope.GetAllScopeObjects<KeyMap>());
            mScope.RegisterScopeObject(typeof(InputBindingSettingsVm), inputBindingSettingsVm);

            // Resolves the CreateNcFileCommand handler, which is the createFileHandler registered
            // above. That registration must therefore come earlier.
            var changerSettingsVM = new ToolChangerSettingsVm(rootScope_.EditingVmCommonServices, 
                mScope.GetScopeObject<ToolChangerController>(),
                mScope.GetScopeObject<IPositionProvider>(),
                mScope.GetScopeObject<ICommandHandler<CreateNcFileCommand>>());
            mScope.RegisterScopeObject(typeof(ToolChangerSettingsVm), changerSettingsVM);
            // Plasma settings, THC settings and three plasma editor workspaces exist only when the
            // config has plasma.
            if (configHasPlasma)
            {
                var multipleTechRepos = mScope.GetScopeObject<MultiplePlasmaTechRepositoryManager>();
                // Uses the repository manager's available repositories with the open and close
                // file handlers for plasma tech repositories. PLASMA_WORK_DIR is also passed to
                // the statistics workspace.
                var settingsVm = new PlasmaSettings.PlasmaSettingsVm(rootScope_.SchedulerProvider, rootScope_.Translator,
                    multipleTechRepos.AvailableTechRepositories,
                    mScope.GetScopeObject<ICommandHandler<OpenFileCommand<PlasmaTechRepository>>>(),
                    mScope.GetScopeObject<ICommandHandler<CloseFileCommand<PlasmaTechRepository>>>(),
                    PLASMA_WORK_DIR);
                mScope.RegisterScopeObject(typeof(PlasmaSettings.PlasmaSettingsVm), settingsVm);

                // The THC global settings VM pairs the first PlasmaThcSettingsHalComponent (or
                // null) with ThcGlobalSettings read under the machine's settings scope name.
                var thcSettingsVm = new PlasmaSettings.ThcGlobalSettingsVm(rootScope_.SchedulerProvider, rootScope_.Translator, rootScope_.UnitProvider,
					rootScope_.RemoteServiceScope.HalService.Components.Items.FirstOrDefault(x => x is PlasmaThcSettingsHalComponent) as PlasmaThcSettingsHalComponent,
					(rootScope_.ApplicationSettings.GetSettingsObject(typeof(ThcGlobalSettings),
						rootScope_.MachineConfigScope.SettingsScopeName) as ThcGlobalSettings));
                mScope.RegisterScopeObject(typeof(PlasmaSettings.ThcGlobalSettingsVm), thcSettingsVm);

                // Builds a "FILE_MENU" group with a translated save entry and a SheetCam tool
                // export entry, then nests it inside a MintFileToolbarGroup group.
                var menuEntries = new List<IMenuEntry>();
                var fileMenu = new MenuGroup("FILE_MENU");
                fileMenu.AddMenuItem(new SaveFileMenuEntry<PlasmaTechRepository>(
                    mScope.GetScopeObject<ICommandHandler<SaveFileCommand<PlasmaTechRepository>>>(),
                    mScope.GetScopeObject<MultiDocumentWorkspace<PlasmaTechRepository>>())
                        { Title = rootScope_.Translator.Translate("Save Plasma Repository") });
                fileMenu.AddMenuItem(new ExportSheetCamToolsMenuEntry(
                    new ExportSheetCamToolsCommandHandler(rootScope_.SchedulerProvider,
                        rootScope_.DialogService, rootScope_.UnitProvider, mScope.GetScopeObject<MultiDocumentWorkspace<PlasmaTechRepository>>(),
                        mScope.GetScopeObject<AttachmentController>())));
                var fileGroup = new MenuGroup(MintFileToolbarGroup);
                fileGroup.AddMenuItem(fileMenu);
                menuEntries.Add(fileGroup);
                // NoCloseCloseHandler is passed as the close handler for the tech repository
                // documents in the editor.
                var editorVm = new MintPlasma.MintMultiPlasmaTechEditorWorkspaceVm(
                    mScope.GetScopeObject<PlasmaGuiEdit.PlasmaTechEditingVmCommonServices>(),
                    mScope.GetScopeObject<MultiDocumentWorkspace<PlasmaTechRepository>>(),
                    new NoCloseCloseHandler<PlasmaTechRepository>(),
                    menuEntries);
                manager.AddWorkspaceVm(editorVm, "Table");
                // Consumable management works on the multi-document workspace of consumable group
                // alias repositories.
                var consumablesEditorVm = new PlasmaGuiEdit.MultiPlasmaConsumableManagementWorkspaceVm(
                    mScope.GetScopeObject<PlasmaGuiEdit.PlasmaTechEditingVmCommonServices>(),
                    mScope.GetScopeObject<MultiDocumentWorkspace<FileConsumableGroupAliasRepository>>());
                manager.AddWorkspaceVm(consumablesEditorVm, "Printer3dNozzle");

                var statisticsVm = new PlasmaGuiEdit.MultiplePlasmaConsumableStatisticsWorkspaceVm(
                    mScope.GetScopeObject<PlasmaGuiEdit.PlasmaTechEditingVmCommonServices>(),
                    mScope.GetScopeObject<MultiplePlasmaTechRepositoryManager>(), 
                    PLASMA_WORK_DIR);
                manager.AddWorkspaceVm(statisticsVm, "TrendingUp");
            }

            // The machine status workspace is created, added and registered only when the output
            // override lookup above returned a controller.
            if (outputOverrideController != null)
            {
                // Receives every MachineAxisStatusHalComponent and SGD7SHalTuningComponent from
                // the HAL service items, and the first EtherCAT diagnostics component or null.
                var machineStatusWorkspaceVm = new MachineStatusWorkspaceVm(
                    rootScope_.SchedulerProvider,
                    rootScope_.Translator,
                    outputOverrideController,
                    mScope.GetScopeObject<IMachinePowerStatus>(),
                    mScope.GetScopeObject<IHomingStatusProvider>(),
                    mScope.GetScopeObject<AutoController>(),
                    mScope.GetScopeObject<LifterController>(),
                    rootScope_.MachineConfigScope.Axes,
                    rootScope_.RemoteServiceScope.StatusService.MotionStatusTopic,
                    rootScope_.RemoteServiceScope.HalService.Components.Items.OfType<MachineAxisStatusHalComponent>(),
                    rootScope_.RemoteServiceScope.HalService.Components.Items.OfType<SGD7SHalTuningComponent>(),
                    mScope.GetScopeObject<IMachineHealthProvider>(),
                    null,
                    rootScope_.RemoteServiceScope.HalService.Components.Items.OfType<EthercatDiagnosticsHalComponent>().FirstOrDefault()
                    );
                manager.AddWorkspaceVm(machineStatusWorkspaceVm, "ClipboardPulseOutline");
                mScope.RegisterScopeObject(typeof(MachineStatusWorkspaceVm), machineStatusWorkspaceVm);
            }

            // Needs both a registered controller and at least one dynamic axis config; an empty
            // config list creates no VM.
            var axisDynamicController = mScope.GetScopeObject<AxisDynamicConfigController>();
            if (axisDynamicController != null && axisDynamicController.AxisDynamicConfigs.Count > 0)
            {
                var axisVm = new AxisDynamicSettingsVm(rootScope_.EditingVmCommonServices,
                    mScope.GetScopeObject<ICommandHandler<MachineDynamicAxisSettingCommand>>(),
                    rootScope_.MachineConfigScope.Axes,
                    axisDynamicController.AxisDynamicConfigs,
                    rootScope_.MachineConfigScope.MachineLinearUnits,
                    rootScope_.MachineConfigScope.MachineAngularUnits);
                mScope.RegisterScopeObject(typeof(AxisDynamicSettingsVm), axisVm);
            }

            // Tube stabilizer settings use the same `!= null == true` test, here for the
            // "gui-tube-stab" component.
            if (rootScope_.MachineConfigScope.GetHalGuiCompByName("gui-tube-stab") != null == true)
            {
                var gslVm = new TubeStabilizerSettingsVm(rootScope_.SchedulerProvider, rootScope_.Translator,
					rootScope_.RemoteServiceScope.HalService.Components.Items.FirstOrDefault(x => x is TubeStabilizerHalComponent) as TubeStabilizerHalComponent,
					rootScope_.ApplicationSettings.GetSettingsObject(typeof(TubeStabilizerSettings),
						rootScope_.MachineConfigScope.SettingsScopeName) as TubeStabilizerSettings);
                mScope.RegisterScopeObject(typeof(TubeStabilizerSettingsVm), gslVm);
            }

            // Drill settings appear only when the raw machine config contains a
            // MachineDrillControlConfig component.
            if (rootScope_.MachineConfigScope.RawConfig.Components.OfType<MachineDrillControlConfig>().FirstOrDefault() != null)
            {
                var drillVm = new DrillSettingsVm(rootScope_.SchedulerProvider, rootScope_.Translator,
					rootScope_.RemoteServiceScope.HalService.Components.Items.FirstOrDefault(x => x is DrillHalComponent) as DrillHalComponent,
					rootScope_.ApplicationSettings.GetSettingsObject(typeof(DrillSettings),
					rootScope_.MachineConfigScope.SettingsScopeName) as DrillSettings);
                mScope.RegisterScopeObject(typeof(DrillSettingsVm), drillVm);
            }
            // Lifter settings appear only when the raw config contains a
            // MachinePositionDependentOutputsConfig component.
            if (rootScope_.MachineConfigScope.RawConfig.Components.FirstOrDefault(x => x is MachinePositionDependentOutputsConfig) != null)
            {
            var lifterSettingsVm = new LifterSettingsVm(rootScope_.EditingVmCommonServices,
                    mScope.GetScopeObject<ICommandHandler<MachineLifterSettingCommand>>(),
                    mScope.GetScopeObject<LifterController>().Lifters);
                mScope.RegisterScopeObject(typeof(LifterSettingsVm), lifterSettingsVm);
            }
            
            // HandleUserInitiatedUpdateCheckAsync is passed as a method group and runs when
            // AboutVm invokes it.
            var aboutVm = new AboutVm(rootScope_.SchedulerProvider, rootScope_.Translator, rootScope_.UpdateManager,
                HandleUserInitiatedUpdateCheckAsync);
            mScope.RegisterScopeObject(typeof(AboutVm), aboutVm);
            // Collects every registered ISettingsVm that is also a VmBase. Any that are not VmBase
            // are dropped, and the rest are cast with "as".
            var generalSetupVm = new MainSettingsVm(rootScope_.SchedulerProvider, rootScope_.Translator,
                mScope.GetScopeObject<ICommandHandler<LockKeysCommand>>(),
                mScope.GetScopeObject<ICommandHandler<SyncRemoteCommand>>(),
                mScope.GetAllScopeObjects<ISettingsVm>().Where(x => x is VmBase).Select(x => x as VmBase));
            // Added last, and with a third argument that no other workspace gets.
            manager.AddWorkspaceVm(generalSetupVm, "CogOutline", "Settings");

            // Built after the final AddWorkspaceVm call, so the manager holds every workspace
            // added in this method when the selector contribution is created.
            rootScope_.GlobalMenus.MenuContributionComposer.Apply(CreateWorkspaceSelectorToolbarContribution(manager));
        }
    }
}
