using ReactiveUI;
using System.Windows.Controls;

namespace Solsarel.Tech.Plasma.Gui.Editing.WPF;

/// <summary>
///   ConsumableGroupEntryViewBase is a non-generic base class that XAML views
///   of a ConsumableGroupEntryVm can derive from.
/// </summary>
public class ConsumableGroupEntryViewBase : ReactiveUserControl<ConsumableGroupEntryVm>
{
}
