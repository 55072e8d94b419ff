/*
 * View model for Tint firmware that lists the available firmware files from TintUpdater sorted by
 * version string, picks a default selection, and offers commands to query the current version,
 * write the selected firmware or force-write it. All commands and subscriptions are created on
 * activation and disposed on deactivation, and updater changes reach the view through the
 * dispatcher. A nested TintGainDescriptorVm shares the same services and updater.
 */
using System;
using System.Collections.ObjectModel;
using System.Linq;
using System.Reactive;
using System.Reactive.Disposables;
using System.Reactive.Linq;
using System.Runtime.CompilerServices;
using Solsarel.Cnc.Gui.Machine;
using Solsarel.Core.Command;
using Solsarel.Core.Gui;
using Solsarel.Core.Reactive;
using Solsarel.Core.Translation;
using DynamicData;
using DynamicData.Binding;
using ReactiveUI;

namespace ControlUpdateTool.Tint
{
    public class TintUpdateVm : VmBase
    {
        private readonly TintUpdater tintUpdater_;
        /// <summary>
        /// Filled by the DynamicData Bind on activation, so AvailableFirmware is null before the
        /// first activation.
        /// </summary>
        private ReadOnlyObservableCollection<TintFirmwareFileDescriptor> availableFirmwareRo_;
        private TintFirmwareFileDescriptor selectedFirmwareVersion_;

        public ReactiveCommand<Unit, Unit> QueryVersion { get; private set; }
        public string QueryCommandTitle => Translator.Translate("Query Version");

        public ReactiveCommand<Unit, Unit> WriteFirmware { get; private set; }
        public string WriteFirmwareTitle => Translator.Translate("Write Firmware");

        public ReactiveCommand<Unit, Unit> ForceWriteFirmware { get; private set; }
        public string ForceWriteFirmwareTitle => Translator.Translate("Force Firmware");

        /// <summary>
        /// Read from the updater on demand; the subscription at the end of activation announces
        /// changes.
        /// </summary>
        public TintFirmwareFileDescriptor TintVersion => tintUpdater_.CurrentTintVersion;
        public string TintVersionTitle => Translator.Translate("Firmware Version");

        public string AvailableFirmwareTitle => Translator.Translate("Available Firmware");
        public ReadOnlyObservableCollection<TintFirmwareFileDescriptor> AvailableFirmware => availableFirmwareRo_;

        public TintFirmwareFileDescriptor SelectedFirmwareVersion
        {
            get => selectedFirmwareVersion_;
            set => this.RaiseAndSetIfChanged(ref selectedFirmwareVersion_, value);
        }

        public TintGainDescriptorVm TintGainDescriptorVm { get; }

        public TintUpdateVm(EditingVmCommonServices editingVmCommonServices, TintUpdater tintUpdater)
            : base(editingVmCommonServices.SchedulerProvider, editingVmCommonServices.Translator)
        {
            tintUpdater_ = tintUpdater ?? throw new ArgumentNullException(nameof(tintUpdater));

            // Created once in the constructor, unlike the commands, so it outlives the activation
            // cycles of this view model.
            TintGainDescriptorVm = new TintGainDescriptorVm(editingVmCommonServices, tintUpdater);

            this.WhenActivated(disposables =>
            {
                // Sorting compares VersionString as text in descending order, so the list shows
                // the greatest string first. ObserveOn puts list updates on the dispatcher before
                // they reach the bound collection.
                tintUpdater_.AvailableFirmwareVersions.Connect()
                    .ObserveOn(SchedulerProvider.Dispatcher)
                    .Sort(SortExpressionComparer<TintFirmwareFileDescriptor>.Descending(x => x.VersionString))
                    .Bind(out availableFirmwareRo_)
                    .Subscribe()
                    .DisposeWith(disposables);

                // The default is taken from the source Items rather than the bound collection,
                // which may not be filled yet because its updates are queued to the dispatcher. An
                // existing selection is kept across reactivations, and an empty source leaves the
                // selection null.
                if (SelectedFirmwareVersion == null && tintUpdater_.AvailableFirmwareVersions.Count > 0)
                {
                    SelectedFirmwareVersion = tintUpdater_.AvailableFirmwareVersions.Items
                        .OrderByDescending(x => x.VersionString)
                        .FirstOrDefault();
                }

                QueryVersion = ReactiveCommand.Create(
                        () => tintUpdater_.Execute(new TintCommand(TintCommandType.QueryVersion, null, true)),
                        tintUpdater_.EnabledObs.ObserveOn(SchedulerProvider.Dispatcher));
                QueryVersion.DisposeWith(disposables);

                WriteFirmware = ReactiveCommand.Create(
                        () =>
                        {
                            // With nothing selected, the command does nothing, since its
                            // can-execute follows only the updater's EnabledObs.
                            if (selectedFirmwareVersion_ != null)
                            {
                                tintUpdater_.Execute(new TintCommand(TintCommandType.UpdateTint, SelectedFirmwareVersion,
                                    true));
                            }
                        },
                        tintUpdater_.EnabledObs.ObserveOn(SchedulerProvider.Dispatcher));
                WriteFirmware.DisposeWith(disposables);

                // Same as WriteFirmware but with ForceUpdateTint, and again ignored when no
                // firmware is selected.
                ForceWriteFirmware = ReactiveCommand.Create(
                        () =>
                        {
                            if (selectedFirmwareVersion_ != null)
                            {
                                tintUpdater_.Execute(new TintCommand(TintCommandType.ForceUpdateTint,
                                    SelectedFirmwareVersion, true));
                            }
                        },
                        tintUpdater_.EnabledObs.ObserveOn(SchedulerProvider.Dispatcher));
                ForceWriteFirmware.DisposeWith(disposables);

                // Relays CurrentTintVersion changes as TintVersion changes on the dispatcher. This
                // depends on the updater raising property change notifications for that property.
                this.WhenAnyValue(x => x.tintUpdater_.CurrentTintVersion)
                    .ObserveOn(SchedulerProvider.Dispatcher)
                    .Subscribe(_ => this.RaisePropertyChanged(nameof(TintVersion)))
                    .DisposeWith(disposables);
            });
        }
    }
}
