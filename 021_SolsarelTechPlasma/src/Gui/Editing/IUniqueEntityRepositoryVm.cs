/*
 * Describes a view model over a repository without naming the entity type: its title, per-entity
 * editing view models, single and multiple selection, and a read-only flag, with changes raised
 * through INotifyPropertyChanged.
 */
using Solsarel.Core.Gui;
using System;
using System.Collections;
using System.Collections.ObjectModel;
using System.ComponentModel;

namespace Solsarel.Tech.Plasma.Gui.Editing
{
    public interface IUniqueEntityRepositoryVm : INotifyPropertyChanged
    {
        #region Public Properties
        string Title { get; }

        #endregion
        #region Public Methods

        /// <summary>
        /// Implementations return the view-model type that their factory has registered for the
        /// entity type.
        /// </summary>
        Type GetVmType();
        string TranslateHeader(string header);
        bool IsReadOnly { get; }
        IPlasmaTechEditingVm SelectedVm { get; set; }
        IList SelectedVms { get; set; }

        ReadOnlyObservableCollection<IPlasmaTechEditingVm> EditableVms { get; }
        #endregion
    }
}
