/*
 * Type-keyed factory for the plasma selection view models. Each registered type maps to a function
 * that builds it from a PlasmaTechSelectionVmFactoryArgs. The constructor registers seven view
 * model types, each taking the controllers or provider it needs from the arguments. Register lets
 * later code add a creator, or replace one when asked, and Create dispatches on the requested view
 * model type.
 */
using Solsarel.Core.Factory;
using Solsarel.Tech.Plasma;
using Solsarel.Tech.Plasma.Gui.Editing;
using System;
using System.Collections.Generic;
using System.Linq;

namespace Solsarel.Tech.Plasma.Gui.Selection
{
    public class PlasmaTechSelectionVmFactory : IFactory<PlasmaTechSelectionVmBase, PlasmaTechSelectionVmFactoryArgs>
    {
        /// <summary>
        /// Holds exactly one creator per type. Lookups use the exact Type, so a subclass is not
        /// matched by its base type's entry.
        /// </summary>
        protected Dictionary<Type, Func<PlasmaTechSelectionVmFactoryArgs, PlasmaTechSelectionVmBase>> FactoryFuncs { get; } = new Dictionary<Type, Func<PlasmaTechSelectionVmFactoryArgs, PlasmaTechSelectionVmBase>>();

        public PlasmaTechSelectionVmFactory()
        {
            Register(typeof(TechSettingConsumableSelectionVm), (PlasmaTechSelectionVmFactoryArgs args) =>
            {
                return new TechSettingConsumableSelectionVm(args.CommonServices, args.TechSettingController);
            });

            Register(typeof(MaterialSelectionVm), (PlasmaTechSelectionVmFactoryArgs args) =>
            {
                return new MaterialSelectionVm(args.CommonServices, args.TechSettingController);
            });

            Register(typeof(CutSettingSelectionVm), (PlasmaTechSelectionVmFactoryArgs args) =>
            {
                return new CutSettingSelectionVm(args.CommonServices, args.TechSettingController);
            });

            Register(typeof(CutSettingOverrideVm), (PlasmaTechSelectionVmFactoryArgs args) =>
            {
                return new CutSettingOverrideVm(args.CommonServices, args.TechSettingController);
            });

            Register(typeof(PlasmaTechSelectionVm), (PlasmaTechSelectionVmFactoryArgs args) =>
            {
                return new PlasmaTechSelectionVm(args.CommonServices, args.TechSettingController, args.ConsumableController);
            });

            Register(typeof(CutSettingSummaryVm), (PlasmaTechSelectionVmFactoryArgs args) =>
            {
                // Uses TechSelectionProvider rather than a controller, so callers must set that
                // argument when requesting this type.
                return new CutSettingSummaryVm(args.CommonServices, args.TechSelectionProvider);
            });

            Register(typeof(ConsumableSelectionVm), (PlasmaTechSelectionVmFactoryArgs args) =>
            {
                return new ConsumableSelectionVm(args.CommonServices, args.TechSettingController, args.ConsumableController);
            });
        }

        /// <summary>
        /// An unknown type is added. A type already present throws unless overwrite is true, in
        /// which case its earlier creator is replaced.
        /// </summary>
        public void Register(Type t, Func<PlasmaTechSelectionVmFactoryArgs, PlasmaTechSelectionVmBase> creator, bool overwrite = false)
        {
            if (!FactoryFuncs.ContainsKey(t))
                FactoryFuncs.Add(t, creator);
            else
            {
                if (overwrite)
                {
                    FactoryFuncs[t] = creator;
                }
                else
                    throw new Exception("Duplicate entry without overwrite specified.");
            }
        }

        /// <summary>
        /// Example: args with VmType typeof(CutSettingOverrideVm) run the creator registered above
        /// and return a new CutSettingOverrideVm for args.TechSettingController. An unregistered
        /// type throws NotSupportedException, and null args throw ArgumentNullException.
        /// </summary>
        public PlasmaTechSelectionVmBase Create(PlasmaTechSelectionVmFactoryArgs arg)
        {
            if (arg == null)
                throw new ArgumentNullException(nameof(arg));

            if (FactoryFuncs.Keys.Contains(arg.VmType))
            {
                return FactoryFuncs[arg.VmType].Invoke(arg);
            }
            else
                throw new NotSupportedException();
        }
        
        /// <summary>
        /// Always throws, so return types cannot be queried from this factory.
        /// </summary>
        public Type GetRegisteredReturnType(Type type)
        {
            throw new NotSupportedException();
        }
    }
}
