/*
 * Builds the application's object graph by hand. It registers views with Splat, creates shared
 * services and one SSH connection description, and prepares a fresh local temp directory. Updaters
 * built on these feed five tab view models shown in the main window. Once that window is the
 * application's main window, it queries the controller version. For an autofw=<version> argument
 * it then selects the matching firmware and starts the automatic update without user action.
 */
using Solsarel.Cnc.Configuration;
using Solsarel.Core;
using Solsarel.Core.Dialog;
using Solsarel.Core.Files;
using Solsarel.Core.Gui;
using Solsarel.Core.Gui.WPF;
using Solsarel.Core.Reactive;
using Solsarel.Core.Translation;
using Solsarel.Core.Units;
using Solsarel.Cnc.Machine.Launching.Gui;
using ReactiveUI;
using Splat;
using System;
using System.IO;
using System.Reactive.Disposables;
using System.Reactive.Linq;
using System.Threading;
using System.Windows;
using Solsarel.Core.Clipboard;
using Solsarel.Core.Clipboard.Gui.WPF;
using Solsarel.Core.Gui.WPF.Dialog;
using System.Globalization;
using Newtonsoft.Json.Linq;
using Solsarel.Core.Gui.Tabs;
using Solsarel.Core.Gui.Tabs.WPF;
using Solsarel.Core.Gui.Controls.WPF;
using Solsarel.Cnc.Machine.Launching.Gui.WPF;
using Newtonsoft.Json;
using Solsarel.Cnc.Machine;
using System.Collections.Generic;
using System.Linq;
using ControlUpdateTool.Tint;
using ControlUpdateTool.Flash;
using ControlUpdateTool.Control;
using Renci.SshNet;

namespace ControlUpdateTool
{
    internal class Bootstrapper
    {
        /// <summary>
        /// Assigned in Start. The AutoUpdateView factory in RegisterViews reads this field each
        /// time it creates a view, not at registration, so it is set by the time a view is built.
        /// </summary>
        private ISchedulerProvider schedulerProvider_;


        public void Start(string[] args)
        {
            // Runs first so every view type can be resolved once the main window builds its tabs.
            RegisterViews();

            // One serializer, which includes default values and writes indented JSON, is shared by
            // ControlUpdater, EthercatUpdater and the machine config factory.
            var jsonSerializer = new JsonObjectSerializer(new JsonSerializerSettings()
            {
                DefaultValueHandling = DefaultValueHandling.Include,
                Formatting = Formatting.Indented,
            });

            // An en-us culture is passed to the translator for number formatting.
            var numericsCulture = new CultureInfo("en-us");
            var translator = new NoTranslationTranslator(numericsCulture);

            schedulerProvider_ = new WpfRuntimeSchedulers();

            var detailProvider = new DefaultUnitDetailProvider();
            var clipboardService = new WpfClipboardService();
            var dialogService = new WpfDialogService(translator);

            var logger = new Logger(schedulerProvider_);

            // Bundle of shared services for the view models that take EditingVmCommonServices.
            // AutoUpdateVm takes its scheduler provider and translator from it.
            var editingVmCommon = new EditingVmCommonServices(schedulerProvider_,
                translator, clipboardService, detailProvider);

            // One connection description is shared by the command handler and the SFTP file
            // system, so both reach the same remote account.
            ConnectionInfo connInfo = new ConnectionInfo("172.29.215.3", "updateuser", new PasswordAuthenticationMethod("updateuser", "<ssh-password>"));

            var commandHandler = new RemoteUpdateCommandHandler(schedulerProvider_, connInfo, logger);

            // Prepares a usable local temp directory. An existing one is deleted and then
            // recreated. If deleting or creating throws, a numbered name is tried next:
            // jd2updatemir, then jd2updatemir1, jd2updatemir2 and so on. Path.Combine with one
            // argument returns it unchanged, so the number extends the folder name and does not
            // create a subfolder.
            string tempPathBase = Path.Combine(Path.GetTempPath(), "jd2updatemir");
            string tempPath = tempPathBase;
            int tempi = 1;
            do
            {
                while (Directory.Exists(tempPath))
                {
                    try
                    {
                        Directory.Delete(tempPath, true);
                        // Pauses 100 ms before the while loop checks again whether the directory
                        // is gone.
                        Thread.Sleep(100);
                    }
                    catch (Exception) 
                    {
                        tempPath = Path.Combine(tempPathBase + tempi.ToString());
                        tempi++;
                    }
                }

                // The outer loop ends only when Directory.Exists sees the chosen path. A failed
                // create moves on to the next numbered name.
                try
                {
                    Directory.CreateDirectory(tempPath);
                }
                catch
                {
                    tempPath = Path.Combine(tempPathBase + tempi.ToString());
                    tempi++;
                }
            } while (!Directory.Exists(tempPath));

            IRemoteFileSystem fileSystem = new SftpRemoteFileSystem(connInfo);
            // Pairs the local temp directory with a remote directory on the SFTP host. The TINT,
            // control and EtherCAT updaters share this repository and the command handler.
            var remoteFileRepository = new RemoteFileRepository(fileSystem, tempPath, "/home/updateuser/jd2update");
            var tintUpdater = new TintUpdater(commandHandler, remoteFileRepository, @"/dev/ttyS0");
            var flashHandler = new RemoteFlashHandler(commandHandler);
            var controlUpdater = new ControlUpdater(commandHandler, remoteFileRepository, jsonSerializer);
            var ethercatUpdater = new EthercatUpdater(commandHandler, remoteFileRepository, jsonSerializer);
            // Machine configurations are looked up under ./config/, relative to the working
            // directory.
            var flashMachineSelectionMgr = new FlashMachineSelectionManager(editingVmCommon, dialogService, new string[] { @"./config/" }, new MachineMainConfigFactory(jsonSerializer));
            
            
            // Kept in its own variable so it can be made the initial tab and reached when handling
            // autofw.
            var autoUpdateVm = new AutoUpdateTabVm(new AutoUpdateVm(editingVmCommon, controlUpdater, tintUpdater, ethercatUpdater));
            var tabVms = new List<TabVm>()
            {
                autoUpdateVm,
                new ControlUpdateTabVm(new ControlUpdateVm(editingVmCommon, controlUpdater, flashMachineSelectionMgr)),
                new TintUpdateTabVm(new TintUpdateVm(editingVmCommon, tintUpdater)),
                new RemoteFlashTabVm(new RemoteFlashVm(schedulerProvider_, translator, flashHandler)),
                new EthercatUpdateTabVm(new EthercatUpdateVm(editingVmCommon, ethercatUpdater)),
            };

            var mainWindowVm = new MainWindowVm(schedulerProvider_,
                translator, logger.ActionMessageObs, logger.LogMessages, tabVms);

            var mainWindow = new MainWindow(mainWindowVm);

            mainWindowVm.SelectedTabVm = autoUpdateVm;
            Application.Current.MainWindow = mainWindow;

            // Sent once, before the start arguments are handled; the autofw lookup reads
            // AvailableControlVersions afterwards.
            controlUpdater.Execute(new ControlCommand(ControlCommandType.QueryVersion, null, null, false));

            if (args != null)
            {
                foreach (var arg in args)
                {
                    // Each argument is split on '=', and only two-part results count. autofw=1.2
                    // qualifies, while a bare autofw or a=b=c is ignored.
                    var kvpArr = arg.Split('=');
                    if (kvpArr.Length == 2 && kvpArr[0].CompareLowerNoWhitespace("autofw"))
                    {
                        // Null-safe match on the controller version string. Firmware with no
                        // config or version counts as no match, and an unknown version does
                        // nothing.
                        var fw = controlUpdater.AvailableControlVersions.Items.FirstOrDefault(x => x.ControlFirmwareConfig?.ControllerVersion?.VersionString.CompareLowerNoWhitespace(kvpArr[1]) ?? false);
                        if (fw != null)
                        {
                            // The cast succeeds because the tab was built from an AutoUpdateVm.
                            // Setting the selection before activation keeps activation from
                            // replacing it. AutoUpdate is called directly, bypassing
                            // UpdateCommand's can-execute but not its own checks.
                            var autoUpdate = autoUpdateVm.ViewModel as AutoUpdateVm;
                            autoUpdate.SelectedFirmwareVersion = fw;
                            autoUpdate.AutoUpdate();
                        }
                    }
                    
                }
            }
        }

