using System;
using System.Diagnostics.CodeAnalysis;
using System.Reactive.Disposables;
using System.Reactive.Linq;

using ReactiveUI;

using MahApps.Metro.IconPacks;

using Solsarel.Core.Gui.Controls.WPF;
using Solsarel.Cnc.Plasma.Gui.WPF;



// Custom view for Thc Edge Lockout binary control. Highlights the icon
// when button has been pushed for better indication during edge adjust if
// black background doesn't highlight the icon accordingly.

namespace Solsarel.Cnc.Plasma.Gui.WPF
{
	public partial class ThcEdgeLockoutMenuEntryView :
		ThcEdgeLockoutMenuEntryViewBase,
		System.Windows.Markup.IComponentConnector
	{
		/// <summary>
		/// Null disables highlighting entirely, so the icon then always follows the title colour.
		/// </summary>
		private readonly System.Windows.Media.Brush highlightColor_;

		public ThcEdgeLockoutMenuEntryView(
			System.Windows.Media.Brush highlightColor,
			bool showTitle = true)
		{
			InitializeComponent();
			highlightColor_ = highlightColor;

			// Without a title the button shrinks to an icon-sized square.
			if (!showTitle)
			{
				this.btnCmd.Width = 34;
				this.btnCmd.MinWidth = 34;
				this.btnCmd.Height = 30;
				this.btnCmd.Padding = new System.Windows.Thickness(3, 1, 3, 1);

				this.txtTitle.Visibility = System.Windows.Visibility.Collapsed;

				this.imgIcon.Width = 22;
				this.imgIcon.Height = 22;
			}

			// Bindings and subscriptions live only while the view is active and are disposed on
			// deactivation.
			this.WhenActivated(disposables =>
			{
				// Binding for arbitrary dynamic set of MahApps MaterialIcon
				this
					.OneWayBind(
						ViewModel,
						vm => vm.IconKey,
						view => view.imgIcon.Kind)
					.DisposeWith(disposables);

				// Bind Text over
				this
					.OneWayBind(
						ViewModel,
						vm => vm.Title,
						view => view.txtTitle.Text)
					.DisposeWith(disposables);

				// User control
				ViewModel
					.Input
					.ValueObs
					.ObserveOnDispatcher()
					.Subscribe(val =>
					{
						// A positive input value highlights the icon only if the view model asks
						// for it and a brush was given.
						if (highlightColor_ != null
							&& ViewModel.HighlightWhenTrue
							&& val > 0)
						{
							this.imgIcon.Foreground = highlightColor_;
						}
						else
						{
							// Reverting to the title foreground keeps the icon in step with hover
							// colour changes.
							this.imgIcon.Foreground = this.txtTitle.Foreground;
						}
					})
					.DisposeWith(disposables);

				// Color changes via mouse enter/leave.
				this
					.WhenAnyValue(x => x.txtTitle.Foreground)
					.ObserveOnDispatcher()
					.Subscribe(val =>
					{
						// Follow the title's hover colour unless the icon is currently
						// highlighted, so hovering never clears an active highlight.
						if (this.imgIcon.Foreground != highlightColor_)
						{
							this.imgIcon.Foreground = val;
						}
					})
					.DisposeWith(disposables);

				// Optional tooltip
				if (!string.IsNullOrEmpty(ViewModel?.Tooltip))
				{
					this
						.OneWayBind(
							ViewModel,
							vm => vm.Tooltip,
							view => view.ToolTip)
						.DisposeWith(disposables);
				}
			});
		}
	}
}
