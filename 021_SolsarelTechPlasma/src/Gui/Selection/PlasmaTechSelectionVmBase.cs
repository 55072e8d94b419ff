/*
 * Base for the plasma selection view models. It passes the scheduler and translator from the
 * shared services bundle to VmBase and exposes the bundle, its unit detail provider and its view
 * model factory to subclasses.
 */
using DynamicData;
using DynamicData.Binding;
using Solsarel.Core.Factory;
using Solsarel.Core.Gui;
using Solsarel.Core.Translation;
using Solsarel.Core.Units;
using System;
using System.Reactive;
using System.Reactive.Disposables;
using System.Reactive.Subjects;

namespace Solsarel.Tech.Plasma.Gui.Selection
{
    public class PlasmaTechSelectionVmBase : VmBase
    {
        protected PlasmaTechSelectionVmCommonServices CommonServices { get; }

        /// <summary>
        /// Both shortcuts read through CommonServices on each access and cache nothing.
        /// </summary>
        protected IUnitDetailProvider UnitProvider { get { return CommonServices.UnitDetailProvider; } }

        protected IFactory<PlasmaTechSelectionVmBase, PlasmaTechSelectionVmFactoryArgs> Factory { get { return CommonServices.Factory; } }

        public PlasmaTechSelectionVmBase(PlasmaTechSelectionVmCommonServices commonServices)
            : base(commonServices.SchedulerProvider, commonServices.Translator)
        {
            CommonServices = commonServices ?? throw new ArgumentNullException(nameof(commonServices));
        }
    }
}
