/*
 * Code-behind for the attachment configuration view, which ties each field of an
 * AttachmentConfigVm to a named control in the markup. Every binding is created inside
 * WhenActivated, so the bindings exist only while the view is active and are disposed together on
 * deactivation. For each setting, the row's header text comes from the view model's Title, and the
 * value goes into a checkbox, a text box or a nested view. Only the name override writes user
 * edits back through this code. Two buttons take their captions from the view model and run its
 * MeasureOffset and AssignSettings commands.
 */
using System.Reactive.Disposables;
using System.Windows;
using System.Windows.Controls;

using ReactiveUI;

namespace Solsarel.Cnc.Machine.Attachments.Gui.WPF;

/// <summary>
/// Closes the generic ReactiveUserControl over AttachmentConfigVm, so that a type with no type
/// arguments can serve as the view's base.
/// </summary>
public class AttachmentConfigViewBase : ReactiveUserControl<AttachmentConfigVm> { }

#pragma warning disable

public partial class AttachmentConfigView
{
   public AttachmentConfigView()
   {
      // The named controls used below are created here, so this call must come before any binding
      // refers to them.
      InitializeComponent();

      // The DisposeWith calls add each binding to the activation's disposable set, so leaving the
      // view releases every subscription instead of keeping the view model attached.
      this.WhenActivated(disposables =>
      {
         // The binding follows the whole chain ViewModel, DescriptionVm, Value, so swapping either
         // the view model or its DescriptionVm refreshes the group header.
         this.OneWayBind(this.ViewModel, vm => vm.DescriptionVm.Value, view => view.grpAttachmentConfig.Header)
            .DisposeWith(disposables);

         this.OneWayBind(this.ViewModel, vm => vm.NameOverrideVm.Title, view => view.hdrNameOverride.Text)
            .DisposeWith(disposables);
         // This is the only two-way binding in the view, so typing in the box updates
         // NameOverrideVm.Value as well as showing it.
         this.Bind(this.ViewModel, vm => vm.NameOverrideVm.Value, view => view.txtNameOverride.Text)
            .DisposeWith(disposables);

         this.OneWayBind(this.ViewModel, vm => vm.IndexVm.Title, view => view.hdrIndex.Text)
            .DisposeWith(disposables);
         // The text box is itself a view, and it receives the UserInput object as its own
         // ViewModel; editing and validating that input happen inside the child view, not through
         // this binding.
         this.OneWayBind(this.ViewModel, vm => vm.IndexVm.UserInput, view => view.txtIndex.ViewModel)
            .DisposeWith(disposables);

         this.OneWayBind(this.ViewModel, vm => vm.ToolIndexVm.Title, view => view.hdrToolIndex.Text)
            .DisposeWith(disposables);
         this.OneWayBind(this.ViewModel, vm => vm.ToolIndexVm.UserInput, view => view.txtToolIndex.ViewModel)
            .DisposeWith(disposables);

         this.OneWayBind(this.ViewModel, vm => vm.UsesZAxisVm.Title, view => view.hdrUsesZ.Text)
            .DisposeWith(disposables);
         // The binding runs one way only, so ticking the checkbox does not write a value back to
         // UsesZAxisVm through this code.
         this.OneWayBind(this.ViewModel, vm => vm.UsesZAxisVm.Value, view => view.chkUsesZ.IsChecked)
            .DisposeWith(disposables);

         this.OneWayBind(this.ViewModel, vm => vm.IsSpindleVm.Title, view => view.hdrIsSpindle.Text)
            .DisposeWith(disposables);
         this.OneWayBind(this.ViewModel, vm => vm.IsSpindleVm.Value, view => view.chkIsSpindle.IsChecked)
            .DisposeWith(disposables);

         this.OneWayBind(this.ViewModel, vm => vm.OffsetVm.Title, view => view.hdrOffset.Text)
            .DisposeWith(disposables);
         // The offset position is shown by handing PositionVm to hostOffset as its view model, not
         // by binding individual coordinates.
         this.OneWayBind(this.ViewModel, vm => vm.OffsetVm.PositionVm, view => view.hostOffset.ViewModel)
            .DisposeWith(disposables);
         this.OneWayBind(this.ViewModel, vm => vm.MeasureTitle, view => view.btnMeasure.Content)
            .DisposeWith(disposables);
         // Binding the command also lets the button's enabled state follow whether MeasureOffset
         // can currently execute.
         this.BindCommand(this.ViewModel, vm => vm.MeasureOffset, view => view.btnMeasure)
            .DisposeWith(disposables);

         this.OneWayBind(this.ViewModel, vm => vm.OnDwellVm.Title, view => view.hdrOnDwell.Text)
            .DisposeWith(disposables);
         this.OneWayBind(this.ViewModel, vm => vm.OnDwellVm.UserInput, view => view.txtOnDwell.ViewModel)
            .DisposeWith(disposables);

         this.OneWayBind(this.ViewModel, vm => vm.OffDwellVm.Title, view => view.hdrOffDwell.Text)
            .DisposeWith(disposables);
         this.OneWayBind(this.ViewModel, vm => vm.OffDwellVm.UserInput, view => view.txtOffDwell.ViewModel)
            .DisposeWith(disposables);

         this.OneWayBind(this.ViewModel, vm => vm.RapidHeightVm.Title, view => view.hdrRapidHeight.Text)
            .DisposeWith(disposables);
         this.OneWayBind(this.ViewModel, vm => vm.RapidHeightVm.UserInput, view => view.txtRapidHeight.ViewModel)
            .DisposeWith(disposables);

         this.OneWayBind(this.ViewModel, vm => vm.OperationalHeightVm.Title, view => view.hdrOpHeight.Text)
            .DisposeWith(disposables);
         this.OneWayBind(this.ViewModel, vm => vm.OperationalHeightVm.UserInput, view => view.txtOpHeight.ViewModel)
            .DisposeWith(disposables);

         this.OneWayBind(this.ViewModel, vm => vm.FeedRateVm.Title, view => view.hdrFeedRate.Text)
            .DisposeWith(disposables);
         this.OneWayBind(this.ViewModel, vm => vm.FeedRateVm.UserInput, view => view.txtFeedRate.ViewModel)
            .DisposeWith(disposables);

         this.OneWayBind(this.ViewModel, vm => vm.PlungeFeedRateVm.Title, view => view.hdrPlungeFeed.Text)
            .DisposeWith(disposables);
         this.OneWayBind(this.ViewModel, vm => vm.PlungeFeedRateVm.UserInput, view => view.txtPlungeFeed.ViewModel)
            .DisposeWith(disposables);

         this.OneWayBind(this.ViewModel, vm => vm.TimeoutSecondsVm.Title, view => view.hdrTimeout.Text)
            .DisposeWith(disposables);
         this.OneWayBind(this.ViewModel, vm => vm.TimeoutSecondsVm.UserInput, view => view.txtTimeout.ViewModel)
            .DisposeWith(disposables);

         this.OneWayBind(this.ViewModel, vm => vm.AssignSettingsTitle, view => view.btnAssignSettings.Content)
            .DisposeWith(disposables);
         // This is the final binding, and it gives the assign button the same command wiring as
         // the measure button.
         this.BindCommand(this.ViewModel, vm => vm.AssignSettings, view => view.btnAssignSettings)
            .DisposeWith(disposables);
      });
   }
}
