/*
 * A WPF window that hosts MainWindowVm. The constructor stores the view model, loads the XAML and,
 * on each activation, binds the view model's Title, WorkspaceVm and MainMenuVm to the window title
 * and the plasmaWorkspace and mainMenu controls.
 */
using ReactiveUI;
using System.Reactive.Disposables;
using System.Windows;

namespace TechEditor.Startup
{
	/// <summary>
	/// Interaction logic for MainWindow.xaml
	/// </summary>
	public partial class MainWindow : Window, IViewFor<MainWindowVm>
	{
		// Using a DependencyProperty as the backing store for ViewModel.  This enables animation, styling, binding, etc...
		public static readonly DependencyProperty ViewModelProperty =
			DependencyProperty.Register("ViewModel", typeof(MainWindowVm), typeof(MainWindow), new PropertyMetadata(null));

		public MainWindowVm ViewModel
		{
			get => GetValue(ViewModelProperty) as MainWindowVm;
			set => SetValue(ViewModelProperty, value);
		}

		object IViewFor.ViewModel
		{
			get => ViewModel;
			// Any value that is not a MainWindowVm is stored as null because of the as cast.
			set => ViewModel = value as MainWindowVm;
		}

		public MainWindow(MainWindowVm viewModel)
		{
			ViewModel = viewModel;
			InitializeComponent();

			// The bindings exist only while the window is active; DisposeWith ends each one when
			// it is deactivated.
			this.WhenActivated(disposables =>
			{
				this.OneWayBind(ViewModel, vm => vm.Title, view => view.Title)
					.DisposeWith(disposables);

				this.OneWayBind(ViewModel, vm => vm.WorkspaceVm, view => view.plasmaWorkspace.ViewModel)
						.DisposeWith(disposables);

				this.OneWayBind(ViewModel, vm => vm.MainMenuVm, view => view.mainMenu.ViewModel)
					 .DisposeWith(disposables);
			});
		}
	}
}
