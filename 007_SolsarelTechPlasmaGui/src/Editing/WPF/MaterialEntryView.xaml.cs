using Solsarel.Core.Gui.Controls.WPF;
using System;
using System.Reactive.Disposables;
using System.Reactive.Linq;
using System.Windows.Controls;
using ReactiveUI;

namespace Solsarel.Tech.Plasma.Gui.Editing.WPF;

/// <summary>
/// Combines a UniqueEntityEntryView of material names with a UniqueEntityEntryView of
/// the selected material's MaterialGauges.
/// </summary>
public partial class MaterialEntryView : MaterialEntryViewBase
{
    public MaterialEntryView()
    {
        InitializeComponent();

        // Set outside activation, so the names grid gets its view model as soon as one is
        // assigned; its own activation then depends on having it.
        this.WhenAnyValue(x => x.ViewModel)
            .Subscribe(vm => entryMatNames.ViewModel = vm);

        this.WhenActivated(disposables =>
        {
            // The gauges grid follows the selected material and is replaced each time
            // SelectedMaterialGaugesVm changes.
            this.OneWayBind(ViewModel, vm => vm.SelectedMaterialGaugesVm, view => view.entryMatGauges.ViewModel)
                .DisposeWith(disposables);
        });
    }
}
