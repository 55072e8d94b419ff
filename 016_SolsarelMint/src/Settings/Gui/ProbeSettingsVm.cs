/*
 * Presents the machine's probe configurations as a sorted, read-only collection of editable view
 * models for the probes settings page. On activation it connects to the observable probe cache and
 * moves change sets onto the dispatcher. Each config is wrapped in a ProbeConfigVm converted to
 * the user's length and angle units, sorted by the index the user sees, and bound to ProbeVms.
 * Deactivation disposes the whole pipeline.
 */
using DynamicData;
using DynamicData.Binding;

using Solsarel.Cnc.Machine.Probing;
using Solsarel.Cnc.Machine.Probing.Gui;
using Solsarel.Core.Command;
using Solsarel.Core.Gui;
using Solsarel.Core.Units;

using ReactiveUI;

using System;
using System.Collections.ObjectModel;
using System.Reactive.Disposables;
using System.Reactive.Linq;

namespace Solsarel.Mint.Settings.Gui
{
	public class ProbeSettingsVm : VmBase, ISettingsVm
    {
        private readonly ICommandHandler<MachineProbeSettingCommand> probeSettingHandler_;
        private readonly IObservableCache<ProbeConfig, int> machineProbes_;
        private readonly EditingVmCommonServices services_;

        /// <summary>
        /// Stays null until the first activation, when Bind assigns it.
        /// </summary>
        private ReadOnlyObservableCollection<ProbeConfigVm> probeVms_;

        public ReadOnlyObservableCollection<ProbeConfigVm> ProbeVms { get { return probeVms_; } }

        public ProbeSettingsVm(EditingVmCommonServices services,
            ICommandHandler<MachineProbeSettingCommand> probeSettingHandler,
            IObservableCache<ProbeConfig, int> machineProbes)
            : base(services.SchedulerProvider, services.Translator)
        {
            services_ = services ?? throw new ArgumentNullException(nameof(services));
            probeSettingHandler_ = probeSettingHandler ?? throw new ArgumentNullException(nameof(probeSettingHandler));
            machineProbes_ = machineProbes ?? throw new ArgumentNullException(nameof(machineProbes));

            Title = Translator.Translate("Probes");

            this.WhenActivated(
                disposables =>
                {
                    machineProbes_
                        .Connect()
                        .ObserveOn(SchedulerProvider.Dispatcher)
                        .Transform(conf =>
                        {
                            var vm = new ProbeConfigVm(services_, probeSettingHandler_);
                            // The config is converted before it is assigned, so the editor shows
                            // lengths and angles in the units the user has chosen.
                            vm.AssignModel(conf.GetInNewUnits(services_.UnitDetailProvider.GetUserUnit(UnitDetailType.Length),
                                services_.UnitDetailProvider.GetUserUnit(UnitDetailType.Angle)));
                            return vm;
                        })
                        .DisposeMany()
                        .Sort(SortExpressionComparer<ProbeConfigVm>.Ascending(x=>x.IndexVm.UserInput.Value))
                        .Bind(out probeVms_)
                        .Subscribe()
						        .DisposeWith(disposables);
                });
        }
    }
}
