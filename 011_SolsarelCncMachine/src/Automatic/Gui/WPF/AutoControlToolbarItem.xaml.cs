/*
 * Shows a toolbar entry whose label, icon and button command come from its view model.
 */
using System.Reactive.Disposables;
using ReactiveUI;

namespace Solsarel.Cnc.Machine.Automatic.Gui.WPF
{
  public class AutoControlToolbarItemBase : ReactiveUserControl<AutoControlToolbarItemVm>
  {
  }

  public partial class AutoControlToolbarItem : AutoControlToolbarItemBase
  {
    public AutoControlToolbarItem()
    {
      InitializeComponent();
      // Bindings are set up on activation and disposed on deactivation, so the view stops tracking
      // the view model.
      this.WhenActivated(disposables => {
        this.OneWayBind(ViewModel, vm => vm.Title, view => view.txtTitle.Text)
          .DisposeWith(disposables);
        this.OneWayBind(ViewModel, vm => vm.IconKind, view => view.imgIcon.Kind)
          .DisposeWith(disposables);
        this.BindCommand(ViewModel, vm => vm.Command, view => view.btnTool)
          .DisposeWith(disposables);
      });
    }
  }
}
