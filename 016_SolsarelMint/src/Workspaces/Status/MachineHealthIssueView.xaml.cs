/*
 * Renders a machine health issue as a card with its title, severity, run policy and detail text,
 * and sets the card's Tag from the issue's Faulted flag. All five one-way bindings are made on
 * activation and released with the activation disposables. As a result, a reused view keeps no
 * subscriptions to an earlier view model.
 */
using System.Reactive.Disposables;
using System.Windows;
using System.Windows.Controls;

using ReactiveUI;

using Serilog;

namespace Solsarel.Mint.Workspaces.Status
{
   public class MachineHealthIssueViewBase : ReactiveUserControl<MachineHealthIssueVm> { }

   public partial class MachineHealthIssueView : MachineHealthIssueViewBase
   {
      public MachineHealthIssueView()
      {
         // Must run before WhenActivated's bindings, which refer to named elements such as
         // txtTitle and card.
         InitializeComponent();

         this.WhenActivated( disposables =>
            {
               this.OneWayBind( ViewModel,
                                vm => vm.Title,
                                view => view.txtTitle.Text )
                  .DisposeWith( disposables );

               this.OneWayBind( ViewModel,
                                vm => vm.Severity,
                                view => view.txtSeverity.Text )
                  .DisposeWith( disposables );

               this.OneWayBind( ViewModel,
                                vm => vm.RunPolicy,
                                view => view.txtRunPolicy.Text )
                  .DisposeWith( disposables );

               this.OneWayBind( ViewModel,
                                vm => vm.Detail,
                                view => view.txtDetail.Text )
                  .DisposeWith( disposables );

               // Faulted is true only for the Faulted severity, so every other severity gives the
               // card the "Attention" tag, matching the "Warn" Severity text.
               this.OneWayBind( ViewModel,
                                vm => vm.Faulted,
                                view => view.card.Tag,
                                faulted =>
                                {
                                   return faulted
                                         ? "Fault"
                                         : "Attention";
                                } )
                  .DisposeWith( disposables );
            } );
      }
   }
}
