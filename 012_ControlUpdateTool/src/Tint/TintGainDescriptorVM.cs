/*
 * Drives the tint gains panel. Two TintGainPairVm children hold the firmware and backup gain
 * pairs, and four commands each send one TintCommandType to the shared TintUpdater. The commands
 * and the gains subscription are created only when this view model is activated. Each command is
 * enabled by the updater's EnabledObs, and the two assign commands also need their pair to be
 * valid. Whenever CurrentTintGains is observed, both pairs are reloaded on the dispatcher, with a
 * zero pair used when no gains are present.
 */
using System;
using System.Reactive.Disposables;
using System.Reactive.Linq;
using Solsarel.Core.Gui;
using ReactiveUI;


namespace ControlUpdateTool.Tint;

public class TintGainDescriptorVm : VmBase
{
    #region Fields
    /// <summary>
    /// Target of every command, and source of both the enabled state and the current gains shown in
    /// the children.
    /// </summary>
    private readonly TintUpdater tintUpdater_;
    #endregion

    #region Properties
    public TintGainPairVm FirmwareGainsVm { get; private set; }
    public TintGainPairVm BackupGainsVm { get; private set; }
    /// <summary>
    /// Like the other commands, this is assigned only inside WhenActivated, so it is null until the
    /// view model is first activated.
    /// </summary>
    public ReactiveCommand<System.Reactive.Unit, System.Reactive.Unit> QueryGains { get; private set; }
    public string QueryGainsTitle => Translator.Translate("Query Gains");
    public ReactiveCommand<System.Reactive.Unit, System.Reactive.Unit> AssignFirmwareGains { get; private set; }
    public string AssignFirmwareGainsTitle => Translator.Translate("Assign Firmware Gains");
    public ReactiveCommand<System.Reactive.Unit, System.Reactive.Unit> AssignBackupGains { get; private set; }
    public string AssignBackupGainsTitle => Translator.Translate("Assign Backup");
    public ReactiveCommand<System.Reactive.Unit, System.Reactive.Unit> RestoreBackupGains { get; private set; }
    public string RestoreBackupGainsTitle => Translator.Translate("Load From Backup");
    #endregion

    #region Ctor
    public TintGainDescriptorVm(EditingVmCommonServices editingVmCommonServices, TintUpdater tintUpdater)
        : base(editingVmCommonServices.SchedulerProvider, editingVmCommonServices.Translator)
    {
        tintUpdater_ = tintUpdater ?? throw new ArgumentNullException(nameof(tintUpdater));

        Title = Translator.Translate("Gains");

        FirmwareGainsVm = new(editingVmCommonServices) { Title = Translator.Translate("Firmware Gains") };
        BackupGainsVm = new(editingVmCommonServices) { Title = Translator.Translate("Backup Gains") };

        this.WhenActivated(disposables =>
        {
            // Query sends no payload; its enabled state follows EnabledObs, observed on the
            // dispatcher so CanExecute changes reach the UI thread.
            QueryGains = ReactiveCommand.Create(() => { tintUpdater_.Execute(new(TintCommandType.QueryGains, null)); }, tintUpdater_.EnabledObs.ObserveOn(SchedulerProvider.Dispatcher), outputScheduler: null);
            QueryGains.DisposeWith(disposables);

            // CombineLatest emits only after both sources have produced a value; for example,
            // EnabledObs true with FirmwareGainsVm.IsValid false gives false, so the assign button
            // stays disabled.
            var firmwareGainsUpdateEn = tintUpdater_.EnabledObs.CombineLatest(this.WhenAnyValue(x => x.FirmwareGainsVm.IsValid), (updateEn, isValid) => updateEn && isValid).ObserveOn(SchedulerProvider.Dispatcher);
            // FirmwareGainsVm.Model is read when the command runs, so the values sent are the
            // latest ones the user entered.
            AssignFirmwareGains = ReactiveCommand.Create(() => { tintUpdater_.Execute(new(TintCommandType.AssignFirmwareGains, FirmwareGainsVm.Model)); }, firmwareGainsUpdateEn, outputScheduler: null);
            AssignFirmwareGains.DisposeWith(disposables);

            var backupGainsUpdateEn = tintUpdater_.EnabledObs.CombineLatest(this.WhenAnyValue(x => x.BackupGainsVm.IsValid), (updateEn, isValid) => updateEn && isValid).ObserveOn(SchedulerProvider.Dispatcher);
            AssignBackupGains = ReactiveCommand.Create(() => { tintUpdater_.Execute(new(TintCommandType.AssignBackupGains, BackupGainsVm.Model)); }, backupGainsUpdateEn, outputScheduler: null);
            AssignBackupGains.DisposeWith(disposables);

            RestoreBackupGains = ReactiveCommand.Create(() => { tintUpdater_.Execute(new(TintCommandType.RestoreGainsFromBackup, null)); }, tintUpdater_.EnabledObs.ObserveOn(SchedulerProvider.Dispatcher), outputScheduler: null);
            RestoreBackupGains.DisposeWith(disposables);

            // The updater's gains overwrite both editors, including any unsent user edits.
            this.WhenAnyValue(x => x.tintUpdater_.CurrentTintGains).ObserveOn(SchedulerProvider.Dispatcher).Subscribe(gains =>
            {
                // AssignModel throws on null, so missing gains become a zero pair; M of 0 then
                // makes UpdateValid set IsValid false, which disables the matching assign command.
                FirmwareGainsVm.AssignModel(gains?.FirmwareGains ?? new(0, 0));
                BackupGainsVm.AssignModel(gains?.BackupFileGains ?? new(0, 0));
            }).DisposeWith(disposables);
        });

        #endregion
    }
}
