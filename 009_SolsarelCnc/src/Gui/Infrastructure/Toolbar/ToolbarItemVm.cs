using ReactiveUI;

namespace Solsarel.Cnc.Gui.Infrastructure.Toolbar
{
    /// <summary>
    /// What a toolbar button shows: a title, the name of a Material icon and a tool tip.
    /// </summary>
    public class ToolbarItemVm : ReactiveObject
    {
        private string title_;
        private string iconKind_;
        private string toolTipDetail_;

        public string Title
        {
            get => title_;
            set => this.RaiseAndSetIfChanged(ref title_, value);
        }

        public string IconKind
        {
            get => iconKind_;
            set => this.RaiseAndSetIfChanged(ref iconKind_, value);
        }

        public string ToolTipDetail
        {
            get => toolTipDetail_;
            set => this.RaiseAndSetIfChanged(ref toolTipDetail_, value);
        }
    }
}
