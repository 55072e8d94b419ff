/*
 * Keeps a menu's groups in a DynamicData source list that views watch through Groups, and raises
 * PropertyChanged through ReactiveUI whenever a display property is set to a new value.
 * MenuContributionComposer finds menus by MenuName, adds and removes groups through AddMenuGroup
 * and RemoveMenuGroup, and connects ToolbarPanelState to its store.
 */
using System;
using DynamicData;
using ReactiveUI;
using Solsarel.Core.Gui;

namespace Solsarel.Core.Menus
{
    /// <summary>
    /// A drop-down menu (or toolbar button with a pop-up) holding groups of entries. Its pop-up
    /// panel state lives here so that it outlasts the view models shown for it.
    /// </summary>
    public class Menu : ReactiveObject, IMenuEntry
    {
        /// <summary>
        /// Edits made through AddMenuGroup and RemoveMenuGroup reach subscribers of Groups as
        /// change sets.
        /// </summary>
        private readonly SourceList<MenuGroup> groups_ = new SourceList<MenuGroup>();
        /// <summary>
        /// Starts false, so a new menu is disabled until Enabled is set; a MenuGroup starts enabled
        /// instead.
        /// </summary>
        private bool enabled_;
        private string title_;
        private string tooltip_;
        private string tooltipDetails_;
        private string iconKey_;
        private string menuName_;
        private double titleMinWidth_;
        private bool frameTitle_;

        public IObservableList<MenuGroup> Groups => groups_;

        /// <summary>
        /// Created once with the menu and never replaced, so a store connection made to it stays
        /// valid as long as the menu lives.
        /// </summary>
        public ToolbarMenuPanelStateVm ToolbarPanelState { get; } = new ToolbarMenuPanelStateVm();

        public string MenuName
        {
            get => menuName_;
            set => this.RaiseAndSetIfChanged(ref menuName_, value);
        }

        public bool Enabled
        {
            get => enabled_;
            set => this.RaiseAndSetIfChanged(ref enabled_, value);
        }

        public string Title
        {
            get => title_;
            set => this.RaiseAndSetIfChanged(ref title_, value);
        }

        public string Tooltip
        {
            get => tooltip_;
            set => this.RaiseAndSetIfChanged(ref tooltip_, value);
        }

        public string TooltipDetails
        {
            get => tooltipDetails_;
            set => this.RaiseAndSetIfChanged(ref tooltipDetails_, value);
        }

        public string IconKey
        {
            get => iconKey_;
            set => this.RaiseAndSetIfChanged(ref iconKey_, value);
        }

        public double TitleMinWidth
        {
            get => titleMinWidth_;
            set => this.RaiseAndSetIfChanged(ref titleMinWidth_, value);
        }

        /// <summary>
        /// Shows the title in a frame instead of beside the icon.
        /// </summary>
        public bool FrameTitle
        {
            get => frameTitle_;
            set => this.RaiseAndSetIfChanged(ref frameTitle_, value);
        }

        public void AddMenuGroup(MenuGroup group)
        {
            // Null is refused; no duplicate check is made, so a group added twice is listed twice.
            if (group == null) { throw new ArgumentNullException(nameof(group)); }
            groups_.Add(group);
        }

        public bool RemoveMenuGroup(MenuGroup group)
        {
            // False when the group is not in this menu; the composer's RemoveGroup relies on that
            // to try each menu in turn.
            return groups_.Remove(group);
        }
    }
}
