/*
 * Starts the desktop application: it builds the shared root scope of settings, translation, units,
 * dialogs and clipboard, then brings up one connected machine. On the normal path it takes a
 * single-instance mutex, checks that a local network address matches the configured host, and
 * connects over SSH. It then retries until the remote side is prepared, checks the controller
 * firmware, resolves and syncs the machine config, starts remote and local services, and finally
 * shows the main window. A shim debug path, chosen from the command-line arguments, replaces the
 * network, SSH and firmware steps with temporary local directories and direct service descriptors.
 * Both paths fill the same rootScope_ and finish with the same local service, menu and workspace
 * setup.
 */
using System;
using System.Collections.Generic;
using System.Reflection;
using System.Globalization;
using System.Diagnostics;
using System.IO;
using System.Linq;
using System.Windows;
using System.Net.NetworkInformation;
using System.Reactive;
using System.Reactive.Linq;
using System.Threading;
using System.Threading.Tasks;

using Serilog;
using Serilog.Events;

using Solsarel.Cnc.Machine;
using Solsarel.Cnc.Machine.Automatic;
using Solsarel.Cnc.Machine.Offsets.Tooling;
using Solsarel.Cnc.Machine.Launching;
using Solsarel.Cnc.Machine.Launching.Gui;
using Solsarel.Cnc.Cam;
using Solsarel.Cnc.Configuration;
using Solsarel.Cnc.Core.Settings;
using Solsarel.Cnc.Nc;
using Solsarel.Cnc.Plasma;
using Solsarel.Core;
using Solsarel.Core.Clipboard.Gui.WPF;
using Solsarel.Core.Command;
using Solsarel.Core.Dialog;
using Solsarel.Core.Files;
using Solsarel.Core.Gui;
using Solsarel.Core.Gui.WPF;
using Solsarel.Core.Gui.WPF.Dialog;
using Solsarel.Core.Tasks;
using Solsarel.Core.Translation;
using Solsarel.Core.Units;
using Solsarel.Mint.Popups;
using Solsarel.Mint.Popups.Gui;
using Solsarel.Mint.Scopes;
using Solsarel.Mint.Updating;
using Bellefen.Core;

using Solsarel.Mint.Settings;
using Solsarel.Mint.Diagnostics;

using Renci.SshNet;
using Newtonsoft.Json;
using Path = System.IO.Path;


namespace Solsarel.Mint
{
    public partial class Bootstrapper
    {
        private const String MintFileToolbarGroup = "MINT_FILE_TOOLBAR_GROUP";

        /// <summary>
        /// Passes null on, which the other constructor turns into an empty argument array.
        /// </summary>
        public Bootstrapper() : this(null)
        {
        }

        /// <summary>
        /// Copies the arguments into an array once, so parsing and later reads never enumerate the
        /// caller's sequence again. The shim options are parsed here, before Start runs, because
        /// Start branches on them.
        /// </summary>
        public Bootstrapper(IEnumerable<String> args)
        {
            this.args_ = args?.ToArray() ?? Array.Empty<String>();
            this.shimDebugOptions_ = BellefenShimDebugOptions.Parse(this.args_);
        }

