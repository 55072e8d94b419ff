/*
 * Entry view model for editing consumable group aliases. Its title is set from a translated label,
 * and it can expose the entities of a consumable group repository that is handed in after
 * construction.
 */
using System.Collections.Generic;
using System.Reactive;
using System.Reactive.Linq;
using System.Reactive.Subjects;
using DynamicData;
using DynamicData.Binding;
using Solsarel.Core.Command;
using Solsarel.Core.Dialog;
using Solsarel.Core.Gui;
using Solsarel.Core.Unique;
using Solsarel.Core.Translation;
using ReactiveUI;
using Solsarel.Core.Reactive;

namespace Solsarel.Tech.Plasma.Gui.Editing
{
    public class ConsumableGroupAliasEntryVm : UniqueEntityEntryVm<ConsumableGroupAlias>
    {
        private IUniqueEntityRepository<ConsumableGroup> availableGroups_;
                
        /// <summary>
        /// Null until AssignAvailableGroups is called. The getter reads the repository's current
        /// items on each access, so the next read after a new assignment returns the new
        /// repository's items.
        /// </summary>
        public System.Collections.IEnumerable AvailableGroups { get { return availableGroups_?.Entities.Items; } }

        public ConsumableGroupAliasEntryVm(PlasmaTechEditingVmCommonServices vmScope)
            : base(vmScope)
        {
            Title = Translator.Translate("Consumable Group Aliases");
        }

        /// <summary>
        /// Replaces any earlier repository. Passing null makes AvailableGroups return null again.
        /// </summary>
        public void AssignAvailableGroups(IUniqueEntityRepository<ConsumableGroup> availableGroups)
        {
            availableGroups_ = availableGroups;
        }
    }
}
