/*
 * Declares the reactive user control base typed to the tube stabilizer settings view model.
 */
using System.Reactive.Disposables;
using System.Windows;
using System.Windows.Controls;

using ReactiveUI;

using Solsarel.Core.Gui;

namespace Solsarel.Mint.Settings.Gui {
    public class TubeStabilizerSettingsViewBase : ReactiveUserControl<TubeStabilizerSettingsVm> { }
}
