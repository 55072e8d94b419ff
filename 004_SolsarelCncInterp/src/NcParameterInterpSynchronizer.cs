/*
 * Command handler that copies the parameter manager's current numbered parameters, then its named
 * ones, into an interpreter. It is always enabled, and it silently ignores a null command or a
 * command with no interpreter.
 */
namespace Solsarel.Cnc.Interp
{
    using System;
    using System.Linq;
    using System.Reactive.Linq;
    using Solsarel.Cnc.Nc;
    using Solsarel.Core.Command;

    public class NcParameterInterpSynchronizer : ICommandHandler<NcInterpSyncCommand>
    {
        private readonly NcParameterManager paramManager_;

        public bool Enabled => true;
        public IObservable<bool> EnabledObs => Observable.Return(true);

        public NcParameterInterpSynchronizer(NcParameterManager paramManager)
        {
            this.paramManager_ = paramManager ?? throw new ArgumentNullException(nameof(paramManager));
        }

        public void Execute(NcInterpSyncCommand command)
        {
            if (command == null || command.Interp == null)
            {
                return;
            }

            // ToList snapshots the manager's current items into a new list before it is handed to
            // the interpreter.
            var numberedParameters = this.paramManager_.NumberedParameters.Items.ToList();
            command.Interp.SetNumberedParameters(numberedParameters);

            var namedParameters = this.paramManager_.NamedParameters.Items.ToList();
            command.Interp.SetNamedParameters(namedParameters);
        }
    }
}
