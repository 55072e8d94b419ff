/*
 * Main window view that takes its view model in the constructor and, each time it is activated,
 * binds the title, tab list, selected tab, log list, action message and log toggle to it. Every
 * binding is added to that activation's disposables, so the bindings are removed on deactivation
 * and made again on the next activation.
 */
using System.Reactive.Disposables;
using System.Windows;
using ReactiveUI;

namespace ControlUpdateTool {
public partial class MainWindow : Window, IViewFor<MainWindowVm>
{
  public static readonly DependencyProperty ViewModelProperty = DependencyProperty.Register(
    "ViewModel", typeof(MainWindowVm), typeof(MainWindow), new PropertyMetadata(null));


  public MainWindowVm ViewModel
  {
    get => GetValue(ViewModelProperty) as MainWindowVm;
    set => SetValue(ViewModelProperty, value);
  }


  /// <summary>
  /// The setter casts with as, so assigning an object of any other type sets the view model to
  /// null.
  /// </summary>
  object IViewFor.ViewModel
  {
    get => ViewModel;
    set => ViewModel = value as MainWindowVm;
  }


  public MainWindow(MainWindowVm viewModel)
  {
    ViewModel = viewModel;
    InitializeComponent();

    this.WhenActivated(disposables =>
    {
      this.OneWayBind(ViewModel, vm => vm.Title, view => view.Title)
        .DisposeWith(disposables);
      this.OneWayBind(ViewModel, vm => vm.Tabs, view => view.itemsEditTabs.ItemsSource)
        .DisposeWith(disposables);
      // Two-way, so picking a tab in the control writes SelectedTabVm back, which also raises
      // SelectedVm and swaps the content shown in viewSelectedTab.
      this.Bind(ViewModel, vm => vm.SelectedTabVm, view => view.itemsEditTabs.SelectedItem)
        .DisposeWith(disposables);
      this.OneWayBind(ViewModel, vm => vm.LogMessages, view => view.listCmdLog.ItemsSource)
        .DisposeWith(disposables);
      this.OneWayBind(ViewModel, vm => vm.ActionMessage, view => view.txtActionMsg.Text)
        .DisposeWith(disposables);
      this.OneWayBind(ViewModel, vm => vm.SelectedVm, view => view.viewSelectedTab.ViewModel)
        .DisposeWith(disposables);
      this.OneWayBind(ViewModel, vm => vm.ShowLogTitle, view => view.chkShowLog.Content)
        .DisposeWith(disposables);
      this.Bind(ViewModel, vm => vm.ShowLog, view => view.chkShowLog.IsChecked)
        .DisposeWith(disposables);
      // The bool is turned into Visibility by ReactiveUI's converter, so unchecking the box hides
      // the log list.
      this.OneWayBind(ViewModel, vm => vm.ShowLog, view => view.listCmdLog.Visibility)
        .DisposeWith(disposables);
    });
  }
}


}
