/*
 * Gives the XAML view a non-generic base class bound to CutSettingOverrideVm, because compiled WPF
 * XAML cannot name a generic base.
 */
using Solsarel.Tech.Plasma.Gui.Selection.WPF.Interface;

namespace Solsarel.Tech.Plasma.Gui.Selection.WPF.Interface
{
    using System.Reactive.Disposables;
    using System.Reactive.Linq;
    using System.Windows;
    using ReactiveUI;

    public class CutSettingOverrideViewBase : ReactiveUserControl<CutSettingOverrideVm>
    {
    }
}
