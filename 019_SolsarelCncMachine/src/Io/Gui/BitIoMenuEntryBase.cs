/*
 * Shared state for bit I/O menu entries: reactive properties for title, icons, tooltip and
 * highlight, plus a Cleanup container where derived classes register their subscriptions. Dispose
 * releases that container once, and later calls do nothing.
 */
using System;
using System.Reactive.Disposables;
using System.Reactive.Linq;

using Solsarel.Core.Menus;
using Solsarel.Core.Reactive;

using ReactiveUI;

namespace Solsarel.Cnc.Machine.Io.Gui
{
	public class BitIoMenuEntryBase : ReactiveObject, IMenuEntry, IDisposable
	{
		protected ISchedulerProvider SchedulerProvider { get; }

		/// <summary>
		/// Derived constructors add their value subscriptions here, and Dispose(true) disposes them
		/// all together.
		/// </summary>
		protected CompositeDisposable Cleanup { get; } = new CompositeDisposable();

		private bool disposed_;

		public bool Enabled
		{
			get => enabled_;
			set => this.RaiseAndSetIfChanged(ref enabled_, value);
		}

		public bool Highlight
		{
			get => highlight_;
			set => this.RaiseAndSetIfChanged(ref highlight_, value);
		}

		public string Title
		{
			get => title_;
			set => this.RaiseAndSetIfChanged(ref title_, value);
		}

		public string IconKey
		{
			get => iconKey_;
			set => this.RaiseAndSetIfChanged(ref iconKey_, value);
		}

		/// <summary>
		/// Fixed at zero, so no minimum title width is requested.
		/// </summary>
		public double TitleMinWidth => 0.0;

		public string TrueIconKey
		{
			// A null or empty true-state key falls back to the current IconKey. With both set to
			// null, a true value leaves the icon unchanged.
			get => !string.IsNullOrEmpty(trueIconKey_) ? trueIconKey_ : iconKey_;
			set => this.RaiseAndSetIfChanged(ref trueIconKey_, value);
		}

		public string FalseIconKey
		{
			// Same fallback as TrueIconKey, applied to the false state.
			get => !string.IsNullOrEmpty(falseIconKey_) ? falseIconKey_ : iconKey_;
			set => this.RaiseAndSetIfChanged(ref falseIconKey_, value);
		}

		public string Tooltip
		{
			get => tooltip_;
			set => this.RaiseAndSetIfChanged(ref tooltip_, value);
		}

		public string TooltipDetails
		{
			get => tooltipDetails_;
			set => this.RaiseAndSetIfChanged(ref tooltipDetails_, value);
		}

		public bool HighlightWhenTrue
		{
			get => highlightWhenTrue_;
			set => this.RaiseAndSetIfChanged(ref highlightWhenTrue_, value);
		}

		private bool enabled_ = true;

		/// <summary>
		/// Default icon keys: filled for true, outline for false.
		/// </summary>
		private string trueIconKey_ = "CheckBoxBlankCircle";

		private string falseIconKey_ = "CheckBoxBlankCircleOutline";

		private bool highlight_;

		private string title_;

		/// <summary>
		/// Starts null until a value arrives or a caller sets it.
		/// </summary>
		private string iconKey_;

		private string tooltip_ = string.Empty;

		private string tooltipDetails_ = string.Empty;

		private bool highlightWhenTrue_;

		public BitIoMenuEntryBase(ISchedulerProvider schedulerProvider)
		{
			SchedulerProvider = schedulerProvider ?? throw new ArgumentNullException(nameof(schedulerProvider));
		}

		public void Dispose()
		{
			Dispose(true);
			GC.SuppressFinalize(this);
		}

		/// <summary>
		/// disposed_ makes repeated calls harmless. Cleanup is disposed only on the explicit path,
		/// because there is no finalizer work to do.
		/// </summary>
		protected virtual void Dispose(bool disposing)
		{
			if (!disposed_)
			{
				if (disposing)
				{
					Cleanup.Dispose();
				}

				disposed_ = true;
			}
		}
	}
}
