/*
 * Shows one THC lockout menu button bound to a ThcLockoutMenuEntryVm. Its title, tooltip and
 * command come from the view model, and its IsLockedOut flag selects which of two glyphs is
 * visible. All bindings exist only while the control is active and are disposed when it
 * deactivates.
 */
using System;
using System.Diagnostics.CodeAnalysis;
using System.Reactive.Disposables;
using System.Reactive.Linq;

using ReactiveUI;

using Solsarel.Core.Gui.Controls.WPF;
using Solsarel.Cnc.Plasma.Gui.WPF;



namespace Solsarel.Cnc.Plasma.Gui.WPF
{
	public class ThcLockoutMenuEntryViewBase : ReactiveUserControl<ThcLockoutMenuEntryVm>
	{
	}


	public partial class ThcLockoutMenuEntryView :
		ThcLockoutMenuEntryViewBase,
		System.Windows.Markup.IComponentConnector
	{
		public ThcLockoutMenuEntryView(
			System.Windows.Media.Brush highlightColor,
			bool showTitle = true)
		{
			InitializeComponent();

			// When showTitle is false, the button shrinks to a fixed 38 by 30 icon-only size. The
			// title text is collapsed, so it takes no layout space.
			if (!showTitle)
			{
				this.btnCmd.Width = 38;
				this.btnCmd.MinWidth = 38;
				this.btnCmd.Height = 30;
				this.btnCmd.Padding = new System.Windows.Thickness(3, 1, 3, 1);

				this.txtTitle.Visibility = System.Windows.Visibility.Collapsed;
			}

			// BindCommand also ties whether btnCmd is enabled to the Execute command's ability to
			// run.
			this.WhenActivated(disposables =>
			{
				// Title
				this
					.OneWayBind(
						ViewModel,
						vm => vm.Title,
						view => view.txtTitle.Text)
					.DisposeWith(disposables);

				// Tooltip
				this
					.OneWayBind(
						ViewModel,
						vm => vm.Tooltip,
						view => view.ToolTip)
					.DisposeWith(disposables);

				// Show the correct icon based on lockout state
				this
					.WhenAnyValue(x => x.ViewModel.IsLockedOut)
					.ObserveOnDispatcher()
					.Subscribe(ApplyLockoutState)
					.DisposeWith(disposables);

				// Enable/Disable on Execute
				this
					.BindCommand(
						ViewModel,
						vm => vm.Execute,
						view => view.btnCmd)
					.DisposeWith(disposables);
			});
		}

		/// <summary>
		/// Exactly one glyph is visible at a time: a locked-out state shows imgDisabledGlyph, and
		/// any other state shows imgEnabledGlyph. The subscription uses ObserveOnDispatcher, so
		/// this method runs on the UI thread.
		/// </summary>
		private void ApplyLockoutState(bool isLockedOutVal)
		{
			this.imgEnabledGlyph.Visibility = isLockedOutVal ?
				System.Windows.Visibility.Collapsed :
				System.Windows.Visibility.Visible;

			this.imgDisabledGlyph.Visibility = isLockedOutVal ?
				System.Windows.Visibility.Visible :
				System.Windows.Visibility.Collapsed;
		}
	}
}
