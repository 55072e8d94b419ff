/*
 * Shows one tab, the consumable alias list, for an alias file. AssignModel titles the editor with
 * the parent repository's name and gives the alias editor first the parent's consumable groups,
 * then the file's aliases.
 */
using System.Collections.Generic;
using System.Collections.ObjectModel;
using ReactiveUI;

namespace Solsarel.Tech.Plasma.Gui.Editing
{
    /// <summary>
    /// Editor of one consumable alias file: its aliases, chosen among the consumable groups of the
    /// plasma repository the file belongs to.
    /// </summary>
    public class PlasmaFileConsumableGroupAliasRepositoryVm : PlasmaTechEditableVmBase<FileConsumableGroupAliasRepository>
    {
        private readonly List<PlasmaTechTabVm> tabs_ = new List<PlasmaTechTabVm>();
        private PlasmaTechTabVm selectedEditTab_;

        public ReadOnlyCollection<PlasmaTechTabVm> Tabs => tabs_.AsReadOnly();

        public PlasmaTechTabVm SelectedEditTab
        {
            get => selectedEditTab_;
            set
            {
                this.RaiseAndSetIfChanged(ref selectedEditTab_, value);
                // SelectedEditVm is derived from the selected tab, so views bound to it are told
                // of the change here.
                this.RaisePropertyChanged(nameof(SelectedEditVm));
            }
        }

        public IPlasmaTechEditingVm SelectedEditVm => SelectedEditTab?.ViewModel as IPlasmaTechEditingVm;

        public ConsumableGroupAliasEntryVm AliasesVm { get; }

        public PlasmaFileConsumableGroupAliasRepositoryVm(PlasmaTechEditingVmCommonServices vmScope) : base(vmScope)
        {
            AliasesVm = new ConsumableGroupAliasEntryVm(PlasmaEditingServices);
            // The tab list is filled once here and never changes, so Tabs always holds this single
            // tab.
            tabs_.Add(new PlasmaTechTabVm(AliasesVm) { Title = Translator.Translate("Consumables"), IconKey = "Wrench" });
        }

        public override void AssignModel(FileConsumableGroupAliasRepository model)
        {
            base.AssignModel(model);
            Title = model?.ParentRepository?.Description?.Name;
            // Groups go in before the aliases; a null model or parent passes null to both calls.
            AliasesVm.AssignAvailableGroups(model?.ParentRepository?.ConsumableGroups);
            AliasesVm.AssignModel(model?.Aliases);
        }
    }
}
