using Solsarel.Core.Gui;
using Solsarel.Core.Reactive;
using Solsarel.Core.Translation;
using ReactiveUI;

namespace Solsarel.Cnc.Machine.Attachments.Gui
{
    /// <summary>
    /// Options of the active attachment shown beside it: whether the machine returns to the same
    /// XY after an attachment change.
    /// </summary>
    public class ActiveAttachmentOptionsVm : VmBase
    {
        private bool returnToSameXyAfterChange_;

        public ActiveAttachmentOptionsVm(ISchedulerProvider schedulerProvider, ITranslationProvider translator)
            : base(schedulerProvider, translator)
        {
            Title = Translator.Translate("Attachment Options");
            ReturnToSameXyTitle = Translator.Translate("Return to same XY after change");
        }

        public string ReturnToSameXyTitle { get; }

        public bool ReturnToSameXyAfterChange
        {
            get => returnToSameXyAfterChange_;
            set => this.RaiseAndSetIfChanged(ref returnToSameXyAfterChange_, value);
        }
    }
}
