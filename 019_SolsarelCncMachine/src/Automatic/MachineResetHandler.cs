/*
 * Carries out a reset by calling the force-reset or unlock method of each of its five
 * collaborators in turn, and it reports itself as always enabled.
 */
using System;
using System.Reactive.Linq;
using Solsarel.Cnc.Machine.Files;
using Solsarel.Cnc.Machine.Jogging;
using Solsarel.Cnc.Machine.Mdi;
using Solsarel.Core.Command;

namespace Solsarel.Cnc.Machine.Automatic
{
    /// <summary>
    /// "Reset Control": clears every enable the GUI holds back while waiting for the control, so a
    /// stuck sync, run, program lock, key lock or MDI command no longer blocks the operator.
    /// </summary>
    public class MachineResetHandler : ICommandHandler<MachineResetCommand>
    {
        private readonly MachinekitRemoteFileRepositorySyncHandler fileSync_;
        private readonly AutoController autoController_;
        private readonly MachineNcProgramWorkspace ncWorkspace_;
        private readonly KeyboardController keyboardController_;
        private readonly MdiController mdiController_;

        public MachineResetHandler(
            MachinekitRemoteFileRepositorySyncHandler fileSync,
            AutoController autoController,
            MachineNcProgramWorkspace ncWorkspace,
            KeyboardController keyboardController,
            MdiController mdiController)
        {
            fileSync_ = fileSync ?? throw new ArgumentNullException(nameof(fileSync));
            autoController_ = autoController ?? throw new ArgumentNullException(nameof(autoController));
            ncWorkspace_ = ncWorkspace ?? throw new ArgumentNullException(nameof(ncWorkspace));
            keyboardController_ = keyboardController ?? throw new ArgumentNullException(nameof(keyboardController));
            mdiController_ = mdiController ?? throw new ArgumentNullException(nameof(mdiController));
        }

        /// <summary>
        /// A constant true keeps the reset available while other handlers report themselves
        /// disabled.
        /// </summary>
        public bool Enabled => true;

        public IObservable<bool> EnabledObs => Observable.Return(true);

        /// <summary>
        /// The steps run one after another with no error handling, so an exception from one leaves
        /// the later steps undone. File sync, the automatic controller and MDI are reset before the
        /// workspace and the keys are unlocked.
        /// </summary>
        public void Execute(MachineResetCommand command)
        {
            fileSync_.ForceReset();
            autoController_.ForceReset();
            mdiController_.ForceReset();
            ncWorkspace_.Unlock();
            keyboardController_.UnlockAll();
        }
    }
}
