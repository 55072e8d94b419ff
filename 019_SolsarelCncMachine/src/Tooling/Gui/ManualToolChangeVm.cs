/*
 * Holds what the manual tool change prompt shows. The captions are translated through the base
 * class's Translator each time they are read. The tool number, diameter, description and length
 * are plain settable values that raise no change notification of their own. The constructor only
 * passes its dependencies to VmBase.
 */
namespace Solsarel.Cnc.Machine.Tooling.Gui
{
    using Solsarel.Core.Gui;
    using Solsarel.Core.Reactive;
    using Solsarel.Core.Translation;

    public class ManualToolChangeVm : VmBase
    {
        public string ToolChangePromptText => this.Translator.Translate("Please change to the following tool before continuing:");

        public string ToolChangeNumberTitle => this.Translator.Translate("Number:");

        public string ToolChangeDiameterTitle => this.Translator.Translate("Diameter:");

        public string ToolChangeDescriptionTitle => this.Translator.Translate("Description:");

        public string ToolChangeLengthTitle => this.Translator.Translate("Length:");

        public int ToolChangeNumber { get; set; }

        public string ToolDiameter { get; set; }

        public string ToolDescription { get; set; }

        public string ToolLength { get; set; }

        public ManualToolChangeVm(ISchedulerProvider schedulerProvider, ITranslationProvider translator)
            : base(schedulerProvider, translator)
        {
        }
    }
}
