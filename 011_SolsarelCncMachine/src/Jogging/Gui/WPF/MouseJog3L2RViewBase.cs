using ReactiveUI;

namespace Solsarel.Cnc.Machine.Jogging.Gui.WPF
{
    /// <summary>
    /// Base class of the jog view with buttons for three linear and two rotary axes
    /// </summary>
    public class MouseJog3L2RViewBase : ReactiveUserControl<MouseJog3L2RVm>
    {
        /// <summary>
        /// Empty Constructor. Used by tools like Visual Designer
        /// </summary>
        public MouseJog3L2RViewBase()
        {

        }
    }
}
