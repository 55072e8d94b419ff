/*
 * Wires plasma cutting support into the application's scopes at startup. CreateLocalPlasmaServices
 * first calls RegisterPlasmaSettings so the plasma and THC settings objects exist, then builds the
 * tech repository manager, document workspaces, serializers and file command handlers. It reloads
 * previously registered repository files and creates controllers over HAL components taken from
 * the remote scope. Each result is registered in the local scope, sometimes under several types.
 * Step order matters because later constructions fetch scope objects registered earlier in the
 * same method, and others that must already be in the local scope.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Reactive.Linq;
using System.Reflection;
using System.Text;
using Bellefen.Core;
using Solsarel.Cnc.Core.Settings;
using Solsarel.Cnc.Interp;
using Solsarel.Cnc.Interp.Gui;
using Solsarel.Cnc.Machine.Automatic;
using Solsarel.Cnc.Machine.Homing;
using Solsarel.Cnc.Machine.Launching;
using Solsarel.Cnc.Machine.Pose;
using Solsarel.Cnc.Machine.Power;
using Solsarel.Cnc.Machine.Tooling;
using Solsarel.Cnc.Plasma;
using Solsarel.Cnc.Plasma.Gui;
using Solsarel.Core;
using Solsarel.Core.Command;
using Solsarel.Core.Dialog;
using Solsarel.Core.Files;
using Solsarel.Core.Files.MultiDocument;
using Solsarel.Core.Gui;
using Solsarel.Core.Translation;
using Solsarel.Mint.Scopes;
using Solsarel.Mint.Settings;
using Solsarel.Mint.Settings.Gui;
using Solsarel.Mint.Workspaces.Plasma;
using Solsarel.Tech.Plasma;
using Solsarel.Tech.Plasma.Gui;
using Solsarel.Tech.Plasma.Gui.Editing;
using Solsarel.Tech.Plasma.Gui.Selection;

namespace Solsarel.Mint
{
	public partial class Bootstrapper
	{
		private static readonly Serilog.ILogger log_ = Serilog.Log.ForContext<Bootstrapper>();

		/// <summary>
		/// Pairs two version requirements with an architecture string; the x86 descriptor leaves
		/// its second requirement null.
		/// </summary>
		private static readonly ControlFirmwareDescriptor REQUIRED_CONTROL_CONFIG_ARM = new ControlFirmwareDescriptor(
			new VersionTuple(5, 5, 0),
			new VersionTuple(3, 8, 0),
			"armv7l");

		private static readonly ControlFirmwareDescriptor REQUIRED_CONTROL_CONFIG_X86 = new ControlFirmwareDescriptor(
			new VersionTuple(5, 5, 0),
			null,
			"x86_64");

		private static readonly TimeSpan FinalSyncTimeout = TimeSpan.FromSeconds(20);

		/// <summary>
		/// Registers each settings type under the machine config scope before looking it up. A
		/// missing plasma object is seeded with a default instance. An existing THC object is
		/// repaired in place, and a missing one is created with the defaults below.
		/// </summary>
		private void RegisterPlasmaSettings(
			MachineConfigScope config,
			ISettingsManager settingsManager)
		{
			// Plasma settings
			settingsManager.RegisterSettingsObjectType(
				typeof(PlasmaSettings),
				config.SettingsScopeName);

			// The lookup passes no forced scope and casts with "as", so a missing object and one
			// of another type both give null, and a fresh default is added.
			PlasmaSettings plasmaSettings =
				settingsManager.GetSettingsObject(
					typeof(PlasmaSettings),
					forceScopeName: null)
				as PlasmaSettings;

			if (plasmaSettings == null)
			{
				settingsManager.AddSettingsObject(
					new PlasmaSettings(),
					scopeName: config.SettingsScopeName);
			}

			// THC settings
			settingsManager.RegisterSettingsObjectType(
				typeof(ThcGlobalSettings),
				config.SettingsScopeName);

			ThcGlobalSettings thc = settingsManager.GetSettingsObject(
				typeof(ThcGlobalSettings),
				forceScopeName: null) as ThcGlobalSettings;

			// Provide backwards compatibility, overwriting anomalous control settings values
			if (thc != null)
			{
				// Instead of picking a hard threshold such that all values in between are considered 
				// overshoot, just restore default in the anomalous case
				if (thc.SamplingVelocityThreshold <= 0.0001 || thc.SamplingVelocityThreshold > 1.0)
				{
					// For example, 0 or 1.2 both fall outside the accepted band (0.0001, 1.0] and
					// become 0.90, while 0.5 is kept.
					thc.SamplingVelocityThreshold = 0.90;
				}

				// Previously-saved files had derivative gains of 99.75, don't bother with min-max ranges 
				if (thc.CorrectionKd > 99.0)
				{
					// A saved 99.75 becomes 25.0; exactly 99.0 is kept because the test is
					// strictly greater.
					thc.CorrectionKd = 25.0;
				}

				// Previously-saved files had proportional gains of 1000, don't bother with min-max range logic here
				if (thc.CorrectionKp > 350.0)
				{
					// A saved 1000 becomes 50.0; exactly 350.0 is kept.
					thc.CorrectionKp = 50.0;
				}

				// Returning here keeps the existing, possibly repaired object, so the defaults
				// below are only used when no THC settings were found.
				return;
			}

			// Kp 50, Kd 25 and threshold 0.9 equal the repair targets above, so repaired and newly
			// created settings agree on those three values.
			thc = new ThcGlobalSettings()
			{
				PlasmaDivisor = 50.0,
				CorrectionKp = 50.0,
				CorrectionKd = 25.0,
				VelocityTolerance = 0.5,
				SamplingVelocityThreshold = 0.9,
				VoltageTolerance = 1.0,
				AutoSampleVoltage = false,

				EnableSoftArcOkay = false,
				SoftArcOkayMs = 100,
				SoftArcOkayVoltage = 65.0,

				FlameoutMs = 1000
			};

			settingsManager.AddSettingsObject(
				thc, 
				scopeName: config.SettingsScopeName);
		}

		/// <summary>
		/// The serializer passed in is shared by the alias factory and serializer and by the tech
		/// factory and serializer.
		/// </summary>
		private void CreateLocalPlasmaServices(
			IObjectSerializer plasmaTechObjectSerializer)
		{
			// Define scope/settings refs 
			LocalServiceScope localServices = rootScope_.LocalServiceScope;
			MachineConfigScope machineConfig = rootScope_.MachineConfigScope;
			RemoteServiceScope remoteServices = rootScope_.RemoteServiceScope;

			// Register plasma settings 
			RegisterPlasmaSettings(
				machineConfig,
				rootScope_.ApplicationSettings);

			// Instantiate plasma tech services
			MultiplePlasmaTechRepositoryManager plasmaTechManager =
				new MultiplePlasmaTechRepositoryManager(
					rootScope_.SchedulerProvider);


			// The same manager instance is registered under its concrete type and, below, as the
			// selection provider, so both lookups resolve to one object.
			localServices.RegisterScopeObject(
				typeof(MultiplePlasmaTechRepositoryManager),
				plasmaTechManager);

			localServices.RegisterScopeObject(
				typeof(IPlasmaTechSelectionProvider),
				plasmaTechManager);

			var plasmaTechWorkspace = new MultiDocumentWorkspace<PlasmaTechRepository>(
				rootScope_.SchedulerProvider);

			localServices.RegisterScopeObject(
				typeof(MultiDocumentWorkspace<PlasmaTechRepository>),
				plasmaTechWorkspace);


			var plasmaAliasWorkspace = new MultiDocumentWorkspace<FileConsumableGroupAliasRepository>(
				rootScope_.SchedulerProvider);

			localServices.RegisterScopeObject(
				typeof(MultiDocumentWorkspace<FileConsumableGroupAliasRepository>),
				plasmaAliasWorkspace);

			var plasmaAliasRepoFactory =
				new FileConsumableGroupAliasRepositoryFactory(plasmaTechObjectSerializer);

			var plasmaAliasRepoSerializer =
				new FileConsumableGroupAliasRepositorySerializer(plasmaTechObjectSerializer);

			localServices.RegisterScopeObject(
				typeof(FileConsumableGroupAliasRepositorySerializer),
				plasmaAliasRepoSerializer);

			// If the descriptor lists no extension, FirstOrDefault yields null and the
			// concatenation below gives just "_alias".
			string plasmaAliasFileExt =
				plasmaAliasRepoSerializer.FileExtensionDescriptor.Extensions.FirstOrDefault();

			string plasmaScanDir = PLASMA_WORK_DIR + "/p";
			string plasmaTknScanPattern = "_alias" + plasmaAliasFileExt;

			new PlasmaTechRepositoryRegistrationHandler(
				plasmaTechManager,
				plasmaTechWorkspace,
				plasmaAliasWorkspace,
				plasmaAliasRepoFactory,
				plasmaScanDir,
				plasmaTknScanPattern);

			var plasmaTechFactory =
				new PlasmaTechRepositoryFactory(
					rootScope_.UnitProvider,
					plasmaTechObjectSerializer);

			var plasmaTechSerializer =
				new PlasmaTechRepositorySerializer(plasmaTechObjectSerializer);

			localServices.RegisterScopeObject(
				typeof(PlasmaTechRepositorySerializer),
				plasmaTechSerializer);

			PlasmaSettings plasmaSettings = 
				rootScope_.ApplicationSettings.GetSettingsObject(
					typeof(PlasmaSettings),
					forceScopeName: null) as PlasmaSettings;

			// When no PlasmaSettings object is found, no repositories are reloaded and the
			// synchronizer below receives null.
			if (plasmaSettings != null)
			{
				if (plasmaSettings.RegisteredPlasmaPaths.Count > 0)
				{
					List<string> failedLoads = new List<string>();

					foreach (var registeredPath in plasmaSettings.RegisteredPlasmaPaths)
					{
						try
						{
							// Only the file name of the stored path is kept and rebased onto
							// PLASMA_WORK_DIR. For example, a stored "/old/dir/t1" loads from
							// PLASMA_WORK_DIR + "/t1" with normalized slashes.
							FileInfo registeredFileInfo = 
								new FileInfo(registeredPath);

							string normRef = 
								(PLASMA_WORK_DIR + "/" + registeredFileInfo.Name).NormalizeFileSlashes();

							PlasmaTechRepository openedRepo = 
								plasmaTechFactory.Create(normRef);

							// The path is set to the rebased reference, and the repository is
							// marked clean because it was just read from disk.
							openedRepo.Path = normRef;
							openedRepo.UnsavedChanges = false;
							
							plasmaTechWorkspace.Add(openedRepo);
						}
						catch
						{
							// Any exception while creating or adding a repository records the
							// original stored path, and the loop moves on to the next one.
							failedLoads.Add(registeredPath);
						}
					}

					// A single dialog reports every failure after the loop, listing one path per
					// line under a translated heading.
					if (failedLoads.Count > 0)
					{
						var loc = rootScope_.Translator;

						var failedFilesMessage = new StringBuilder();
						failedFilesMessage.AppendLine(loc.Translate("Files not loaded:"));

						foreach (var failedPath in failedLoads)
						{
							failedFilesMessage.AppendLine(failedPath);
						}

						rootScope_.DialogService.ShowMessageDialog(
							new DialogDescriptorOkMessageBox(
								loc.Translate("Error"),
								loc.Translate("Unable to load plasma repository"),
								failedFilesMessage.ToString(),
								"Alert"));
					}
				}
			}

			// Initialize synchronizer
			var settingsSynchronizer = new PlasmaSettingsSynchronizer(
				rootScope_.SchedulerProvider,
				plasmaTechWorkspace,
				plasmaSettings);

			// Cleanup
			settingsSynchronizer.CleanupList();

			// Instantiate plasma services
			var consumableUsageLogger =
				new ConsumableGroupUsageLogger(
					PLASMA_WORK_DIR,
					Observable.Interval(TimeSpan.FromSeconds(60)));

			// The usage logger writes under PLASMA_WORK_DIR, driven by a 60-second interval.
			localServices.RegisterScopeObject(
				typeof(ConsumableGroupUsageLogger),
				consumableUsageLogger);

			// Polls on a 500 ms interval and logs through the usage logger registered just above.
			var usageController = new PlasmaConsumableUsageController(
				rootScope_.SchedulerProvider,
				plasmaTechManager,
				plasmaAliasRepoSerializer,
				Observable.Interval(TimeSpan.FromMilliseconds(500)),
				consumableUsageLogger);

			localServices.RegisterScopeObject(
				typeof(PlasmaConsumableUsageController),
				usageController);

			// Register PlasmaConsumableUsageController as the PlasmaTorchStatusUpdateCommand handler
			localServices.RegisterScopeObject(
				typeof(ICommandHandler<PlasmaTorchStatusUpdateCommand>),
				usageController);

			// The HAL component is picked by type with FirstOrDefault and "as", so it is null when
			// none is present. The position provider, tool change controller and NC parameter
			// handler must already be registered in the local scope.
			var plasmaConsumableHalController = 
				new MachinekitPlasmaConsumableHalController(
					rootScope_.SchedulerProvider,
					remoteServices.HalService.Components.Items.FirstOrDefault(
						x => x is PlasmaConsumableHalComponent) as PlasmaConsumableHalComponent,
					plasmaTechManager,
					localServices.GetScopeObject<IPositionProvider>(),
					localServices.GetScopeObject<IToolChangeController>(),
					localServices.GetScopeObject<ICommandHandler<NcParameterCommand>>(),
					PRIMARY_HEAD_TOOL_NUM);

			localServices.RegisterScopeObject(
				typeof(ICommandHandler<PlasmaThcEdgeModifierCommand>),
				plasmaConsumableHalController);

			// Register multi-document plasma file command handlers
			var openPlasmaTechFileHandler = 
				new MultiDocumentOpenFileCommandHandler<PlasmaTechRepository>(
					workspace: plasmaTechWorkspace,
					repoFactory: plasmaTechFactory,
					dialogService: rootScope_.DialogService);

			localServices.RegisterScopeObject(
				typeof(ICommandHandler<OpenFileCommand<PlasmaTechRepository>>),
				openPlasmaTechFileHandler);

			// Saves through the tech repository serializer created above.
			var savePlasmaTechFileHandler =
				new WorkspaceSaveFileHandler<PlasmaTechRepository>(
					workspace: plasmaTechWorkspace,
					dialogService: rootScope_.DialogService,
					fileSerializer: plasmaTechSerializer);

			localServices.RegisterScopeObject(
				typeof(ICommandHandler<SaveFileCommand<PlasmaTechRepository>>),
				savePlasmaTechFileHandler);

			// Receives the save handler instance created just above, so that handler must be built
			// first.
			var closePlasmaTechFileHandler =
				new MultiDocumentCloseFileCommandHandler<PlasmaTechRepository>(
					workspace: plasmaTechWorkspace,
					dialogService: rootScope_.DialogService,
					saveFileHandler: savePlasmaTechFileHandler);

			localServices.RegisterScopeObject(
				typeof(ICommandHandler<CloseFileCommand<PlasmaTechRepository>>),
				closePlasmaTechFileHandler);

			ThcGlobalSettings thcSettings =
				rootScope_.ApplicationSettings.GetSettingsObject(
					typeof(ThcGlobalSettings),
					forceScopeName: null) as ThcGlobalSettings;

			// The THC settings fetched here exist because RegisterPlasmaSettings ran at the start
			// of this method.
			PlasmaThcSettingsHalComponent settingsHal = 
				remoteServices.HalService.Components.Items.FirstOrDefault(
					x => x is PlasmaThcSettingsHalComponent) as PlasmaThcSettingsHalComponent;

			// Pushes the current THC settings values into the HAL component's pins.
			settingsHal.AssignPinsFromSettings(
				thcSettings);


			// Torch controller
			EmergencyHalComponent emergencyHal =
				remoteServices.HalService.Components.Items.FirstOrDefault(
					x => x is EmergencyHalComponent) as EmergencyHalComponent;

			// The PlasmaTorchStatusUpdateCommand handler fetched here resolves to the usage
			// controller registered earlier, so that registration must come first. The duty cycle
			// monitor covers a 600000 ms (10 minute) window and updates every 1000 ms.
			var vm = new PlasmaTorchController(
					rootScope_.SchedulerProvider,
					rootScope_.RemoteServiceScope.HalService.Components.Items.FirstOrDefault(
						x => x is PlasmaTorchHalComponent) as PlasmaTorchHalComponent,
					localServices.GetScopeObject<IMachinePowerStatus>(),
					localServices.GetScopeObject<IHomingStatusProvider>(),
					emergencyHal.HeadBreakaway,
					new PlasmaDutyCycleMonitor(rootScope_.SchedulerProvider)
					{
						PeriodMs = 600000,
						UpdateMs = 1000,
					},
					localServices.GetScopeObject<ICommandHandler<PlasmaTorchStatusUpdateCommand>>(),
					rootScope_.DialogService);

			// One torch controller is registered under its interface and its concrete type.
			localServices.RegisterScopeObject(
				typeof(IPlasmaTorchController),
				vm);

			localServices.RegisterScopeObject(
				typeof(PlasmaTorchController),
				vm);


			// Break-away monitor
			var headBacked = new HeadBreakawayMonitor(
				rootScope_.SchedulerProvider,
				emergencyHal.HeadBreakaway,
				localServices.GetScopeObject<IAutoController>(),
				rootScope_.DialogService);

			// Uses the same HeadBreakaway signal as the torch controller and the pre-run check.
			localServices.RegisterScopeObject(
				typeof(HeadBreakawayMonitor),
				headBacked);


			var plasmaTechEditingFactory =
				new PlasmaTechEditingVmFactory();

			// Registers generic types from the assembly that defines
			// PlasmaTechRepositoryDescription.
			plasmaTechEditingFactory.RegisterGenericTypes(
				Assembly.GetAssembly(typeof(PlasmaTechRepositoryDescription)));

			var plasmaTechEditingServices = new PlasmaTechEditingVmCommonServices(
				rootScope_.SchedulerProvider,
				rootScope_.Translator,
				rootScope_.ClipboardService,
				rootScope_.UnitProvider,
				plasmaTechEditingFactory);

			localServices.RegisterScopeObject(
				typeof(PlasmaTechEditingVmCommonServices),
				plasmaTechEditingServices);


			var machinePlasmaTechEditingFactory =
				new MachinePlasmaTechSelectionVmFactory(
					localServices.GetScopeObject<ICommandHandler<LockKeysCommand>>());

				// Requests for MaterialSelectionVm are answered with a
				// MaterialAndProfileSelectionVm built from the arguments' common services and tech
				// setting controller.
				machinePlasmaTechEditingFactory.Register(
					typeof(MaterialSelectionVm),
					(args) =>
					{
						return new MaterialAndProfileSelectionVm(
							args.CommonServices,
							args.TechSettingController);
					});

			var plasmaTechSelectionServices = new PlasmaTechSelectionVmCommonServices(
				rootScope_.SchedulerProvider,
				rootScope_.Translator,
				rootScope_.UnitProvider,
				machinePlasmaTechEditingFactory);

			localServices.RegisterScopeObject(
				typeof(PlasmaTechSelectionVmCommonServices),
				plasmaTechSelectionServices);


			// Plasma pre-run check
			var plasmaPreRunCheck = new PlasmaPreRunCheck(
				plasmaTechManager,
				emergencyHal.HeadBreakaway);

			// PreRunCheckHandler must already be in the local scope. The added check uses the tech
			// manager and the head breakaway signal.
			localServices.GetScopeObject<PreRunCheckHandler>()
				.AddCheck(plasmaPreRunCheck);

			// Plasma tech post load
			var plasmaPostLoadHandler = new PlasmaTechNgcPostLoadHandler(
				plasmaTechManager);

			// Appended to the composite handler that receives DoPostNgcLoadedCommand, alongside
			// any handlers already in it.
			localServices.GetScopeObject<CompositeCommandHandler<DoPostNgcLoadedCommand>>()
				.AddHandler(plasmaPostLoadHandler);
		}
	}
}
