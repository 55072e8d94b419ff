using ReactiveUI;
using System.Windows.Controls;

namespace Solsarel.Cnc.Machine.Jogging.Gui.WPF
{
    /// <summary>
    /// Interaction logic for MouseJog3LView.xaml
    /// </summary>
    public class MouseJog3LViewBase : ReactiveUserControl<MouseJog3LVm>
    {
        /// <summary>
        /// Non-generic base so the XAML root element can name a concrete type for MouseJog3LVm.
        /// </summary>
        public MouseJog3LViewBase()
        {
        }
    }
}
