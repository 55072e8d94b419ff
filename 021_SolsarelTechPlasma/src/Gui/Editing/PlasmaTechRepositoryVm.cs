/*
 * Builds the editor for one plasma technology repository as a fixed, ordered set of tabs: a
 * summary, consumables, gases, processes, materials, consumable groups, process tables and THC
 * edge tables. The constructor creates one child editing view model per section, wraps each in a
 * tab and keeps them in display order. AssignModel hands each child its matching part of the
 * repository. SelectedEditTab tracks the current tab, and SelectedEditVm exposes that tab's
 * editor. Title follows the name in the description and is refreshed while the view is active.
 */
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Reactive.Disposables;
using System.Reactive.Linq;
using Solsarel.Core.Gui.Tabs;
using ReactiveUI;

namespace Solsarel.Tech.Plasma.Gui.Editing
{
    public class PlasmaTechRepositoryVm : PlasmaTechEditableVmBase<PlasmaTechRepository>
    {
        #region -- Public Properties --

        /// <summary>
        /// Each call wraps the same list in a new read-only view, so tab order is always the order
        /// in which the constructor adds the tabs.
        /// </summary>
        public ReadOnlyCollection<PlasmaTechTabVm> Tabs => tabs_.AsReadOnly();

        public PlasmaTechTabVm SelectedEditTab
        {
            get => selectedEditTab_;
            set
            {
                this.RaiseAndSetIfChanged(ref selectedEditTab_, value);
                // The raise happens on every set, even when the tab is unchanged, so bindings to
                // SelectedEditVm re-read it whenever a tab is assigned.
                this.RaisePropertyChanged(nameof(SelectedEditVm));
            }
        }

        /// <summary>
        /// This is null when no tab is selected or when the tab's view model is not an
        /// IPlasmaTechEditingVm.
        /// </summary>
        public IPlasmaTechEditingVm SelectedEditVm => SelectedEditTab?.ViewModel as IPlasmaTechEditingVm;

        /// <summary>
        /// Nothing raises a change for this property on its own; the WhenActivated subscription in
        /// the constructor raises it when the description's name value changes.
        /// </summary>
        public string Title => DescriptionVm.NameVm.Value;

        public PlasmaTechRepositoryDescriptionVm DescriptionVm { get; }
        public UniqueEntityRepositoryVm<Consumable> ConsumablesVm { get; }
        public UniqueEntityRepositoryVm<Gas> GasesVm { get; }
        public UniqueEntityRepositoryVm<PlasmaProcess> PlasmaProcessesVm { get; }
        public MaterialEntryVm MaterialsVm { get; }
        public ConsumableGroupEntryVm ConsumableGroupsVm { get; }
        public CutSettingTableEntryVm CutSettingTablesVm { get; }

        public ThcEdgeDetectSettingTableEntryVm ThcEdgeDetectSettingTablesVm { get; }

        #endregion

        #region -- Data --

        /// <summary>
        /// Keep tabs in the order they will be displayed.
        /// </summary>
        private readonly List<PlasmaTechTabVm> tabs_ = new List<PlasmaTechTabVm>();
        private PlasmaTechTabVm selectedEditTab_;

        #endregion

        #region -- Client Interface --

        public PlasmaTechRepositoryVm(PlasmaTechEditingVmCommonServices vmScope)
            : base(vmScope)
        {
            // We define our tabs in the order we wish them displayed.
            DescriptionVm = new PlasmaTechRepositoryDescriptionVm(PlasmaEditingServices);
            tabs_.Add(new PlasmaTechTabVm(DescriptionVm) { Title = Translator.Translate("Summary"), IconKey = "NoteText" });

            ConsumablesVm = new UniqueEntityEntryVm<Consumable>(PlasmaEditingServices) { Title = Translator.Translate("Consumables") };
            tabs_.Add(new PlasmaTechTabVm(ConsumablesVm) { Title = Translator.Translate("Consumables"), IconKey = "Wrench" });

            GasesVm = new UniqueEntityEntryVm<Gas>(PlasmaEditingServices) { Title = Translator.Translate("Gases") };
            tabs_.Add(new PlasmaTechTabVm(GasesVm) { Title = Translator.Translate("Assist Gases"), IconKey = "GasCylinder" });

            PlasmaProcessesVm = new UniqueEntityEntryVm<PlasmaProcess>(PlasmaEditingServices) { Title = Translator.Translate("Processes") };
            // The "\r\n" is part of the string passed to the translator, so the tab header is
            // split over two lines.
            tabs_.Add(new PlasmaTechTabVm(PlasmaProcessesVm) { Title = Translator.Translate("Plasma\r\nProcesses"), IconKey = "Fire" });

            MaterialsVm = new MaterialEntryVm(PlasmaEditingServices);
            tabs_.Add(new PlasmaTechTabVm(MaterialsVm) { Title = Translator.Translate("Materials"), IconKey = "Layers" });

            ConsumableGroupsVm = new ConsumableGroupEntryVm(PlasmaEditingServices);
            tabs_.Add(new PlasmaTechTabVm(ConsumableGroupsVm) { Title = Translator.Translate("Consumable\r\nGroups"), IconKey = "Group" });

            CutSettingTablesVm = new CutSettingTableEntryVm(PlasmaEditingServices);
            tabs_.Add(new PlasmaTechTabVm(CutSettingTablesVm) { Title = Translator.Translate("Process Tables"), IconKey = "Table" });

            ThcEdgeDetectSettingTablesVm = new ThcEdgeDetectSettingTableEntryVm(PlasmaEditingServices);
            tabs_.Add(new PlasmaTechTabVm(ThcEdgeDetectSettingTablesVm) { Title = Translator.Translate("THC\r\nEdge Tables"), IconKey = "SineWave" });

            // The subscription exists only while the view model is active and is disposed when it
            // is deactivated. ObserveOn raises the Title change on the dispatcher scheduler.
            this.WhenActivated(disposables =>
            {
                // Also update title if the name is changed.
                this.WhenAnyValue(x => x.DescriptionVm.NameVm.Value)
                    .ObserveOn(SchedulerProvider.Dispatcher)
                    .Subscribe(_ => this.RaisePropertyChanged(nameof(Title)))
                    .DisposeWith(disposables);
            });
        }

        public override void AssignModel(PlasmaTechRepository model)
        {
            // The base runs first, and then each child receives its own part of the repository. A
            // null model passes null to every child through the ?. operators, which clears all
            // tabs together.
            base.AssignModel(model);

            DescriptionVm.AssignModel(model?.Description);
            ConsumablesVm.AssignModel(model?.Consumables);
            GasesVm.AssignModel(model?.AssistGases);
            PlasmaProcessesVm.AssignModel(model?.PlasmaProcesses);
            MaterialsVm.AssignModel(model?.Materials);
            ConsumableGroupsVm.AssignModel(model?.ConsumableGroups);
            CutSettingTablesVm.AssignModel(model?.CutSettingTables);
            ThcEdgeDetectSettingTablesVm.AssignModel(model?.ThcEdgeDetectSettingTables);
        }

        #endregion
    }
}
