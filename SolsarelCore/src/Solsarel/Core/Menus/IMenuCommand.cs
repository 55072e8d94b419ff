using System;

namespace Solsarel.Core.Menus
{
    /// <summary>
    /// A menu entry that runs something when chosen.
    /// </summary>
    public interface IMenuCommand : IMenuEntry
    {
        IObservable<bool> EnabledObs { get; }

        void Execute();
    }
}
