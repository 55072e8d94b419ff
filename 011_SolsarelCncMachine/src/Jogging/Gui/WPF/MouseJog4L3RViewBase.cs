/*
 * Closes ReactiveUserControl over MouseJog4L3RVm, giving views a non-generic base class typed to
 * that view model.
 */
using System.Reactive.Disposables;
using ReactiveUI;
using System.Reactive.Linq;
using System.Windows;
using System.Windows.Controls;
using Solsarel.Cnc.Machine.Jogging;

namespace Solsarel.Cnc.Machine.Jogging.Gui.WPF
{
    public class MouseJog4L3RViewBase : ReactiveUserControl<MouseJog4L3RVm>
    {
        /// <summary>
        /// Adds no setup of its own beyond base construction.
        /// </summary>
        public MouseJog4L3RViewBase()
        {
        }
    }
}
