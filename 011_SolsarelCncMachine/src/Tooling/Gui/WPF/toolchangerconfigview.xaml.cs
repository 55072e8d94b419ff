using System.Reactive.Disposables;
using System.Windows.Controls;

namespace Solsarel.Cnc.Machine.Tooling.Gui.WPF
{
    /// <summary>
    /// The <see cref="ReactiveUI.ReactiveUserControl{TChanger}"/> code-behind base class for <see cref="ToolChangerConfigView"/>.
    /// </summary>
    public class ToolChangerConfigViewBase : ReactiveUI.ReactiveUserControl<ToolChangerConfigVm>
    {
    }
}