        /// <summary>
        /// Runs the whole startup sequence on the UI thread. Each await hands control back to the
        /// dispatcher, so the splash window keeps updating while remote work runs. Every step that
        /// fails or stops early ends with a return.
        /// </summary>
        public async void Start()
        {
            // A second call returns at once, so resources, views and the mutex are set up only
            // once.
            if (started_)
            {
                return;
            }
            started_ = true;
            // The handler is attached before any other step, so exceptions thrown later in startup
            // reach it.
            Application.Current.DispatcherUnhandledException += Unhandled_Exception;
            // Two serializers are built: this one leaves out properties that hold default values
            // and is used for the application settings. The one below writes defaults too and is
            // used for machine configs and the remote machine.
            var jsonSerializerSettings = new Newtonsoft.Json.JsonSerializerSettings
            {
                Formatting = Formatting.Indented,
                DefaultValueHandling = DefaultValueHandling.Ignore,
            };
            var noDefaultIndentedJsonSerializer = new JsonObjectSerializer(jsonSerializerSettings);

            var jsonSerializerSettings1 = new Newtonsoft.Json.JsonSerializerSettings
            {
                Formatting = Formatting.Indented,
                DefaultValueHandling = DefaultValueHandling.Include,
            };
            var configSerializer = new JsonObjectSerializer (jsonSerializerSettings1);

            rootScope_ = new RootScope {
                ApplicationSettings = new SettingsManager (noDefaultIndentedJsonSerializer),
                SchedulerProvider = new WpfRuntimeSchedulers(),
                UpdateManager = new MintUpdateManager(),
            };
            // Settings types have to be registered before the GetSettingsObject calls below can
            // return them.
            RegisterGlobalSettings (rootScope_.ApplicationSettings);
            SetupApplicationResources ();
            RegisterViews ();
            ConfigureMenuDiagnostics();
            
            rootScope_.GlobalMenus = new MintMachineMenuScope {
                MenuVmFactory = CreateMenuVmFactory (),
            };
            // The culture settings supply both the translator culture and the abbreviation of the
            // user's length unit. Angles are always shown in degrees, whatever the settings say.
            var cultureSettings = rootScope_.ApplicationSettings.GetSettingsObject (typeof(CultureSettings), null) as CultureSettings;
            rootScope_.Translator = new NoTranslationTranslator(new CultureInfo(cultureSettings.CultureKey));
            rootScope_.UnitProvider = new DefaultUnitDetailProvider();
            rootScope_.UnitProvider.AssignUserUnit (UnitDetailType.Millimeter, rootScope_.UnitProvider.GetUnitByAbbreviation (cultureSettings.UserLengthUnit));
            rootScope_.UnitProvider.AssignUserUnit (UnitDetailType.Degree, rootScope_.UnitProvider.GetUnitByAbbreviation ("deg"));
            var connSettings = (rootScope_.ApplicationSettings.GetSettingsObject (typeof(ConnectionSettings), null) as ConnectionSettings);
            var subnet = connSettings.Subnet;
            // The first known host is the single machine address used for the network check, SSH,
            // pinging and the remote service scope.
            var hostnamestr = connSettings.KnownHosts.FirstOrDefault ();
            var psettings = (rootScope_.ApplicationSettings.GetSettingsObject (typeof (PathSettings), null) as PathSettings);

            var dialogService = new WpfDialogService (rootScope_.Translator);
            rootScope_.DialogService = dialogService;
            rootScope_.ClipboardService = new WpfClipboardService ();
            rootScope_.EditingVmCommonServices = new EditingVmCommonServices (
                rootScope_.SchedulerProvider, 
                rootScope_.Translator, 
                rootScope_.ClipboardService, 
                rootScope_.UnitProvider);
            bool created;
            // The named mutex acts as a single-instance guard: created is false when another
            // process already owns the name. It is stored in a static field so it stays alive
            // while the process runs.
            applicationMutex_ = new Mutex(true, appMutexKey_, out created);
            if (!created)
            {
                rootScope_.DialogService.ShowMessageDialog (new DialogDescriptorOkMessageBox ("Error", "MINT is already running.", null, "Error", false));
                Application.Current.Shutdown();
                return;
            }
            // The shim path branches off only after the mutex check, so it skips the network
            // check, SSH preparation, firmware check and popups.
            if (shimDebugOptions_.Enabled)
            {
                await StartWithBellefenShim(psettings, configSerializer);
                return;
            }
            var hostfoundatNetwork = false;
            var network_filter = hostnamestr.Substring (0, hostnamestr.LastIndexOf ("."));
            foreach (var netInt in NetworkInterface.GetAllNetworkInterfaces())
            {
                if (hostfoundatNetwork)
                {
                    break;
                }

                foreach (var unicastIPAddressInformation in netInt.GetIPProperties().UnicastAddresses)
                {
                    if (unicastIPAddressInformation.Address.ToString().StartsWith(network_filter))
                    {
                        hostfoundatNetwork = true;
                        break;
                    }
                }
            }

            // With no matching interface, the user gets the recommended adapter settings and
            // startup stops here, before any SSH object is created.
            if (!hostfoundatNetwork)
            {
                dialogService.ShowMessageDialog(new DialogDescriptorOkMessageBox("Invalid IP Settings", 
                    "No network device with a compatible network address found", 
                    "Assign the following recommended settings to the network device connected with the machine:\r\n\r\nIP: 172.29.215.2\r\nSUBNET: 255.255.255.128\r\nGATEWAY: 172.29.215.3", "Alert", false));
                return;
            }

            #region Configure MachineMainConfig factories

            var machConfFactory = new MachineMainConfigFactory (configSerializer);

            // The flash manager is registered as the handler for MachineFlashEditCommand in the
            // local scope, and it also takes part in config resolution further down.
            var flashMachineManager = new FlashMachineSelectionManager(
                rootScope_.EditingVmCommonServices,
                rootScope_.DialogService,
                psettings.MachineConfigPaths,
                machConfFactory);
            rootScope_.LocalServiceScope.RegisterScopeObject (typeof (ICommandHandler<MachineFlashEditCommand>), flashMachineManager);

            // SSH.NET connection details use the first known host and a fixed account with
            // password authentication.
            var ci_st = new ConnectionInfo (hostnamestr, "mdadmn", 
                new PasswordAuthenticationMethod ("mdadmn", "<SSH_PASSWORD>")
            );
            var remoteMachine = new RemoteMachine (ci_st, configSerializer);
            rootScope_.RemoteMachine = remoteMachine;
            #endregion

            // From here on, closing the splash or any other window does not end the process; only
            // the explicit Shutdown calls do.
            Application.Current.ShutdownMode = ShutdownMode.OnExplicitShutdown;

            // Startup Dialog init
            var startupWatcher = new MultipleTaskHandler ();
            // The splash view model watches startupWatcher, so each task run through that watcher
            // shows up as progress on the splash.
            var splashVm = new Solsarel.Core.Gui.SplashDialogVm (rootScope_.SchedulerProvider, rootScope_.Translator, startupWatcher){
                SplashImagePath = "Images/splash.png",
                BuildVersion = rootScope_.UpdateManager.CurrentVersion
            };
            var splashview = new Solsarel.Core.Gui.WPF.Dialog.SplashDialogView (splashVm);
            (splashview as Window).Closed += Splashview_Closed;
            splashview.Show ();
            // Dialogs raised during startup use the splash as their root window until the main
            // window replaces it.
            dialogService.RootWindow = splashview;

            #region Prepare Remote
            await PrepareLocalMirror (ci_st, startupWatcher); 

            // Load referenced assemblies
            foreach (var assemblyName in Assembly.GetExecutingAssembly().GetReferencedAssemblies())
            {
                // Loads every directly referenced assembly before the remote steps run.
                Assembly.Load(assemblyName);
            }

            // Retries without limit: each pass pings for the host, then prepares the remote side.
            // Any exception from PrepareRemote starts the ping again, and the loop ends only when
            // PrepareRemote completes without throwing.
            while (true)
            {
                await PingSearchForHost (hostnamestr, startupWatcher);
                try
                {
                    await PrepareRemote (remoteMachine, startupWatcher);
                }
                catch
                {
                    continue;
                }
                break;
            }
            #endregion

            #region Resolve Controller Hardware & Firmware
            // The result is read back from rootScope_.RemoteControlConfig, and the checks below
            // also handle it being null.
            await ResolveControlVersion (remoteMachine, startupWatcher);

            var hasValidControlSoftware = false;
            var autoFlashControlVersion = string.Empty;

            // x86_64 controllers are checked with ControlVersionsEqual against the x86
            // requirement, and armv7l controllers with VersionsEqual against the ARM requirement.
            // A null config or any other architecture leaves the software invalid with an empty
            // auto-flash version.
            if (rootScope_.RemoteControlConfig != null)
            {
                if (rootScope_.RemoteControlConfig.Architecture == "x86_64")
                {
                    if (rootScope_.RemoteControlConfig.ControlVersionsEqual (REQUIRED_CONTROL_CONFIG_X86))
                    {
                        hasValidControlSoftware = true;
                        // IsCS1000 is set only on the x86 path, and only after the versions match,
                        // when the gateway type compares equal through CompareLowerNoWhitespace.
                        if (remoteMachine.QueryIoGatewayType().CompareLowerNoWhitespace ("CS1000"))
                        {
                            IsCS1000 = true;
                        }
                    }
                    else
                    {
                        autoFlashControlVersion = REQUIRED_CONTROL_CONFIG_X86.ControllerVersion.VersionString;
                    }
                }
                else if (rootScope_.RemoteControlConfig.Architecture == "armv7l")
                {
                    if (rootScope_.RemoteControlConfig.VersionsEqual (REQUIRED_CONTROL_CONFIG_ARM))
                    {
                        hasValidControlSoftware = true;
                    }
                    else
                    {
                        autoFlashControlVersion = REQUIRED_CONTROL_CONFIG_ARM.ControllerVersion.VersionString;
                    }
                }
            }

            // When the firmware does not match, the external update tool is launched with
            // "autofw=" plus the required version. That version is empty for an unknown
            // architecture or a missing config. The splash is then closed and the application shut
            // down explicitly.
            if (!hasValidControlSoftware)
            {
                dialogService.ShowMessageDialog (new DialogDescriptorOkMessageBox ("Invalid Control Version", "The controller firmware version does not match the required version.", null, "Error", false));
                Process.Start(new ProcessStartInfo("control_update.exe", $"autofw={autoFlashControlVersion}"));
                splashview.Close();
                Application.Current.Shutdown();
                return;
            }
            #endregion

            // MachineMainConfig resolution & Sync to Remote
            await ResolveMachineConfig (remoteMachine, startupWatcher, machConfFactory, flashMachineManager, psettings.MachineConfigPaths);
            // A null scope after resolution means no machine config was settled on, so startup
            // ends.
            if (rootScope_.MachineConfigScope == null)
            {
                splashview.Close();
                Application.Current.Shutdown();
                return;
            }
            // Config files are generated and synced first, then the trace directory is prepared if
            // needed, and only then is the launcher service restarted.
            await GenerateAndSyncConfigFiles (startupWatcher);
            
            if (rootScope_.MachineConfigScope.RawConfig.Components.OfType<MachineTpShadowConfig>().Any())
            {
                rootScope_.RemoteMachine.PrepareTpShadowTraceDirectory(); 
            }
            
            rootScope_.RemoteMachine.RestartLauncherService();

            // Create Remote Service Scope - HAL and Services

            var configHasPlasma = rootScope_.MachineConfigScope.RawConfig.Components.FirstOrDefault (x => x is MachineBtintConfig) != null;

            // Plasma HAL components are appended only when a component of type MachineBtintConfig
            // is present. The same flag later controls the plasma services and workspaces.
            var machHalComponents = CreateHalComponents (rootScope_.MachineConfigScope);
            if (configHasPlasma)
            {
                machHalComponents = AppendPlasmaHalComponents (
                    machHalComponents);
            }

            // The remote scope gets the subnet, the host and the UUID from the flash config, and
            // its services are started before any local service exists.
            await CreateRemoteServiceScope (startupWatcher, machHalComponents, subnet, hostnamestr, rootScope_.MachineConfigScope.FlashConfig.Uuid);
            await StartServicesAsync (startupWatcher, rootScope_.RemoteServiceScope);

            // Services
            var sectionName = "Local Services";
            // A TaskCommand with a description opens the "Local Services" section on the splash,
            // and the same section name with a null description below closes it.
            startupWatcher.Execute (new TaskCommand (this, sectionName, "Initializing local services"));
            CreateLocalServices();
            await StartRemoteServices (startupWatcher, rootScope_.RemoteServiceScope);
            if (configHasPlasma)
            {
                // The path is joined by plain concatenation with no separator added. A root of
                // "C:/m/" and scope "M1" gives "C:/m/M1/plasma/", so the root has to end with a
                // separator.
                PLASMA_WORK_DIR = rootScope_.ApplicationSettings.PerMachineRootPath + rootScope_.MachineConfigScope.SettingsScopeName + "/plasma/";
                CreateLocalPlasmaServices(noDefaultIndentedJsonSerializer);
            }
            startupWatcher.Execute (new TaskCommand (this, sectionName, null));

            CreateGlobalMenus();
            InitializeWorkspaces(configHasPlasma);
            // The main window is built here but shown only after the final sync and the popup
            // check.
            var mainwindowVm = new MainWindowVm (rootScope_.SchedulerProvider, rootScope_.Translator, rootScope_){
                Title  = "MINT - " + rootScope_.MachineConfigScope.RawConfig.MachineName.Value
            };
            var mainWindow = new MainWindow (mainwindowVm);
            await FinalSyncToRemote (startupWatcher, rootScope_.LocalServiceScope);
            // The tool offset controller is flagged as initialized only after the final sync to
            // the remote has finished.
            rootScope_.LocalServiceScope.GetScopeObject<ToolOffsetController>().Initialized = true;

            #region Show popups
            var popupSettings = rootScope_.ApplicationSettings.GetSettingsObject (typeof(UserPopupSettings), null) as UserPopupSettings;
            var popups = new UserPopupsVm (rootScope_.EditingVmCommonServices, popupSettings);
            // Only the first active popup is shown, under the title "Critical Update".
            if (popups.ActivePopups.Count > 0)
            {
                var vm = popups.ActivePopups.First ();
                rootScope_.DialogService.ShowMessageDialog (new DialogDescriptorOkVmBox ("Critical Update", 
                    new UserPopupVm (rootScope_.SchedulerProvider, rootScope_.Translator,  vm)));
            }
            #endregion

            // Once the main window is shown, dialogs move to it as their root and the splash
            // becomes its child, before the splash is closed further down.
            mainWindow.Show();
            dialogService.RootWindow = mainWindow;
            splashview.Owner = mainWindow;
            System.Windows.Application.Current.MainWindow = mainWindow;
            StartUiWatchdog(mainwindowVm);
            // For each of the three latched causes, a monitor's dialog stays blocked when the
            // coordinator handles that cause, and is unblocked otherwise. If there is no
            // coordinator, all three are unblocked.
            var abortCoordinator = rootScope_.LocalServiceScope.GetScopeObject<AbortCauseCoordinator>();
            abortCoordinator?.Start();
            if (!HandlesLatchedCause(abortCoordinator, "head-breakaway"))
            {
                var hbm = rootScope_.LocalServiceScope.GetScopeObject<HeadBreakawayMonitor>();
                if (hbm != null) hbm.DialogBlocked = false;
            }
            if (!HandlesLatchedCause(abortCoordinator, "torch-flameout"))
            {
                var tc = rootScope_.LocalServiceScope.GetScopeObject<PlasmaTorchController>();
                if (tc != null) tc.DialogBlocked = false;
            }
            if (!HandlesLatchedCause(abortCoordinator, "spindle-alarm"))
            {
                var sfm = rootScope_.LocalServiceScope.GetScopeObject<SpindleFaultMonitor>();
                if (sfm != null) sfm.DialogBlocked = false;
            }
            // The closing handler is attached only after setup is complete.
            mainWindow.Closing += Mainwindow_Closing;
            splashview.Close();
            // The update flow runs on the thread pool and is not awaited, so Start returns while
            // it is still running.
            Task.Run(async () =>
            {
                await HandleStartupUpdateFlowAsync();
            });
        }

