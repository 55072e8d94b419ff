/*
 * Displays a lifter's name, enabled state, center position and deadband by binding four strings of
 * LifterStatusVm to text blocks. The bindings are created each time the control is activated and
 * are disposed with the activation's disposable set when it deactivates.
 */
using Serilog;
using System.Reactive.Disposables;
using System.Windows;
using System.Windows.Controls;

using ReactiveUI;

namespace Solsarel.Mint.Workspaces.Status
{
   public class LifterStatusViewBase : ReactiveUserControl<LifterStatusVm> { }

   public partial class LifterStatusView : LifterStatusViewBase
   {
      public LifterStatusView()
      {
         // Must run before the bindings below, which refer to named controls such as txtName.
         InitializeComponent();

         this.WhenActivated( disposables =>
            {
               // LifterStatusVm has fixed values and raises no property notifications, so these
               // texts change only when a different view model is assigned to ViewModel.
               this.OneWayBind( ViewModel,
                                vm => vm.Name,
                                view => view.txtName.Text )
                  .DisposeWith( disposables );

               this.OneWayBind( ViewModel,
                                vm => vm.Enabled,
                                view => view.txtEnabled.Text )
                  .DisposeWith( disposables );

               this.OneWayBind( ViewModel,
                                vm => vm.Center,
                                view => view.txtCenter.Text )
                  .DisposeWith( disposables );

               this.OneWayBind( ViewModel,
                                vm => vm.Deadband,
                                view => view.txtDeadband.Text )
                  .DisposeWith( disposables );
            } );
      }
   }
}
