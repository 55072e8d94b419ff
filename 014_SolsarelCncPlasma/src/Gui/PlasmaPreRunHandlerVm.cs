/*
 * View model for the pre-run confirmation dialog: two titled check boxes whose checked state the
 * caller sets after construction, plus a translated prompt.
 */
using Solsarel.Core;
using Solsarel.Core.Gui;
using Solsarel.Core.Reactive;
using Solsarel.Core.Translation;

namespace Solsarel.Cnc.Plasma.Gui
{
    public class PlasmaPreRunHandlerVm : VmBase
    {
        public IconCheckBoxVm TorchBreakReadyVm { get; }
        public IconCheckBoxVm HalConsumablesReadyVm { get; }

        public PlasmaPreRunHandlerVm(ISchedulerProvider schedulerProvider, ITranslationProvider translator)
            : base(schedulerProvider, translator)
        {
            TorchBreakReadyVm = new IconCheckBoxVm(SchedulerProvider, Translator) { Title = Translator.Translate("Torch Break Override Inactive") };
            HalConsumablesReadyVm = new IconCheckBoxVm(SchedulerProvider, Translator) { Title = Translator.Translate("Consumable Settings Assigned") };
        }

        /// <summary>
        /// Translated on every read, so the prompt follows the current language.
        /// </summary>
        public string OverridePrompt => Translator.Translate("Would you like to continue anyway?");
    }
}
