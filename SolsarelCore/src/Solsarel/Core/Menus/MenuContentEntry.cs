using ReactiveUI;
using Solsarel.Core.Gui;

namespace Solsarel.Core.Menus
{
    /// <summary>
    /// A menu entry that shows a view model (a control panel) instead of a command.
    /// </summary>
    public class MenuContentEntry : ReactiveObject, IMenuEntry
    {
        public MenuContentEntry(object content, string contentViewContract = null)
        {
            Content = content;
            ContentViewContract = contentViewContract;
        }

        public object Content { get; }

        public string ContentViewContract { get; }

        public bool Enabled => true;

        public string Title => (Content as VmBase)?.Title;

        public string Tooltip => null;

        public string TooltipDetails => null;

        public string IconKey => null;

        public double TitleMinWidth => 0.0;
    }
}
