using System;
using DynamicData;

namespace Solsarel.Core.Workspace
{
    /// <summary>
    /// A set of open documents with one active: its title, and whether the active one has
    /// changes not yet saved.
    /// </summary>
    public interface IWorkspace<T>
    {
        IObservableList<T> Documents { get; }

        T ActiveDocument { get; set; }

        bool ActiveDocumentUnsaved { get; }

        IObservable<bool> ActiveDocumentUnsavedObs { get; }

        string Title { get; }
    }
}
