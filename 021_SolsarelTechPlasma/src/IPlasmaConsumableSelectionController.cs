/*
 * Declares the contracts for choosing consumables. A provider exposes the current selection state.
 * A controller adds an alias repository, observable lists of available and unavailable group
 * aliases, and methods that change the selection.
 */
using DynamicData;
using System.ComponentModel;
using System.Reactive.Concurrency;
using System.Reactive.Linq;

namespace Solsarel.Tech.Plasma
{
    public interface IPlasmaConsumableSelectionController : IPlasmaConsumableSelectionProvider, INotifyPropertyChanged
    {
        #region Public Properties
        FileConsumableGroupAliasRepository AliasRepository { get; }
        IObservableList<ConsumableGroupAlias> AvailableConsumableGroupAliases { get; }
        IObservableList<ConsumableGroupAlias> UnavailableConsumableGroupAliases { get; }
        #endregion
        #region Public Methods
        void SelectConsumableGroup(ConsumableGroup group);
        void SelectConsumables(ConsumableGroupAlias consumables);
        /// <summary>
        /// Applies a whole selection state in one call, rather than one step at a time.
        /// </summary>
        void SelectMany(PlasmaConsumableSelectionState selections);
        #endregion
    }
    public interface IPlasmaConsumableSelectionProvider : INotifyPropertyChanged
    {
        PlasmaConsumableSelectionState Selection { get; }
    }
}
