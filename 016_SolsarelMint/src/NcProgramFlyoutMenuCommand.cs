/*
 * A menu entry that toggles the NC program flyout's visibility. Its title reads "Show NC" or "Hide
 * NC" depending on the flyout's current state.
 */
using System;
using System.Reactive.Disposables;
using System.Reactive.Linq;
using Solsarel.Core.Menus;
using ReactiveUI;

namespace Solsarel.Mint {
	public class NcProgramFlyoutMenuCommand : ReactiveObject, IMenuCommand, IMenuEntry, IDisposable {
		private readonly NcProgramFlyoutVm flyoutVm_;
		private readonly CompositeDisposable cleanup_ = new CompositeDisposable();
		private bool disposed_;

		public NcProgramFlyoutMenuCommand(NcProgramFlyoutVm flyoutVm) {
			flyoutVm_ = flyoutVm ?? throw new ArgumentNullException(nameof(flyoutVm));

			// Title and Tooltip are computed from IsVisible, so both are re-raised on every change
			// of it. The subscription is held in cleanup_ until disposal.
			flyoutVm_.WhenAnyValue(x => x.IsVisible)
				.Subscribe(_ => {
					this.RaisePropertyChanged(nameof(Title));
					this.RaisePropertyChanged(nameof(Tooltip));
				})
				.DisposeWith(cleanup_);
		}

		public bool Enabled => true;

		public string Title => flyoutVm_.IsVisible ? "Hide NC" : "Show NC";

		public string Tooltip => Title;

		public string TooltipDetails => string.Empty;

		public string IconKey => "AlphaGBoxOutline";

		public double TitleMinWidth => 0d;

		public IObservable<bool> EnabledObs { get; } = Observable.Return(true);

		/// <summary>
		/// Flips the flyout's IsVisible; the subscription in the constructor then refreshes the
		/// title and tooltip.
		/// </summary>
		public void Execute() {
			flyoutVm_.IsVisible = !flyoutVm_.IsVisible;
		}

		public void Dispose() {
			Dispose(true);
			GC.SuppressFinalize(this);
		}

		/// <summary>
		/// disposed_ turns repeated calls into no-ops. The subscription is released only on the
		/// disposing path.
		/// </summary>
		protected virtual void Dispose(bool disposing) {
			if (disposed_) {
				return;
			}

			if (disposing) {
				cleanup_.Dispose();
			}

			disposed_ = true;
		}
	}
}
