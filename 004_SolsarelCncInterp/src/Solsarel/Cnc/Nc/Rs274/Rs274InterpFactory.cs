/*
 * Builds RS274 interpreters from the configured NC directory paths and the unit settings. It runs
 * the sync handler on each new interpreter before returning it, so no caller gets an
 * unsynchronized one. All four dependencies are required at construction.
 */
namespace Solsarel.Cnc.Nc.Rs274
{
    using Solsarel.Cnc.Interp;
    using Solsarel.Core.Command;
    using Solsarel.Core.Factory;
    using Solsarel.Core.Units;

    public class Rs274InterpFactory : IFactory<INcInterp, NcInterpFactoryArgs>
    {
        private readonly IUnitDetailProvider units_;
        private readonly Rs274InterpSettings settings_;
        private readonly ICommandHandler<NcInterpSyncCommand> interpSyncHandler_;
        private readonly UnitDetail machineConfigUnits_;

        public Rs274InterpFactory(IUnitDetailProvider units, UnitDetail machineConfigUnits, Rs274InterpSettings settings, ICommandHandler<NcInterpSyncCommand> interpSyncHandler)
        {
            this.units_ = units ?? throw new System.ArgumentNullException(nameof(units));
            this.settings_ = settings ?? throw new System.ArgumentNullException(nameof(settings));
            this.interpSyncHandler_ = interpSyncHandler ?? throw new System.ArgumentNullException(nameof(interpSyncHandler));
            this.machineConfigUnits_ = machineConfigUnits ?? throw new System.ArgumentNullException(nameof(machineConfigUnits));
        }

        /// <summary>
        /// The argument is ignored. Each call constructs a fresh interpreter; if the sync handler
        /// throws, that interpreter is never returned.
        /// </summary>
        public INcInterp Create(NcInterpFactoryArgs unused)
        {
            Rs274Interp interp = new Rs274Interp(settings_.NcDirectoryPaths, units_, machineConfigUnits_);
            interpSyncHandler_.Execute(new NcInterpSyncCommand(interp));
            return interp;
        }

        /// <summary>
        /// Returns Rs274Interp regardless of the type passed in.
        /// </summary>
        public System.Type GetRegisteredReturnType(System.Type t)
        {
            return typeof(Rs274Interp);
        }
    }
}