        /// <summary>
        /// Returns true only when the coordinator exists and its HandlesCause returns true. A null
        /// coordinator yields false.
        /// </summary>
        private static bool HandlesLatchedCause(AbortCauseCoordinator coordinator, string key)
        {
            return coordinator?.HandlesCause(key) == true;
        }

        #region Fields
        private RootScope rootScope_;
        private Boolean shuttingDown_;
        private Boolean started_;
        private int unhandledExceptionReported_;

        /// <summary>
        /// Set only when the machine config contains plasma.
        /// </summary>
        private String PLASMA_WORK_DIR;
        private readonly String[] args_;
        private readonly BellefenShimDebugOptions shimDebugOptions_;
        private UiDispatcherWatchdog uiWatchdog_;

        #endregion Fields
        private static System.Threading.Mutex applicationMutex_;
        private const string appMutexKey_ = "MINTONEAPP";

        private Boolean IsCS1000;
        private const int PRIMARY_HEAD_TOOL_NUM = 41;
        private const int SECONDARY_HEAD_TOOL_NUM = 42;

        /// <summary>
        /// Debug start that has no splash, network check or firmware check. The required x86
        /// controller config is assigned directly. Files are mirrored between two fresh temporary
        /// directories, the machine config comes from a local file, and services are built from
        /// direct descriptors instead of the remote service scope creation.
        /// </summary>
        private async Task StartWithBellefenShim(PathSettings pathSettings, IObjectSerializer configSerializer)
        {
            Log.Warning("Starting MINT with Bellefen shim debug path");
            Application.Current.ShutdownMode = ShutdownMode.OnExplicitShutdown;
            // Assigning the required x86 config makes RemoteControlConfig match the expected
            // controller without querying any hardware.
            rootScope_.RemoteControlConfig = REQUIRED_CONTROL_CONFIG_X86;

            var ci_st = new ConnectionInfo (shimDebugOptions_.Host, "debug",
                new PasswordAuthenticationMethod ("debug", "debug"));
            rootScope_.RemoteMachine = new RemoteMachine (ci_st, configSerializer);
            rootScope_.LocalServiceScope.RegisterScopeObject (
                typeof (ICommandHandler<MachineFlashEditCommand>),
                new ShimMachineFlashEditHandler ());

            var startupWatcher = new MultipleTaskHandler ();
            // Each run gets new, empty local and remote roots, and the mirror maps the remote root
            // onto the path "/tmp/solsarel".
            var localRoot = CreateCleanTempDirectory ("mint-shim-local");
            var remoteRoot = CreateCleanTempDirectory ("mint-shim-remote");
            rootScope_.FileRepository = new RemoteFileRepository (
                new LocalMirrorRemoteFileSystem (remoteRoot, "/tmp/solsarel"),
                localRoot,
                "/tmp/solsarel");

            var configFactory = new MachineMainConfigFactory (configSerializer);
            var configPath = ResolveShimConfigPath (pathSettings, configFactory);
            var shimRequestName = Path.GetFileNameWithoutExtension (configPath);
            // The flash config takes its UUID from the debug options and its request name from the
            // config file name, with fixed machine and control names.
            var flashConfig = new FlashMachineConfig (
                shimDebugOptions_.Uuid,
                shimRequestName,
                "SIM-MACHINE",
                "SIM-CONTROL");
            var overlayedConfigFactory = new OverlayedMachineMainConfig (configFactory);
            overlayedConfigFactory.BuildFromTop (configPath);
            var baseConfig = overlayedConfigFactory.OverlayedConfig;
            // The overlay is built starting from the chosen file, then variants are resolved. If
            // VariantResolver returns null, the unresolved base config is used.
            var resolvedConfig = VariantResolver.Resolve (
                baseConfig,
                flashConfig.Options) ?? baseConfig;
            rootScope_.MachineConfigScope = MachineConfigScope.ResolveMachineConfig (
                flashConfig,
                resolvedConfig,
                rootScope_.UnitProvider,
                rootScope_.FileRepository.LocalRoot.Path,
                rootScope_.FileRepository.RemoteRoot.Path,
                baseConfig.Components.OfType<MachineAttachmentConfig>());

            await GenerateAndSyncConfigFiles (startupWatcher);

            var configHasPlasma = rootScope_.MachineConfigScope.RawConfig.Components
                .FirstOrDefault (x => x is MachineBtintConfig) != null;
            var machHalComponents = CreateHalComponents (rootScope_.MachineConfigScope);
            if (configHasPlasma)
            {
                machHalComponents = AppendPlasmaHalComponents (machHalComponents);
            }

            var remoteServices = DirectBellefenServiceDescriptors.Create (
                shimDebugOptions_);
            rootScope_.RemoteServiceScope = new RemoteServiceScope (remoteServices);
            // Order matters here: directories are mapped and early services started before the
            // direct instance exists, and late services get both the HAL components and that
            // instance.
            MapMachineDirectories (rootScope_.RemoteServiceScope);
            rootScope_.RemoteServiceScope.StartEarlyServices ();
            var mts = rootScope_.RemoteServiceScope.CreateDirectInstance (
                shimDebugOptions_.Hostname,
                shimDebugOptions_.Host,
                shimDebugOptions_.Uuid);
            rootScope_.RemoteServiceScope.RegisterLateServices (machHalComponents, mts);

            CreateLocalServices ();
            await StartRemoteServices (startupWatcher, rootScope_.RemoteServiceScope);
            if (configHasPlasma)
            {
                PLASMA_WORK_DIR = rootScope_.ApplicationSettings.PerMachineRootPath + rootScope_.MachineConfigScope.SettingsScopeName + "/plasma/";
                CreateLocalPlasmaServices (configSerializer);
            }
            CreateGlobalMenus ();
            InitializeWorkspaces (configHasPlasma);

            var mainwindowVm = new MainWindowVm (rootScope_.SchedulerProvider, rootScope_.Translator, rootScope_){
                Title  = "MINT SHIM - " + rootScope_.MachineConfigScope.RawConfig.MachineName.Value
            };
            var mainWindow = new MainWindow (mainwindowVm);
            mainWindow.Show ();
            // The root window is set only when the dialog service really is a WpfDialogService.
            var wpfDialogService = rootScope_.DialogService as WpfDialogService;
            if (wpfDialogService != null)
            {
                wpfDialogService.RootWindow = mainWindow;
            }
            System.Windows.Application.Current.MainWindow = mainWindow;
            StartUiWatchdog(mainwindowVm);
            rootScope_.LocalServiceScope.GetScopeObject<AbortCauseCoordinator>()?.Start();
            var toolController = rootScope_.LocalServiceScope.GetScopeObject<ToolOffsetController>();
            if (toolController != null)
            {
                toolController.Initialized = true;
            }
            mainWindow.Closing += Mainwindow_Closing;
        }

