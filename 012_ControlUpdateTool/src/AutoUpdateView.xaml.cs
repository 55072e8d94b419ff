/*
 * Base class that binds the automatic update view to AutoUpdateVm through ReactiveUI's generic
 * user control.
 */
using Solsarel.Core.Gui.Controls.WPF;
using Solsarel.Core.Reactive;
using ReactiveUI;
using System.Reactive.Disposables;

using System.Reactive.Linq;
using System.Reactive.Subjects;
using System.Windows;

namespace ControlUpdateTool
{
    public class AutoUpdateViewBase : ReactiveUserControl<AutoUpdateVm>
    {
        public AutoUpdateViewBase()
        {
        }
    }
    
}
