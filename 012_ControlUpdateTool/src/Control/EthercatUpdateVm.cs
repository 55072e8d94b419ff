/*
 * View model that lets the user send an UpdateSlaves master command to the EtherCAT updater. The
 * command is rebuilt on each activation and disposed on deactivation, and its enabled state
 * follows the updater's EnabledObs.
 */
using System;
using System.Reactive;
using System.Reactive.Disposables;
using System.Reactive.Linq;
using ControlUpdateTool.Tint;
using Solsarel.Core.Command;
using Solsarel.Core.Gui;
using Solsarel.Core.Reactive;
using ReactiveUI;

namespace ControlUpdateTool.Control
{
    public class EthercatUpdateVm : VmBase
    {
        private readonly EthercatUpdater ethercatUpdater_;

        public ReactiveCommand<Unit, Unit> WriteFirmware { get; private set; }
        public string WriteFirmwareTitle => Translator.Translate("Write Slave Firmware");

        public EthercatUpdateVm(EditingVmCommonServices editingVmCommonServices, EthercatUpdater ethercatUpdater)
            : base(editingVmCommonServices.SchedulerProvider, editingVmCommonServices.Translator)
        {
            ethercatUpdater_ = ethercatUpdater ?? throw new ArgumentNullException(nameof(ethercatUpdater));

            this.WhenActivated(disposables =>
            {
                // WriteFirmware stays null until the first activation. The can-execute stream is
                // moved to the dispatcher because it drives button enablement on the UI thread.
                WriteFirmware = ReactiveCommand.Create(
                        () => { ethercatUpdater_.Execute(new EthercatMasterCommand(EthercatMasterCommandType.UpdateSlaves, true)); },
                        ethercatUpdater_.EnabledObs.ObserveOn(SchedulerProvider.Dispatcher));
                WriteFirmware.DisposeWith(disposables);
            });
        }
    }
}
