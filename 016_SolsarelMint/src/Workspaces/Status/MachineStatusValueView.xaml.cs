/*
 * Shows a named status value and a badge whose Tag follows the value's state. Value and State
 * raise change notifications on MachineStatusValueVm, so the text and the badge update whenever a
 * producer sets them. The bindings live from activation to deactivation.
 */
using Serilog;
using System.Reactive.Disposables;
using System.Windows;
using System.Windows.Controls;
using ReactiveUI;

namespace Solsarel.Mint.Workspaces.Status
{
   public class MachineStatusValueViewBase : ReactiveUserControl<MachineStatusValueVm> { }

   public partial class MachineStatusValueView : MachineStatusValueViewBase
   {
      public MachineStatusValueView()
      {
         // Must run before the bindings, which refer to txtName, txtValue and badge.
         InitializeComponent();

         this.WhenActivated( disposables =>
            {
               this.OneWayBind( ViewModel,
                                vm => vm.Name,
                                view => view.txtName.Text )
                  .DisposeWith( disposables );

               this.OneWayBind( ViewModel,
                                vm => vm.Value,
                                view => view.txtValue.Text )
                  .DisposeWith( disposables );

               this.OneWayBind( ViewModel,
                                vm => vm.State,
                                view => view.badge.Tag,
                                state =>
                                {
                                   // Warning maps to "Attention" and Ok maps to "Ready"; any other
                                   // state falls through to "Active".
                                   switch( state )
                                   {
                                   case MachineStatusValueState.Warning:
                                      return "Attention";

                                   case MachineStatusValueState.Ok:
                                      return "Ready";

                                   // State starts at the enum's default value, which lands here
                                   // unless that value is Warning or Ok.
                                   default:
                                      return "Active";
                                   }
                                } )
                  .DisposeWith( disposables );
            } );
      }
   }
}
