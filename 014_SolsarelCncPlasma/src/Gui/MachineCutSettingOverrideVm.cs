/*
 * Extends the plasma cut-setting override view model so that each apply attempt is logged, and so
 * that key locking can be requested through an injected command handler. ApplyOverride leaves the
 * decision to the base class and only reports the outcome. On success it logs the nine
 * user-entered values; on rejection it logs the four flags read after the base call. LockKeys and
 * UnlockKeys each send a LockKeysCommand with this view model as its source, passing true to lock
 * and false to unlock.
 */
using Solsarel.Core.Command;
using Solsarel.Core.Gui;
using Solsarel.Core.Numeric;
using Solsarel.Tech.Plasma;
using Solsarel.Tech.Plasma.Gui.Selection;
using ReactiveUI;
using Serilog;
using System;
using System.Runtime.CompilerServices;

namespace Solsarel.Cnc.Plasma.Gui
{
    public class MachineCutSettingOverrideVm : CutSettingOverrideVm
    {
        private static readonly ILogger log_ = Log.ForContext<MachineCutSettingOverrideVm>();

        private readonly ICommandHandler<LockKeysCommand> keyLocker_;

        public MachineCutSettingOverrideVm(PlasmaTechSelectionVmCommonServices commonServices,
            IPlasmaTechSelectionController controller, ICommandHandler<LockKeysCommand> keyLocker) :
            base(commonServices, controller)
        {
            // A null handler fails here at construction rather than later inside LockKeys or
            // UnlockKeys.
            keyLocker_ = keyLocker ?? throw new ArgumentNullException(nameof(keyLocker));
        }

        public override bool ApplyOverride()
        {
            // The base result alone decides acceptance, and this override returns it as is after
            // logging.
            var ovr = base.ApplyOverride();

            if(ovr)
            {
                log_.Information("Applied plasma cut-setting override: Voltage={Voltage}, Current={Current}, Kerf={Kerf}, PierceHeight={PierceHeight}, PierceDelay={PierceDelay}, CutHeight={CutHeight}, CutFeed={CutFeed}, RapidHeight={RapidHeight}, RPlane={RPlane}",
                    VoltageInputVm.UserInput.Value, CurrentInputVm.UserInput.Value, KerfWidthInputVm.UserInput.Value, 
                    PierceHeightInputVm.UserInput.Value, PierceDelayInputVm.UserInput.Value, CutHeightInputVm.UserInput.Value,
                    CutFeedInputVm.UserInput.Value, RapidHeightInputVm.UserInput.Value, RPlaneHeightInputVm.UserInput.Value);
            }
            else
            {
                log_.Warning("Rejected plasma cut-setting override Enabled={Enabled} InputsAreCommitReady={InputsAreCommitReady} HasOverrideChange={HasOverrideChange} HasAssignedLinearUnits={HasAssignedLinearUnits}",
                    EnableOverride, InputsAreCommitReady, HasOverrideChange, HasAssignedLinearUnits);
            }

            return ovr;
        }

        public void LockKeys()
        {
            keyLocker_.Execute(new LockKeysCommand(this, true));
        }

        public void UnlockKeys()
        {
            keyLocker_.Execute(new LockKeysCommand(this, false));
        }
    }
}
