/*
 * Exposes the controller updater to the UI. It offers commands to query the remote version,
 * install the selected firmware package and edit the flash configuration, and it lists the
 * firmware available for the connected controller. The edit command exists from construction. The
 * query and write commands, the list binding and the version relay are rebuilt on each activation
 * and disposed when it ends. The query and write commands can run only while the updater's
 * EnabledObs reports true, marshalled to the dispatcher. ControlVersion reads straight through to
 * the updater, so its change notification is raised whenever the updater's
 * CurrentControllerVersion changes.
 */
using Solsarel.Core.Gui;
using Solsarel.Core.Command;
using Solsarel.Cnc.Machine.Launching.Gui;
using Solsarel.Cnc.Machine.Launching;

using DynamicData;

using ReactiveUI;

using System;
using System.Collections.ObjectModel;
using System.Linq;
using System.Reactive.Disposables;
using System.Reactive.Linq;
using System.Reactive.Concurrency;
using System.Windows;

namespace ControlUpdateTool.Control
{
    public class ControlUpdateVm : VmBase
    {
        #region construction
        /// <summary>
        /// Both the updater and the selection handler are required and throw ArgumentNullException
        /// when null. Scheduler and translator come from the shared services object.
        /// </summary>
        public ControlUpdateVm(
            EditingVmCommonServices editingVmCommonServices,
            ControlUpdater controlUpdater,
            ICommandHandler<MachineFlashEditCommand> selectionHandler)
            : base(
                  editingVmCommonServices.SchedulerProvider,
                  editingVmCommonServices.Translator)
        {
            if (controlUpdater == null)
            {
                throw new ArgumentNullException(nameof(controlUpdater));
            }
            controlUpdater_ = controlUpdater;

            if (selectionHandler == null)
            {
                throw new ArgumentNullException(nameof(selectionHandler));
            }
            selectionHandler_ = selectionHandler;

            // The selection handler receives the current flash config and may set NewConfig on the
            // command. Only a non-null result that compares unequal to the current config is sent
            // on as an UpdateFlashMachineConfig command. A cancelled or unchanged edit sends
            // nothing.
            EditFlashConfiguration = ReactiveCommand.Create(() =>
            {
                var command = new MachineFlashEditCommand(controlUpdater_.CurrentFlashConfig);

                selectionHandler_.Execute(command);

                if (command.NewConfig != null && command.NewConfig != controlUpdater_.CurrentFlashConfig)
                {
                    controlUpdater_.Execute(new ControlCommand(ControlCommandType.UpdateFlashMachineConfig,
                        null, command.NewConfig));
                }
            });

            // listen from the constructor so properties can get updated while disabled
            this.WhenActivated((disposables) =>
            {
                // listen for firmware changes
                controlUpdater_.AvailableControlVersions.Connect()
                    .ObserveOn(SchedulerProvider.Dispatcher)
                    .Bind(out availableFirmwareRo_)
                    .Subscribe()
                    .DisposeWith(disposables);

                // Only fills an empty selection, so a choice survives deactivation. It reads the
                // source list's Items directly, because the bound collection fills later on the
                // dispatcher. An empty list leaves the selection null.
                if(SelectedFirmwareVersion == null)
                {
                    SelectedFirmwareVersion = controlUpdater_.AvailableControlVersions.Items.FirstOrDefault();
                }

                // A fresh command is created on each activation and disposed with it. Its enabled
                // state follows the updater's EnabledObs on the dispatcher.
                QueryVersion = ReactiveCommand.Create(() =>
                {
                    controlUpdater_.Execute(new ControlCommand(ControlCommandType.QueryVersion));
                }, controlUpdater_.EnabledObs.ObserveOn(SchedulerProvider.Dispatcher));

                QueryVersion.DisposeWith(disposables);

                WriteFirmware = ReactiveCommand.Create(() =>
                {
                    // Reads the backing field, so with nothing selected the command does nothing
                    // and sends no install.
                    if (selectedFirmwareVersion_ != null)
                    {
                        controlUpdater_.Execute(new ControlCommand(ControlCommandType.InstallDebPkgs, SelectedFirmwareVersion));
                    }
                }, controlUpdater_.EnabledObs.ObserveOn(SchedulerProvider.Dispatcher));

                WriteFirmware.DisposeWith(disposables);

                // ControlVersion has no backing field of its own, so each change of the updater's
                // current version is re-raised here as a ControlVersion change on the dispatcher.
                this.WhenAnyValue(x => x.controlUpdater_.CurrentControllerVersion)
                    .ObserveOn(SchedulerProvider.Dispatcher)
                    .Subscribe((_) => 
                    {
                        this.RaisePropertyChanged(nameof(ControlVersion)); 
                    })
                    .DisposeWith(disposables);
            });
        }

        #endregion construction

        #region properties

        public ReactiveCommand<System.Reactive.Unit, System.Reactive.Unit> QueryVersion { get; private set; }

        public string QueryCommandTitle
        {
            get { return Translator.Translate(@"Query Version"); }
        }

        public ReactiveCommand<System.Reactive.Unit, System.Reactive.Unit> WriteFirmware { get; private set; }

        public string WriteFirmwareTitle
        {
            get { return Translator.Translate(@"Write Firmware"); }
        }

        /// <summary>
        /// Null until the updater has completed a command that reads the remote version.
        /// </summary>
        public ControlFileDescriptor ControlVersion
        {
            get
            {
                return controlUpdater_.CurrentControllerVersion;
            }
        }

        public string ControlVersionTitle
        {
            get { return Translator.Translate(@"Firmware Version"); }
        }

        public string AvailableFirmwareTitle
        {
            get { return Translator.Translate(@"Available Firmware"); }
        }

        /// <summary>
        /// Null before the first activation, because the Bind call in WhenActivated assigns the
        /// backing field.
        /// </summary>
        public System.Collections.ObjectModel.ReadOnlyObservableCollection<ControlFileDescriptor> AvailableFirmware
        {
            get
            {
                return availableFirmwareRo_;
            }
        }

        public ReactiveCommand<System.Reactive.Unit, System.Reactive.Unit> EditFlashConfiguration { get; }

        public string EditFlashTitle
        {
            get { return Translator.Translate(@"Edit Flash Configuration"); }
        }

        /// <summary>
        /// RaiseAndSetIfChanged notifies bindings only when the new value differs from the stored
        /// one.
        /// </summary>
        public ControlFileDescriptor SelectedFirmwareVersion
        {
            get
            {
                return selectedFirmwareVersion_;
            }
            set
            {
                this.RaiseAndSetIfChanged(ref selectedFirmwareVersion_, value);
            }
        }

        #endregion properties

        #region fields

        /// <summary>
        /// Assigned by Bind on each activation. It mirrors the updater's AvailableControlVersions
        /// on the dispatcher.
        /// </summary>
        private ReadOnlyObservableCollection<ControlFileDescriptor> availableFirmwareRo_;
        private readonly ControlUpdater controlUpdater_;
        private readonly ICommandHandler<MachineFlashEditCommand> selectionHandler_;

        private ControlFileDescriptor selectedFirmwareVersion_;

        #endregion fields
    }
}
