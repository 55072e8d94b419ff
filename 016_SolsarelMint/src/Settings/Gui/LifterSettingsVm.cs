/*
 * Builds the lifter settings page. On activation it subscribes to the machine's lifter cache,
 * wraps each lifter config in an editing view model working in the user's length unit, and exposes
 * them sorted as a read-only collection. The subscription and every created item view model are
 * disposed on deactivation.
 */
using System;
using System.Collections.ObjectModel;
using System.Reactive;
using System.Reactive.Subjects;
using System.Reactive.Linq;
using System.Reactive.Disposables;

using ReactiveUI;
using DynamicData;
using DynamicData.Binding;

using Solsarel.Core;
using Solsarel.Core.Reactive;
using Solsarel.Core.Translation;
using Solsarel.Core.Command;
using Solsarel.Core.Gui;
using Solsarel.Core.Units;

using Solsarel.Cnc.Machine;
using Solsarel.Cnc.Machine.Lifter;
using Solsarel.Cnc.Machine.Lifter.Gui;
using Solsarel.Cnc.Interp.Gui;

namespace Solsarel.Mint.Settings.Gui {
    public class LifterSettingsVm : VmBase, ISettingsVm {
        #region private 
        private readonly EditingVmCommonServices services_;
        private readonly ICommandHandler<MachineLifterSettingCommand> lifterSettingHandler_;
        private readonly IObservableCache<LifterConfig, int> machineLifters_;
        #endregion //private

        #region public properties
        /// <summary>
        /// Stays null until the first activation, when Bind fills it through its out parameter.
        /// </summary>
        private ReadOnlyObservableCollection<LifterConfigVm> lifterVms_;
        public ReadOnlyObservableCollection<LifterConfigVm> LifterVms => lifterVms_;
        #endregion //public properties

        public LifterSettingsVm(EditingVmCommonServices services,
                                ICommandHandler<MachineLifterSettingCommand> lifterSettingHandler,
                                IObservableCache<LifterConfig, int> machineLifters) : base(services.SchedulerProvider, services.Translator) {

            services_ = services ?? throw new ArgumentNullException(nameof(services));
            lifterSettingHandler_ = lifterSettingHandler ?? throw new ArgumentNullException(nameof(lifterSettingHandler));
            machineLifters_ = machineLifters ?? throw new ArgumentNullException(nameof(machineLifters));

            Title = Translator.Translate("Lifters");

            this.WhenActivated((CompositeDisposable disposables) => {

                // Changes are moved to the dispatcher before view models are built. DisposeMany
                // disposes an item view model when its lifter leaves the cache. Items are kept in
                // ascending order of their entered index, with a sort reset threshold of 100 and a
                // binding reset threshold of 25.
                machineLifters_.Connect()
                    .ObserveOn(SchedulerProvider.Dispatcher)
                    .Transform(conf =>  {
                        var vm = new LifterConfigVm(services_, lifterSettingHandler_);
                        // The config is converted into whatever user length unit is current when
                        // the item is transformed.
                        vm.AssignModel(conf.GetInNewUnits(services_.UnitDetailProvider.GetUserUnit(UnitDetailType.Length)));

                        return vm;
                    })
                    .DisposeMany()
                    .Sort(SortExpressionComparer<LifterConfigVm>.Ascending(x => x.IndexVm.UserInput.Value), SortOptimisations.None, 100)
                    .Bind(out lifterVms_, 25)
                    .Subscribe()
                    .DisposeWith(disposables);
            }); //WhenActivated
        } //ctor
    }
}
