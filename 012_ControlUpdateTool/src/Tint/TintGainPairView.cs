/*
 * WPF view for a gain-pair view model. The non-generic base class is needed because a XAML root
 * cannot name the generic ReactiveUserControl directly. On activation the view binds a header
 * title and, for the linear-gain and offset sub-models, their titles and user-input view models
 * into the child controls.
 */
using System.Reactive.Disposables;
using System.Windows;
using System.Windows.Controls;
using ReactiveUI;

using Solsarel.Core.Gui.Controls.WPF;

namespace ControlUpdateTool.Tint
{
public class TintGainPairViewBase : ReactiveUserControl<TintGainPairVm>
{
  public TintGainPairViewBase()
  {
  }
}


/// <summary>
/// Interaction logic for TintGainPairView.xaml
/// </summary>
public partial class TintGainPairView : TintGainPairViewBase
{
  public TintGainPairView()
  {
    InitializeComponent();

    this.WhenActivated(disposables =>
    {
      this.OneWayBind(ViewModel, vm => vm.Title, view => view.hdrTitle.Text)
        .DisposeWith(disposables);
      this.OneWayBind(ViewModel, vm => vm.LinearGainVm.Title, view => view.hdrLinearGain.Text)
        .DisposeWith(disposables);
      // The nested path is followed, so the input control is updated when either the sub-model or
      // its UserInput changes and raises notification.
      this.OneWayBind(ViewModel, vm => vm.LinearGainVm.UserInput, view => view.txtLinearGain.ViewModel)
        .DisposeWith(disposables);
      this.OneWayBind(ViewModel, vm => vm.OffsetVm.Title, view => view.hdrOffset.Text)
        .DisposeWith(disposables);
      this.OneWayBind(ViewModel, vm => vm.OffsetVm.UserInput, view => view.txtOffset.ViewModel)
        .DisposeWith(disposables);
    });
  }
}


}
