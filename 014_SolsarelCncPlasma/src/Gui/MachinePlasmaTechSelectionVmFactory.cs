/*
 * Registers one delegate under both the base override type and the machine type, so a request for
 * either type builds a MachineCutSettingOverrideVm that carries the injected key-lock handler.
 */
using Solsarel.Core.Command;
using Solsarel.Core.Gui;
using Solsarel.Tech.Plasma.Gui.Selection;
using System;

namespace Solsarel.Cnc.Plasma.Gui
{
    public class MachinePlasmaTechSelectionVmFactory : PlasmaTechSelectionVmFactory
    {
        private readonly ICommandHandler<LockKeysCommand> keyLocker_;

        public MachinePlasmaTechSelectionVmFactory(ICommandHandler<LockKeysCommand> keyLocker) : base()
        {
            // A null handler fails here, before the factory delegate can capture it.
            keyLocker_ = keyLocker ?? throw new ArgumentNullException(nameof(keyLocker));

            Func<PlasmaTechSelectionVmFactoryArgs, PlasmaTechSelectionVmBase> factoryFunc = args =>
            {
                return new MachineCutSettingOverrideVm(args.CommonServices, args.TechSettingController, keyLocker_);
            };

            Register(typeof(CutSettingOverrideVm), factoryFunc, true);
            Register(typeof(MachineCutSettingOverrideVm), factoryFunc, true);
        }
    }
}
