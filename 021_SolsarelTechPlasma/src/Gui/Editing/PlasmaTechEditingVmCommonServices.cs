/*
 * Bundles the shared editing services with the factory that builds plasma editors, so an editor
 * holding it can create child editors that share the same scheduler, translator, clipboard and
 * unit services. A null factory is rejected at construction.
 */
using System;
using Solsarel.Core.Clipboard;
using Solsarel.Core.Factory;
using Solsarel.Core.Gui;
using Solsarel.Core.Reactive;
using Solsarel.Core.Translation;
using Solsarel.Core.Units;

namespace Solsarel.Tech.Plasma.Gui.Editing
{
    /// <summary>
    /// The editing services plus the factory that builds the editor of each plasma technology type.
    /// </summary>
    public class PlasmaTechEditingVmCommonServices : EditingVmCommonServices
    {
        /// <summary>
        /// Editors read this to build the editor of a child model.
        /// </summary>
        public IFactory<IPlasmaTechEditingVm, PlasmaTechEditingVmFactoryArgs> Factory { get; }

        public PlasmaTechEditingVmCommonServices(
            ISchedulerProvider schedulerProvider,
            ITranslationProvider translator,
            IClipboardService clipboardService,
            IUnitDetailProvider unitDetailProvider,
            IFactory<IPlasmaTechEditingVm, PlasmaTechEditingVmFactoryArgs> factory)
            : base(schedulerProvider, translator, clipboardService, unitDetailProvider)
        {
            Factory = factory ?? throw new ArgumentNullException(nameof(factory));
        }
    }
}
