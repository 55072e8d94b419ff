using System;

namespace Solsarel.Core.Command
{
    /// <summary>
    /// Carries out one kind of command object; <see cref="Enabled"/> and <see cref="EnabledObs"/>
    /// tell whether <see cref="Execute"/> may be called now.
    /// </summary>
    public interface ICommandHandler<in T>
    {
        bool Enabled { get; }

        IObservable<bool> EnabledObs { get; }

        void Execute(T command);
    }
}
