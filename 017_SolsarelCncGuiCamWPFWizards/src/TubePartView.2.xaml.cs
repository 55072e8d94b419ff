/*
 * Shows and edits one tube part's entries (part length, description, quantity and part length
 * correction) while the view is active. Each entry's Title fills its header, and the length,
 * quantity and correction inputs get their UserInput object as the control's ViewModel. Every
 * binding is disposed when the view deactivates.
 */
using System.Reactive.Disposables;
using Solsarel.Cnc.Cam.Wizards.Cutting;
using ReactiveUI;
using System.Windows.Controls;

namespace Solsarel.Cnc.Gui.Cam.WPF.Wizards {

	public partial class TubePartView : TubePartViewBase {

		public TubePartView() {
			InitializeComponent();

			this.WhenActivated(disposables => {
				this.OneWayBind(ViewModel, vm => vm.PartLengthVm.Title, view => view.hdrPartLength.Text)
					.DisposeWith(disposables);

				this.OneWayBind(ViewModel, vm => vm.PartLengthVm.UserInput, view => view.txtPartLength.ViewModel)
					.DisposeWith(disposables);

				this.OneWayBind(ViewModel, vm => vm.DescriptionVm.Title, view => view.hdrDescription.Text)
					.DisposeWith(disposables);

				// This is the only two-way binding here, so typing in the description box writes
				// straight back to DescriptionVm.Value; the other controls receive objects and
				// edit through them.
				this.Bind(ViewModel, vm => vm.DescriptionVm.Value, view => view.txtDescription.Text)
					.DisposeWith(disposables);

				this.OneWayBind(ViewModel, vm => vm.QuantityVm.Title, view => view.hdrQuantity.Text)
					.DisposeWith(disposables);

				this.OneWayBind(ViewModel, vm => vm.QuantityVm.UserInput, view => view.txtQuantity.ViewModel)
					.DisposeWith(disposables);

				this.OneWayBind(ViewModel, vm => vm.PartLengthCorrectionVm.Title, view => view.hdrPartLengthCorrection.Text)
					.DisposeWith(disposables);

				this.OneWayBind(ViewModel, vm => vm.PartLengthCorrectionVm.UserInput, view => view.txtPartLengthCorrection.ViewModel)
					.DisposeWith(disposables);
			});

		}

	}
}