        /// <summary>
        /// An explicit config path from the options wins, and it must exist, otherwise
        /// FileNotFoundException is thrown. Without one, configured machine config paths and
        /// "./cncconfigs/" are searched for files with the factory's extensions. The first path in
        /// sorted order is chosen, so of "a.cfg" and "b.cfg", "a.cfg" wins. No match also throws.
        /// </summary>
        private String ResolveShimConfigPath (PathSettings pathSettings, MachineMainConfigFactory factory)
        {
            if (!String.IsNullOrWhiteSpace (shimDebugOptions_.ConfigPath))
            {
                var explicitPath = Path.GetFullPath (shimDebugOptions_.ConfigPath);
                if (File.Exists (explicitPath))
                {
                    return explicitPath;
                }
                throw new FileNotFoundException (
                    "Bellefen shim debug config not found.",
                    explicitPath);
            }

            var searchPaths = new List<String>();
            if (pathSettings?.MachineConfigPaths != null)
            {
                searchPaths.AddRange (pathSettings.MachineConfigPaths);
            }
            searchPaths.Add ("./cncconfigs/");
            var first = EnumerateAvailableConfigFiles (
                    searchPaths,
                    factory.FileExtensionDescriptor.Extensions)
                .OrderBy (x => x)
                .FirstOrDefault ();
            if (String.IsNullOrWhiteSpace (first))
            {
                throw new FileNotFoundException (
                    "No machine config found for Bellefen shim debug path.");
            }
            return first;
        }

        /// <summary>
        /// The GUID in "N" format adds 32 hex digits without hyphens, so each call creates a new
        /// directory under the system temp path. Nothing in this method deletes it.
        /// </summary>
        private static String CreateCleanTempDirectory (String name)
        {
            var path = Path.Combine (Path.GetTempPath (), name + "-" + Guid.NewGuid ().ToString ("N"));
            Directory.CreateDirectory (path);
            return path;
        }

        /// <summary>
        /// ResourceDictionary.Add throws on a key that already exists, so these resources can be
        /// added only once. The started_ guard in Start makes sure of that.
        /// </summary>
        private void SetupApplicationResources()
        {
            System.Windows.Application.Current.Resources.Add("ControlMargin", new Thickness(2));
            System.Windows.Application.Current.Resources.Add ("AppFontSize", 12.0);
            System.Windows.Application.Current.Resources.Add ("DroFontSize", 14.0);
            System.Windows.Application.Current.Resources.Add ("Jd2ToolbarGroupTitleFontWeight", FontWeights.Normal);
        }
    }
}
