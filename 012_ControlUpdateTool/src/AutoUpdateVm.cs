/*
 * Drives a one-button update sequence. It first checks that the selected control firmware, and any
 * TINT firmware that firmware requires, are available. A background task then installs the control
 * packages, then the TINT firmware, then, on controllers not reporting armv7l, the EtherCAT
 * slaves, retrying the first two steps until the reported versions match. Progress text and a
 * power-warning flag go to the view through change-notifying properties. The firmware binding, the
 * command and the version-change relays are set up only when the view model is activated, so
 * UpdateCommand and AvailableFirmware stay null until then.
 */
using Solsarel.Cnc.Machine.Launching;
using Solsarel.Core;
using Solsarel.Core.Gui;
using Solsarel.Core.Reactive;
using ReactiveUI;
using System;
using System.Collections.ObjectModel;
using System.Linq;
using System.Windows;
using Solsarel.Core.Translation;
using System.Reactive.Disposables;
using DynamicData;
using System.Reactive.Linq;
using ControlUpdateTool.Control;
using ControlUpdateTool.Tint;
using System.Threading.Tasks;
using System.Threading;

namespace ControlUpdateTool
{
    public class AutoUpdateVm : VmBase
    {


        /// <summary>
        /// Created during activation. It can execute only while controlUpdater_.EnabledObs reports
        /// true.
        /// </summary>
        public ReactiveCommand<System.Reactive.Unit, System.Reactive.Unit> UpdateCommand { get; private set; }
        public string UpdateTitle
        {
            get => Translator.Translate("Update");
        }


        private readonly ControlUpdater controlUpdater_;
        private readonly TintUpdater tintUpdater_;
        private readonly EthercatUpdater ethercatUpdater_;

        public string PowerWarning => Translator.Translate("DO NOT REMOVE POWER WHILE THE UPDATE IS IN PROGRESS");
        /// <summary>
        /// Set true around each Execute call in AutoUpdate, so the view can show PowerWarning while
        /// a write is in progress.
        /// </summary>
        private bool showPowerWarning_;
        public bool ShowPowerWarning
        {
            get => showPowerWarning_;
            private set
            {
                this.RaiseAndSetIfChanged(ref showPowerWarning_, value);
            }
        }

        /// <summary>
        /// Read through from controlUpdater_ on every get. Its change notification comes from the
        /// WhenActivated relay, not from a setter.
        /// </summary>
        public ControlFileDescriptor ControlVersion => controlUpdater_.CurrentControllerVersion;
        public string ControlVersionTitle => Translator.Translate("Control Firmware Version");

        public TintFirmwareFileDescriptor TintVersion => tintUpdater_.CurrentTintVersion;
        public string TintVersionTitle => Translator.Translate("TINT Firmware Version");

        public string AvailableFirmwareTitle => Translator.Translate("Available Control Firmware");
        /// <summary>
        /// Filled by Bind during activation.
        /// </summary>
        private ReadOnlyObservableCollection<ControlFileDescriptor> availableFirmwareRo_;
        public ReadOnlyObservableCollection<ControlFileDescriptor> AvailableFirmware => availableFirmwareRo_;

        private string autoUpdateText_;
        public string AutoUpdateText
        {
            get => autoUpdateText_;
            private set
            {
                this.RaiseAndSetIfChanged(ref autoUpdateText_, value);
            }
        }

        /// <summary>
        /// AutoUpdate also reads this while its background task runs: in the control retry
        /// condition and in each install command. A change during an update therefore alters what
        /// is installed and what the result is compared with.
        /// </summary>
        private ControlFileDescriptor selectedFirmwareVersion_;
        public ControlFileDescriptor SelectedFirmwareVersion
        {
            get => selectedFirmwareVersion_;
            set
            {
                this.RaiseAndSetIfChanged(ref selectedFirmwareVersion_, value);
            }
        }

        public AutoUpdateVm(EditingVmCommonServices editingVmCommonServices,
            ControlUpdater controlUpdater,
            TintUpdater tintUpdater,
            EthercatUpdater ethercatUpdater)
            : base(editingVmCommonServices.SchedulerProvider, editingVmCommonServices.Translator)
        {
            this.controlUpdater_ = controlUpdater ?? throw new System.ArgumentNullException(nameof(controlUpdater));
            this.tintUpdater_ = tintUpdater ?? throw new ArgumentNullException(nameof(tintUpdater));
            this.ethercatUpdater_ = ethercatUpdater ?? throw new ArgumentNullException(nameof(ethercatUpdater));

            this.WhenActivated(disposables =>
            {
                // Fills only an empty selection, so a version chosen before activation (such as
                // one set from the autofw start argument) is kept.
                if (SelectedFirmwareVersion == null)
                {
                    SelectedFirmwareVersion = controlUpdater_.AvailableControlVersions.Items.FirstOrDefault();
                }

                // Mirrors the updater's version list into availableFirmwareRo_ and delivers
                // changes on the dispatcher, so the bound collection changes only there.
                controlUpdater_.AvailableControlVersions.Connect()
                    .ObserveOn(SchedulerProvider.Dispatcher)
                    .Bind(out availableFirmwareRo_)
                    .Subscribe()
                    .DisposeWith(disposables);

                // The command follows only controlUpdater_'s enabled state. AutoUpdate itself also
                // checks tintUpdater_.Enabled and quietly returns when it is false.
                UpdateCommand = ReactiveCommand.Create(() => { AutoUpdate(); }, controlUpdater_.EnabledObs.ObserveOn(SchedulerProvider.Dispatcher)).DisposeWith(disposables);

                // ControlVersion has no setter, so its change notification is raised here whenever
                // the updater's CurrentControllerVersion changes. The TintVersion relay below
                // works the same way.
                this.WhenAnyValue(x => x.controlUpdater_.CurrentControllerVersion)
                    .ObserveOn(this.SchedulerProvider.Dispatcher)
                    .Subscribe(_ => this.RaisePropertyChanged(nameof(ControlVersion)))
                    .DisposeWith(disposables);

                this.WhenAnyValue(x => x.tintUpdater_.CurrentTintVersion)
                    .ObserveOn(this.SchedulerProvider.Dispatcher)
                    .Subscribe(_ => this.RaisePropertyChanged(nameof(TintVersion)))
                    .DisposeWith(disposables);
            });
        }

