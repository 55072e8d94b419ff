using Solsarel.Core.Menus;
using Solsarel.Core.Reactive;
using Solsarel.Core.Translation;

namespace Solsarel.Core.Gui
{
    /// <summary>
    /// The view model of a menu entry that shows a panel: the panel's view model and the view
    /// contract to show it with.
    /// </summary>
    public class MenuContentVm : MenuEntryVmBase
    {
        public MenuContentVm(ISchedulerProvider schedulerProvider, ITranslationProvider translator, MenuContentEntry entry)
            : base(schedulerProvider, translator, entry)
        {
            ContentVm = entry.Content;
            ContentViewContract = entry.ContentViewContract;
        }

        public object ContentVm { get; }

        public string ContentViewContract { get; }
    }
}
