/*
 * Bundles four services into one immutable object that is handed to every editor constructor.
 * Schedulers and translator are required; clipboard and unit provider may be null.
 */
using System;
using Solsarel.Core.Clipboard;
using Solsarel.Core.Reactive;
using Solsarel.Core.Translation;
using Solsarel.Core.Units;

namespace Solsarel.Core.Gui
{
    /// <summary>
    /// The services every editing view model needs: schedulers, translator, clipboard and units.
    /// </summary>
    public class EditingVmCommonServices
    {
        public EditingVmCommonServices(ISchedulerProvider schedulerProvider, ITranslationProvider translator,
                                       IClipboardService clipboardService, IUnitDetailProvider unitDetailProvider)
        {
            SchedulerProvider = schedulerProvider ?? throw new ArgumentNullException(nameof(schedulerProvider));
            Translator = translator ?? throw new ArgumentNullException(nameof(translator));
            // The clipboard and unit provider are not checked, so EditableVmBase can pass on null
            // for either, and any code using them must allow for it.
            ClipboardService = clipboardService;
            UnitDetailProvider = unitDetailProvider;
        }

        public ISchedulerProvider SchedulerProvider { get; }

        public ITranslationProvider Translator { get; }

        public IClipboardService ClipboardService { get; }

        public IUnitDetailProvider UnitDetailProvider { get; }
    }
}
