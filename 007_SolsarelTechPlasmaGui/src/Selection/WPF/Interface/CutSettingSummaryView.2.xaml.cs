/*
 * Shows a read-only summary of one plasma cut setting as eleven header and value text pairs, each
 * filled from one input view model on CutSettingSummaryVm. CutSettingSummaryViewBase fixes the
 * ReactiveUserControl view model type, so the view class itself carries no generic argument. The
 * constructor builds the XAML controls first and then, inside WhenActivated, creates one-way
 * bindings that copy each setting's Title into its header block and its displayed value into its
 * value block. Data flows only from the view model to the view, and every binding is disposed
 * together when the view deactivates.
 */
using System.Reactive.Disposables;
using System.Windows.Controls;


using ReactiveUI;

namespace Solsarel.Tech.Plasma.Gui.Selection.WPF.Interface;

public partial class CutSettingSummaryViewBase : ReactiveUserControl<CutSettingSummaryVm>  {}

/// <summary>
/// Interaction logic for CutSettingSummaryView.xaml
/// </summary>
public partial class CutSettingSummaryView : CutSettingSummaryViewBase
{
   /// <summary>
   /// Wires the summary view: it builds the controls, then registers the bindings that run while
   /// the view is active.
   /// </summary>
   public CutSettingSummaryView()
   {
      // Creates the named hdr and txt text blocks from the XAML. This has to run before the
      // bindings below, which reach those fields by name and would otherwise find them null.
      InitializeComponent();
      // The block runs on each activation, and its bindings are collected in disposables, which
      // are disposed on deactivation. A view that is shown, hidden and shown again therefore holds
      // one set of bindings, not a growing pile, and a hidden view stops listening to its view
      // model.
      this.WhenActivated(disposables =>
                         {
                            // Each setting takes two bindings, Title to the hdr block and its
                            // value to the txt block. The expression starts at ViewModel, so the
                            // binding follows the whole chain and refreshes when the ViewModel or
                            // VoltageInputVm is replaced and raises change notification, not only
                            // when Title changes.
                            this.OneWayBind(this.ViewModel,
                                            vm =>
                                               vm.VoltageInputVm.Title,
                                            view =>
                                               view.hdrVoltage.Text)
                                .DisposeWith(disposables);
                            // Binds UserInput.DisplayValue, the input's display form, rather than
                            // a raw number; being one-way, the text block is only written, never
                            // read back into the view model.
                            this.OneWayBind(this.ViewModel,
                                            vm =>
                                               vm.VoltageInputVm.UserInput.DisplayValue,
                                            view =>
                                               view.txtVoltage.Text)
                                .DisposeWith(disposables);
                            
                            // The current row repeats the voltage pattern; the order of these
                            // calls does not decide screen order, which comes from the XAML
                            // layout.
                            this.OneWayBind(this.ViewModel,
                                            vm =>
                                               vm.CurrentInputVm.Title,
                                            view =>
                                               view.hdrCurrent.Text)
                                .DisposeWith(disposables);
                            this.OneWayBind(this.ViewModel,
                                            vm =>
                                               vm.CurrentInputVm.UserInput.DisplayValue,
                                            view =>
                                               view.txtCurrent.Text)
                                .DisposeWith(disposables);
                            
                            this.OneWayBind(this.ViewModel,
                                            vm =>
                                               vm.PierceHeightInputVm.Title,
                                            view =>
                                               view.hdrPierceHeight.Text)
                                .DisposeWith(disposables);
                            this.OneWayBind(this.ViewModel,
                                            vm =>
                                               vm.PierceHeightInputVm.UserInput.DisplayValue,
                                            view =>
                                               view.txtPierceHeight.Text)
                                .DisposeWith(disposables);
                            
                            this.OneWayBind(this.ViewModel,
                                            vm =>
                                               vm.PierceDelayInputVm.Title,
                                            view =>
                                               view.hdrPierceDelay.Text)
                                .DisposeWith(disposables);
                            this.OneWayBind(this.ViewModel,
                                            vm =>
                                               vm.PierceDelayInputVm.UserInput.DisplayValue,
                                            view =>
                                               view.txtPierceDelay.Text)
                                .DisposeWith(disposables);
                            
                            this.OneWayBind(this.ViewModel,
                                            vm =>
                                               vm.CutHeightInputVm.Title,
                                            view =>
                                               view.hdrCutHeight.Text)
                                .DisposeWith(disposables);
                            this.OneWayBind(this.ViewModel,
                                            vm =>
                                               vm.CutHeightInputVm.UserInput.DisplayValue,
                                            view =>
                                               view.txtCutHeight.Text)
                                .DisposeWith(disposables);
                            
                            this.OneWayBind(this.ViewModel,
                                            vm =>
                                               vm.CutFeedInputVm.Title,
                                            view =>
                                               view.hdrCutFeed.Text)
                                .DisposeWith(disposables);
                            this.OneWayBind(this.ViewModel,
                                            vm =>
                                               vm.CutFeedInputVm.UserInput.DisplayValue,
                                            view =>
                                               view.txtCutFeed.Text)
                                .DisposeWith(disposables);
                            
                            this.OneWayBind(this.ViewModel,
                                            vm =>
                                               vm.RapidHeightInputVm.Title,
                                            view =>
                                               view.hdrRapidHeight.Text)
                                .DisposeWith(disposables);
                            this.OneWayBind(this.ViewModel,
                                            vm =>
                                               vm.RapidHeightInputVm.UserInput.DisplayValue,
                                            view =>
                                               view.txtRapidHeight.Text)
                                .DisposeWith(disposables);
                            
                            this.OneWayBind(this.ViewModel,
                                            vm =>
                                               vm.RPlaneHeightInputVm.Title,
                                            view =>
                                               view.hdrRPlaneHeight.Text)
                                .DisposeWith(disposables);
                            this.OneWayBind(this.ViewModel,
                                            vm =>
                                               vm.RPlaneHeightInputVm.UserInput.DisplayValue,
                                            view =>
                                               view.txtRPlaneHeight.Text)
                                .DisposeWith(disposables);
                            // The two pressure rows differ from the rest: they bind Value straight
                            // from PlasmaPressureVm and ShieldPressureVm with no UserInput in the
                            // chain, so a change to how those view models expose their value must
                            // be matched here.
                            this.OneWayBind(this.ViewModel,
                                            vm =>
                                               vm.PlasmaPressureVm.Title,
                                            view =>
                                               view.hdrPlasmaPressure.Text)
                                .DisposeWith(disposables);
                            // When the property type is not string, OneWayBind turns it into the
                            // text that Text expects through ReactiveUI's registered binding
                            // converters.
                            this.OneWayBind(this.ViewModel,
                                            vm =>
                                               vm.PlasmaPressureVm.Value,
                                            view =>
                                               view.txtPlasmaPressure.Text)
                                .DisposeWith(disposables);      
                            this.OneWayBind(this.ViewModel,
                                            vm =>
                                               vm.ShieldPressureVm.Title,
                                            view =>
                                               view.hdrShieldPressure.Text)
                                .DisposeWith(disposables);
                            this.OneWayBind(this.ViewModel,
                                            vm =>
                                               vm.ShieldPressureVm.Value,
                                            view =>
                                               view.txtShieldPressure.Text)
                                .DisposeWith(disposables);
                            
                            // The kerf row's controls are named hdrKerf and txtKerf, without the
                            // Width that the view model property carries; a rename on either side
                            // has to keep the XAML x:Name and this expression in step.
                            this.OneWayBind(this.ViewModel,
                                            vm =>
                                               vm.KerfWidthInputVm.Title,
                                            view =>
                                               view.hdrKerf.Text)
                                .DisposeWith(disposables);
                            // This is the last of the twenty-two bindings, and like the others it
                            // ends with DisposeWith so deactivation releases it along with the
                            // rest.
                            this.OneWayBind(this.ViewModel,
                                            vm =>
                                               vm.KerfWidthInputVm.UserInput.DisplayValue,
                                            view =>
                                               view.txtKerf.Text)
                                .DisposeWith(disposables);
                         });
      
   }   
}
