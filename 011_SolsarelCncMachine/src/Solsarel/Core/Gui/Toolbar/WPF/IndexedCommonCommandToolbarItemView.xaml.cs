using System;
using System.Reactive.Disposables;
using MahApps.Metro.IconPacks;
using ReactiveUI;
using Solsarel.Cnc.Gui.Infrastructure.Toolbar;

namespace Solsarel.Core.Gui.Toolbar.WPF
{
  /// <summary>
  /// Non-generic base, so the XAML root can name it.
  /// </summary>
  public class IndexedCommonCommandToolbarItemViewBase : ReactiveUserControl<IndexedCommonCommandToolbarItemVm>
  {
  }

  /// <summary>
  /// A button of a row sharing one command: pressing it runs the command with the button's index.
  /// </summary>
  public partial class IndexedCommonCommandToolbarItemView : IndexedCommonCommandToolbarItemViewBase
  {
    public IndexedCommonCommandToolbarItemView()
    {
      InitializeComponent();
      this.WhenActivated(disposables => {
        this.OneWayBind(ViewModel, vm => vm.Title, view => view.txtTitle.Text)
          .DisposeWith(disposables);
        this.OneWayBind(ViewModel, vm => vm.IconKind, view => view.imgIcon.Kind,
            kind => Enum.TryParse<PackIconMaterialKind>(kind, out var parsed) ? parsed : PackIconMaterialKind.None)
          .DisposeWith(disposables);
        this.OneWayBind(ViewModel, vm => vm.ToolTipDetail, view => view.btnTool.ToolTip)
          .DisposeWith(disposables);
        this.OneWayBind(ViewModel, vm => vm.Index, view => view.btnTool.CommandParameter)
          .DisposeWith(disposables);
        this.OneWayBind(ViewModel, vm => vm.Command, view => view.btnTool.Command)
          .DisposeWith(disposables);
      });
    }
  }
}
