/*
 * Connects the attachment settings view to its view model while the view is active. The attachment
 * list, the defaults group header and the heading for the default measuring attachment flow one
 * way from the view model. The combo box gets its items from AvailableMeasuringAttachments.
 */
using System.Reactive.Disposables;
using System.Windows.Controls;

using ReactiveUI;

namespace Solsarel.Mint.Settings.Gui
{
	/// <summary>
	///     Interaction logic for AttachmentSettingsView.xaml
	/// </summary>
	public partial class AttachmentSettingsView
	{
		/// <summary>
		///     Default Constructor
		/// </summary>
		public AttachmentSettingsView()
		{
			InitializeComponent();

			this.WhenActivated(disposables =>
			{
				this.OneWayBind(ViewModel, vm => vm.AttachmentVms, view => view.lstAttachments.ItemsSource)
				    .DisposeWith(disposables);
				this.OneWayBind(ViewModel, vm => vm.DefaultsTitle, view => view.grpDefault.Header)
				    .DisposeWith(disposables);
				this.OneWayBind(ViewModel, vm => vm.DefaultMeasuringAttachmentNameVm.Title, view => view.hdrDefaultMeasuringAtt.Text)
				    .DisposeWith(disposables);
				this.OneWayBind(ViewModel, vm => vm.AvailableMeasuringAttachments, view => view.cmbDefaultMeasuringAtt.ItemsSource)
				    .DisposeWith(disposables);
				// The selection is bound both ways, so picking an item writes back to
				// DefaultMeasuringAttachmentNameVm.Value.
				this.Bind(ViewModel, vm => vm.DefaultMeasuringAttachmentNameVm.Value, view => view.cmbDefaultMeasuringAtt.SelectedItem)
				    .DisposeWith(disposables);
			});
		}
	}
}
