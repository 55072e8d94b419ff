using System.Reactive.Disposables;

using ReactiveUI;

namespace Solsarel.Core.Gui.Controls.WPF
{
    /// <summary>
    /// A non-generic base class, because XAML cannot name the generic ReactiveUserControl as a root
    /// element.
    /// </summary>
    public class IconCheckBoxViewBase : ReactiveUserControl<IconCheckBoxVm>
    { }
}
