/*
 * Keeps a tech selection controller's consumable group, plasma gas and shield gas in two-way sync
 * with three bindable selection properties, and exposes the controller's available lists for the
 * pickers. On activation it first copies the controller's active values into the properties. It
 * then watches each property and forwards user picks to the controller, and watches the
 * controller's TechSelection to push its values back. Equality checks on both sides keep a change
 * from bouncing between the view and the controller. The titles are translated once, at
 * construction.
 */
using DynamicData;
using Solsarel.Core.Gui;
using Solsarel.Core.Reactive;
using Solsarel.Core.Translation;
using ReactiveUI;
using System;
using System.Reactive.Linq;

namespace Solsarel.Tech.Plasma.Gui.Selection
{
    public class TechSettingConsumableSelectionVm : PlasmaTechSelectionVmBase
    {
        /// <summary>
        /// Required. It is the only source of the available lists and the target of every Select
        /// call made here.
        /// </summary>
        private readonly IPlasmaTechSelectionController consumableControl_;

        private ConsumableGroup selectedConsumableGroup_;
        private Gas selectedPlasmaGas_;
        private Gas selectedShieldGas_;

        public string TechTableTitle { get; }
        public string PlasmaGasTitle { get; }
        public string ShieldGasTitle { get; }

        /// <summary>
        /// Returned straight from the controller on each access, with no local copy.
        /// </summary>
        public IObservableList<ConsumableGroup> AvailableConsumableGroups { get { return consumableControl_.AvailableConsumableGroups; } }
        public IObservableList<Gas> AvailablePlasmaGases { get { return consumableControl_.AvailablePlasmaGases; } }
        public IObservableList<Gas> AvailableShieldGases { get { return consumableControl_.AvailableShieldGases; } }

        public ConsumableGroup SelectedConsumableGroup
        {
            get { return selectedConsumableGroup_; }
            set { this.RaiseAndSetIfChanged(ref selectedConsumableGroup_, value); }
        }

        public Gas SelectedPlasmaGas
        {
            get { return selectedPlasmaGas_; }
            set { this.RaiseAndSetIfChanged(ref selectedPlasmaGas_, value); }
        }

        public Gas SelectedShieldGas
        {
            get { return selectedShieldGas_; }
            set { this.RaiseAndSetIfChanged(ref selectedShieldGas_, value); }
        }

        public TechSettingConsumableSelectionVm(PlasmaTechSelectionVmCommonServices commonServices, IPlasmaTechSelectionController consumableControl)
            : base(commonServices)
        {
            consumableControl_ = consumableControl ?? throw new ArgumentNullException(nameof(consumableControl));

            TechTableTitle = Translator.Translate("Technology");
            PlasmaGasTitle = Translator.Translate("Plasma Gas");
            ShieldGasTitle = Translator.Translate("Shield Gas");

            this.WhenActivated(disposables =>
            {
                // Runs before the watchers are attached. If a watcher then sees these initial
                // values, they equal the controller's active ones, so they are not sent back.
                InitVms();

                this.WatchVmValue(SchedulerProvider, x => x.SelectedConsumableGroup,
                    cg =>
                    {
                        // Null picks are ignored, so clearing the property never clears the
                        // controller's group. A pick equal to the active group is not resent.
                        if (cg != null && cg != consumableControl_.TechSelection?.ActiveConsumableGroup)
                        {
                            consumableControl_.SelectConsumableGroup(cg);
                        }
                    }, disposables);

                this.WatchVmValue(SchedulerProvider, x => x.SelectedPlasmaGas,
                    g =>
                    {
                        if (g != null && g != consumableControl_.TechSelection?.ActivePlasmaGas)
                        {
                            consumableControl_.SelectPlasmaGas(g);
                        }
                    }, disposables);

                this.WatchVmValue(SchedulerProvider, x => x.SelectedShieldGas,
                    g =>
                    {
                        if (g != null && g != consumableControl_.TechSelection?.ActiveShieldGas)
                        {
                            consumableControl_.SelectShieldGas(g);
                        }
                    }, disposables);

                // Reacts to the controller's TechSelection changing. A null selection clears all
                // three properties, and the watchers above ignore those null values, so nothing is
                // sent back.
                this.WatchVmValue(SchedulerProvider, x => x.consumableControl_.TechSelection,
                    sel =>
                    {
                        if(sel == null)
                        {
                            SelectedConsumableGroup = null;
                            SelectedPlasmaGas = null;
                            SelectedShieldGas = null;

                            return;
                        }

                        // Assigns only differing values, so a property the user just set to match
                        // the controller raises no further change. The 1 ms delay passed to
                        // WatchVmValue applies to this watcher alone.
                        if (SelectedConsumableGroup != sel?.ActiveConsumableGroup)
                            SelectedConsumableGroup = sel.ActiveConsumableGroup;

                        if (SelectedPlasmaGas != sel?.ActivePlasmaGas)
                            SelectedPlasmaGas = sel.ActivePlasmaGas;

                        if (SelectedShieldGas != sel?.ActiveShieldGas)
                            SelectedShieldGas = sel.ActiveShieldGas;
                    }, disposables, delayInMs: 1);
            });
        }

        /// <summary>
        /// Copies only non-null active values and leaves a property unchanged where the controller
        /// has none. It does nothing when there is no TechSelection.
        /// </summary>
        private void InitVms()
        {
            if(consumableControl_.TechSelection != null)
            {
                if (consumableControl_.TechSelection.ActiveConsumableGroup != null)
                {
                    SelectedConsumableGroup = consumableControl_.TechSelection.ActiveConsumableGroup;
                }

                if (consumableControl_.TechSelection.ActivePlasmaGas != null)
                {
                    SelectedPlasmaGas = consumableControl_.TechSelection.ActivePlasmaGas;
                }

                if (consumableControl_.TechSelection.ActiveShieldGas != null)
                {
                    SelectedShieldGas = consumableControl_.TechSelection.ActiveShieldGas;
                }
            }
        }
    }
}
