/*
 * Shows a button for one bit output menu entry, with an icon, an optional title and an optional
 * tooltip taken from a BitOutputMenuEntryVm. The layout is fixed once in the constructor. Bindings
 * and subscriptions are made on activation and disposed when it ends. The icon's colour is driven
 * both by the output's value stream and by the title's foreground.
 */
using System;
using System.Reactive.Disposables;
using System.Reactive.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Media;
using ReactiveUI;

namespace Solsarel.Cnc.Machine.Io.Gui.WPF
{
	/// <summary>
	/// Interaction logic for BitOutputMenuEntryView.xaml
	/// </summary>
	public partial class BitOutputMenuEntryView : BitOutputMenuEntryViewBase
	{
		/// <summary>
		/// Brush shown on the icon while the output is true. It may be null, which disables
		/// highlighting.
		/// </summary>
		private readonly Brush highlightColor_;

		public BitOutputMenuEntryView(Brush highlightColor, bool showTitle=true)
		{
			this.InitializeComponent();

			this.highlightColor_ = highlightColor;

			// Without a title the button shrinks to an icon-only 34 by 30 button, and the icon
			// shrinks to 22 by 22.
			if (!showTitle)
			{
				this.btnCmd.Width = 34;
				this.btnCmd.MinWidth = 34;
				this.btnCmd.Height= 30;
				this.btnCmd.Padding = new Thickness(3, 1, 3, 1);
				this.txtTitle.Visibility = Visibility.Collapsed;

				this.imgIcon.Width = 22;
				this.imgIcon.Height = 22;
			}

			this.WhenActivated(disposables =>
			{
				this.OneWayBind(this.ViewModel, vm => vm.IconKey, view => view.imgIcon.Kind).DisposeWith(disposables);
				this.OneWayBind(this.ViewModel, vm => vm.Title, view => view.txtTitle.Text).DisposeWith(disposables);

				this.ViewModel.Output.ValueObs.ObserveOnDispatcher().Subscribe(val => 
				{
					// The highlight needs a brush, the entry's HighlightWhenTrue flag and a true
					// bit. Otherwise the icon takes the title's current colour.
					if (this.highlightColor_ != null && this.ViewModel.HighlightWhenTrue && val)
						this.imgIcon.Foreground = this.highlightColor_;
					else
						this.imgIcon.Foreground = this.txtTitle.Foreground;

				}).DisposeWith(disposables);

				this.WhenAnyValue(x => x.txtTitle.Foreground).ObserveOnDispatcher().Subscribe(val => 
				{
					// This compares references, so while the icon shows the highlight brush,
					// changes to the title colour leave it alone.
					if (this.imgIcon.Foreground != this.highlightColor_)
						this.imgIcon.Foreground = val;
				}).DisposeWith(disposables);

				// Checked once at activation, so a tooltip that is empty at that moment stays
				// unbound.
				if (!string.IsNullOrEmpty(this.ViewModel?.Tooltip))
					this.OneWayBind(this.ViewModel, vm => vm.Tooltip, view => view.ToolTip).DisposeWith(disposables);

				this.BindCommand(this.ViewModel, vm => vm.Execute, view => view.btnCmd).DisposeWith(disposables);
			});
		}
	}

	public class BitOutputMenuEntryViewBase : ReactiveUserControl<BitOutputMenuEntryVm>
	{ }
}
