/*
 * Bundles the four services every plasma selection view model needs, so constructors and factory
 * arguments can pass a single object: scheduler, translator, unit details and the view model
 * factory. All four are required and fixed after construction.
 */
using Solsarel.Core.Factory;
using Solsarel.Core.Reactive;
using Solsarel.Core.Translation;
using Solsarel.Core.Units;
using System;

namespace Solsarel.Tech.Plasma.Gui.Selection
{
    public class PlasmaTechSelectionVmCommonServices
    {
        public ISchedulerProvider SchedulerProvider { get; }
        public ITranslationProvider Translator { get; }
        public IUnitDetailProvider UnitDetailProvider { get; }
        public IFactory<PlasmaTechSelectionVmBase, PlasmaTechSelectionVmFactoryArgs> Factory { get; }

        /// <summary>
        /// Each argument is checked in order, so the first null one is the argument named in the
        /// thrown ArgumentNullException.
        /// </summary>
        public PlasmaTechSelectionVmCommonServices(
            ISchedulerProvider schedulerProvider, 
            ITranslationProvider translator, 
            IUnitDetailProvider unitDetailProvider,
            IFactory<PlasmaTechSelectionVmBase, PlasmaTechSelectionVmFactoryArgs> factory)
        {
            SchedulerProvider = schedulerProvider ?? throw new ArgumentNullException(nameof(schedulerProvider));
            Translator = translator ?? throw new ArgumentNullException(nameof(translator));
            UnitDetailProvider = unitDetailProvider ?? throw new ArgumentNullException(nameof(unitDetailProvider));
            Factory = factory ?? throw new ArgumentNullException(nameof(factory));
        }
    }
}
