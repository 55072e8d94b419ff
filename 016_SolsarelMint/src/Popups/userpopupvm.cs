/*
 * Wraps a UserPopup for the popup view, passing its title, text, hyperlink caption, hyperlink and
 * icon through as read-only properties.
 */
using System;
using Solsarel.Core.Gui;
using Solsarel.Core.Reactive;
using Solsarel.Core.Translation;
using ReactiveUI;


namespace Solsarel.Mint.Popups
{
    public class UserPopupVm : VmBase
    {
        private readonly UserPopup popup_;

        public String MessageTitle => popup_.MessageTitle;

        public String MessageText => popup_.MessageText;

        public String HyperlinkMessage => popup_.HyperlinkMessage;

        public String Hyperlink => popup_.Hyperlink;

        public String Icon => popup_.Icon;

        public UserPopupVm(ISchedulerProvider schedulerProvider, ITranslationProvider translator, UserPopup popup) : base(schedulerProvider, translator)
        {
            // A null popup is rejected here, so the properties never dereference null; the
            // exception carries no parameter name.
            popup_ = popup ?? throw new ArgumentNullException();
        }
    }
}