        /// <summary>
        /// Returns as soon as the checks pass. The installs run on a thread-pool task, so the
        /// caller is not blocked and learns the outcome only through AutoUpdateText.
        /// </summary>
        public void AutoUpdate()
        {
            int retryCount = 0;
            TintFirmwareFileDescriptor tintFirmware = null;
            // With no selection, or with either updater disabled, nothing happens and no message
            // is shown.
            if (selectedFirmwareVersion_ == null || !controlUpdater_.Enabled || !tintUpdater_.Enabled)
            {
                return;
            }

            // A TINT step is planned only when the selected config names a required torch
            // interface version. A matching firmware with a file path must exist, or the sequence
            // stops before anything is installed.
            if (selectedFirmwareVersion_.ControlFirmwareConfig?.RequiredTorchInterfaceVersion != null)
            {
                tintFirmware = tintUpdater_.AvailableFirmwareVersions.Items.FirstOrDefault(x => x.Version.IsEqual(selectedFirmwareVersion_.ControlFirmwareConfig?.RequiredTorchInterfaceVersion));
                
                if (tintFirmware == null || tintFirmware.FilePath == null)
                {
                    AutoUpdateText = Translator.Translate("ERROR: Unable to locate required TINT firmware. Please contact technical support.");
                    return;
                }
            }

            Task.Run(() =>
            {
                // Allows at most three install attempts. retryCount is 0, 1 and 2 on the attempts
                // and reaches 3 after the third. If the version still differs, the next pass hits
                // the error branch, which ends the whole task and skips the TINT and EtherCAT
                // steps.
                retryCount = 0;
                do
                {
                    if (retryCount > 2)
                    {
                        AutoUpdateText = Translator.Translate("ERROR: Failed to apply control update. Please power cycle the machine and retry or contact technical support.");
                        return;
                    }
                    if (retryCount > 0)
                    {
                        // Attempts after the first wait 5 seconds before installing.
                        Thread.Sleep(5000);
                        AutoUpdateText = Translator.Translate("1) Waiting before retry...");
                    }

                    AutoUpdateText = Translator.Translate($"1) Updating controller firmware ({retryCount})...");
                    ShowPowerWarning = true;
                    controlUpdater_.Execute(new ControlCommand(ControlCommandType.InstallDebPkgs, SelectedFirmwareVersion, null, false));
                    ShowPowerWarning = false;
                    // Success is judged by the ControlVersion the updater reports once Execute
                    // returns. The loop repeats while that config is missing or VersionsEqual says
                    // it differs from the selected firmware's config.
                    retryCount++;
                } while (ControlVersion?.ControlFirmwareConfig == null || !ControlVersion.ControlFirmwareConfig.VersionsEqual(selectedFirmwareVersion_.ControlFirmwareConfig));

                // Runs only when a required TINT firmware was found before the task started. It
                // uses the same three-attempt scheme, comparing TintVersion with tintFirmware.
                if (tintFirmware != null)
                {
                    retryCount = 0;
                    do
                    {
                        if (retryCount > 2)
                        {
                            AutoUpdateText = Translator.Translate("ERROR: Failed to apply TINT update. Please power cycle the machine and retry or contact technical support.");
                            return;
                        }
                        if (retryCount > 0)
                        {
                            Thread.Sleep(5000);
                            AutoUpdateText = Translator.Translate("2) Waiting before retry...");
                        }
                        AutoUpdateText = Translator.Translate($"2) Updating tint firmware ({retryCount})...");
                        ShowPowerWarning = true;
                        tintUpdater_.Execute(new TintCommand(TintCommandType.UpdateTint, tintFirmware, false));
                        ShowPowerWarning = false;
                        retryCount++;
                    } while (TintVersion == null || !TintVersion.VersionsEqual(tintFirmware));
                }
                // The EtherCAT step runs for every architecture except armv7l, compared
                // case-insensitively. It makes one attempt with no version check or retry, and a
                // selection without a config skips it.
                if (SelectedFirmwareVersion?.ControlFirmwareConfig != null && SelectedFirmwareVersion.ControlFirmwareConfig.Architecture.ToUpperInvariant() != "armv7l".ToUpperInvariant())
                {
                    AutoUpdateText = Translator.Translate($"2) Updating ethercat firmware ({retryCount})...");
                    ShowPowerWarning = true;
                    ethercatUpdater_.Execute(new EthercatMasterCommand(EthercatMasterCommandType.UpdateSlaves, false));
                    ShowPowerWarning = false;
                }
                // Reached only when every step that ran has finished.
                AutoUpdateText = Translator.Translate($"Update complete.\r\nPlease power cycle machine.\r\nYou may close this window.");
            });
        }
    }
}
