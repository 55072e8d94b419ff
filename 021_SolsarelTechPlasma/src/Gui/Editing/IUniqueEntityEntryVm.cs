/*
 * Adds editing commands to the repository view-model contract; each is a ReactiveCommand that
 * takes and returns Unit, so a view can bind to them without knowing the entity type.
 */
using Solsarel.Core.Gui;
using Solsarel.Core.Unique;
using ReactiveUI;
using System.Reactive;

namespace Solsarel.Tech.Plasma.Gui.Editing
{
    public interface IUniqueEntityEntryVm : IUniqueEntityRepositoryVm
    {
        #region Commands
        ReactiveCommand<Unit, Unit> AddNew { get; }
        ReactiveCommand<Unit, Unit> DeleteSelected { get; }
        ReactiveCommand<Unit, Unit> CopySelected { get; }
        ReactiveCommand<Unit, Unit> Paste { get; }
        #endregion
    }
}