        /// <summary>
        /// Each Register call stores a factory, so Splat creates a new view every time it resolves
        /// IViewFor for that view model type.
        /// </summary>
        private void RegisterViews()
        {
            Locator.CurrentMutable.Register(() => new RadioButtonGroupView(), typeof(IViewFor<RadioButtonGroupVm>));
            Locator.CurrentMutable.Register(() => new RadioButtonView(), typeof(IViewFor<RadioButtonVm>));
            Locator.CurrentMutable.Register(() => new TitledStringInputTextBoxView(), typeof(IViewFor<TitledValueVm<string>>));
            Locator.CurrentMutable.Register(() => new TitledDoubleInputTextBoxView(), typeof(IViewFor<TitledDoubleTextBoxVm>));
            Locator.CurrentMutable.Register(() => new MenuCommandView(), typeof(IViewFor<MenuCommandVm>));
            Locator.CurrentMutable.Register(() => new MenuSubCommandView(), typeof(IViewFor<MenuSubCommandVm>));
            Locator.CurrentMutable.Register(() => new MenuView(), typeof(IViewFor<MenuVm>));
            Locator.CurrentMutable.Register(() => new MenuGroupView(), typeof(IViewFor<MenuGroupVm>));
            Locator.CurrentMutable.Register(() => new TabHeaderView(), typeof(IViewFor<TabVm>));
            Locator.CurrentMutable.Register(() => new FlashMachineConfigurationView(), typeof(IViewFor<FlashMachineConfigVm>));
            Locator.CurrentMutable.Register(() => new FlashMachineConfigurationOptionView(), typeof(IViewFor<FlashMachineConfigurationOptionVm>));
            Locator.CurrentMutable.Register(() => new AutoUpdateView(schedulerProvider_), typeof(IViewFor<AutoUpdateVm>)); 
            Locator.CurrentMutable.Register(() => new ControlUpdateView(), typeof(IViewFor<ControlUpdateVm>));
            Locator.CurrentMutable.Register(() => new EthercatUpdateView(), typeof(IViewFor<EthercatUpdateVm>));
            Locator.CurrentMutable.Register(() => new TintUpdateView(), typeof(IViewFor<TintUpdateVm>));
            Locator.CurrentMutable.Register(() => new RemoteFlashView(), typeof(IViewFor<RemoteFlashVm>));
            
        }
    }
}
