// Stand-in for the devDept library's viewport (devDept.Velsadex.Viewport): its camera, toolbars and
// mouse navigation settings, kept as set; nothing is drawn.
using System.Collections.ObjectModel;

namespace devDept.Velsadex
{
    public class Viewport
    {
        public Camera Camera { get; } = new Camera();
        public ObservableCollection<ToolBar> ToolBars { get; } = new ObservableCollection<ToolBar>();
        public MouseNavigationSettings Rotate { get; } = new MouseNavigationSettings();
        public MouseNavigationSettings Pan { get; } = new MouseNavigationSettings();
        public MouseNavigationSettings Zoom { get; } = new MouseNavigationSettings();
    }

    /// <summary>The mouse button (with a modifier key) that drives a navigation, and whether it is on.</summary>
    public class MouseNavigationSettings
    {
        public MouseButton MouseButton { get; set; }
        public bool Enabled { get; set; } = true;
    }

    public class MouseButton
    {
        internal mouseButtonsZPR Button { get; }
        internal modifierKeys ModifierKey { get; }

        public MouseButton(mouseButtonsZPR button, modifierKeys modifierKey = modifierKeys.None)
        {
            Button = button;
            ModifierKey = modifierKey;
        }
    }

    public class SelectionSettings
    {
        public System.Drawing.Color Color { get; set; } = System.Drawing.Color.Yellow;
    }
}
