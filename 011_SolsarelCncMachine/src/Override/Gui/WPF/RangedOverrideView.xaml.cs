/*
 * Presents one override as a titled slider. The view model's override input supplies the slider's
 * range, tick spacing and value, and also feeds a nested view.
 */
using System;
using System.Reactive.Disposables;
using System.Windows;
using ReactiveUI;

namespace Solsarel.Cnc.Machine.Override.Gui.WPF;

public class RangedOverrideViewBase : ReactiveUserControl<RangedOverrideVm>
{
}

public partial class RangedOverrideView
{
    public RangedOverrideView()
    {
        this.InitializeComponent();
        this.WhenActivated((CompositeDisposable disposables) =>
        {
            this.OneWayBind(this.ViewModel, vm => vm.Title, view => view.txtTitle.Text).DisposeWith(disposables);
            this.OneWayBind(this.ViewModel, vm => vm.OverrideInput.MaxValue, view => view.sliderValue.Maximum).DisposeWith(disposables);
            this.OneWayBind(this.ViewModel, vm => vm.OverrideInput.MinValue, view => view.sliderValue.Minimum).DisposeWith(disposables);
            // This is the only two-way binding, so dragging the slider writes back into
            // OverrideInput.Value. Range and ticks flow only from the view model.
            this.Bind(this.ViewModel, vm => vm.OverrideInput.Value, view => view.sliderValue.Value).DisposeWith(disposables);
            this.OneWayBind(this.ViewModel, vm => vm.OverrideInput.TickFrequency, view => view.sliderValue.TickFrequency).DisposeWith(disposables);
            // When Enabled is false, the whole grid is disabled, along with whatever it contains.
            this.OneWayBind(this.ViewModel, vm => vm.Enabled, view => view.gridOverride.IsEnabled).DisposeWith(disposables);
            this.OneWayBind(this.ViewModel, vm => vm.OverrideInput, view => view.txtOver.ViewModel).DisposeWith(disposables);
            // Visibility is set by hand from IsVisible: true shows the grid, and false collapses
            // it so it takes no layout space. Watching through ViewModel also re-evaluates this
            // when the view model is replaced.
            this.WhenAnyValue((RangedOverrideView view) => view.ViewModel.IsVisible)
                .Subscribe((isVisible) => 
                {
                    this.gridOverride.Visibility = isVisible ? Visibility.Visible : Visibility.Collapsed;
                })
                .DisposeWith(disposables);
        });
    }
}
