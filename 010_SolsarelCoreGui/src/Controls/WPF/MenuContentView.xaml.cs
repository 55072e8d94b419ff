/*
 * Hosts a menu entry's nested content by passing the content view model and its view contract to
 * contentHost on each activation.
 */
using ReactiveUI;
using System.Reactive.Disposables;

namespace Solsarel.Core.Gui.Controls.WPF
{
    public class MenuContentViewBase : ReactiveUserControl<MenuContentVm>
    {
    }

    /// <summary>
    /// Interaction logic for MenuContentView.xaml
    /// </summary>
    public partial class MenuContentView : MenuContentViewBase
    {
        #region · Construction and Destruction ·
        public MenuContentView()
        {
            InitializeComponent();

            this.WhenActivated(disposables =>
            {
                // Both bindings are disposed on deactivation, so the host stops following the view
                // model until the view is activated again.
                this.OneWayBind(ViewModel, vm => vm.ContentVm, view => view.contentHost.ViewModel)
                    .DisposeWith(disposables);

                this.OneWayBind(ViewModel, vm => vm.ContentViewContract, view => view.contentHost.ViewContract)
                    .DisposeWith(disposables);
            });
        }
        #endregion
    }
}
