/*
 * Presents one boolean signal as a status row with a title, true or false text, an icon key and a
 * highlight flag. Each property raises a change notification only when its value actually changes.
 * The row refreshes from a getter on the dispatcher whenever the observable fires.
 */
using System;
using System.Reactive.Disposables;
using System.Reactive.Linq;
using Solsarel.Core.Reactive;
using ReactiveUI;

namespace Solsarel.Cnc.Machine.Probing.Gui
{
	public class ProbeStatusRowVm : ReactiveObject, IDisposable
	{
		public string Title { get; }

		/// <summary>
		/// Holds the true source of the displayed state; the observable only signals when to read
		/// it.
		/// </summary>
		private readonly Func<bool> getValue_;
		private readonly string trueText_;
		private readonly string falseText_;
		private readonly bool highlightWhenTrue_;

		private bool value_;
		public bool Value
		{
			get => value_;
			private set => this.RaiseAndSetIfChanged(ref value_, value);
		}

		private string valueText_;
		public string ValueText
		{
			get => valueText_;
			private set => this.RaiseAndSetIfChanged(ref valueText_, value);
		}

		private string iconKey_;
		public string IconKey
		{
			get => iconKey_;
			private set => this.RaiseAndSetIfChanged(ref iconKey_, value);
		}

		private bool highlight_;
		public bool Highlight
		{
			get => highlight_;
			private set => this.RaiseAndSetIfChanged(ref highlight_, value);
		}

		private readonly CompositeDisposable cleanup_ = new CompositeDisposable();
		private bool disposed_ = false;

		public ProbeStatusRowVm(
			ISchedulerProvider schedulerProvider,
			string title,
			IObservable<bool> valueObs,
			Func<bool> getValue,
			string trueText,
			string falseText,
			bool highlightWhenTrue) 
		{
			if (schedulerProvider == null)
				throw new ArgumentNullException(nameof(schedulerProvider));

			if (valueObs == null)
				throw new ArgumentNullException(nameof(valueObs));

			Title = title ?? throw new ArgumentNullException(nameof(title));
			getValue_ = getValue ?? throw new ArgumentNullException(nameof(getValue));
			trueText_ = trueText ?? throw new ArgumentNullException(nameof(trueText));
			falseText_ = falseText ?? throw new ArgumentNullException(nameof(falseText));
			highlightWhenTrue_ = highlightWhenTrue;

			// Emitted values are ignored because UpdateState re-reads getValue_, so the row shows
			// the value current when the dispatcher runs.
			valueObs
				.StartWith(getValue_())
				.ObserveOn(schedulerProvider.Dispatcher)
				.Subscribe(_ => UpdateState())
				.DisposeWith(cleanup_);

			// Fills the properties synchronously so they hold real values before the first
			// dispatcher callback.
			UpdateState();
		}

		private void UpdateState()
		{
			bool value = getValue_();
			Value = value;
			ValueText = value ? trueText_ : falseText_;
			IconKey = value ? "CheckBoxBlankCircle" : "CheckBoxBlankCircleOutline";
			// For example, with highlightWhenTrue set and a false value, Highlight is false and
			// ValueText is falseText. With highlightWhenTrue cleared, the row never highlights.
			Highlight = highlightWhenTrue_ && value;
		}

		public void Dispose()
		{
			Dispose(true);
			GC.SuppressFinalize(this);
		}

		protected virtual void Dispose(bool disposing)
		{
			// Repeated calls do nothing after the first.
			if (disposed_)
				return;

			if (disposing)
			{
				cleanup_.Dispose();
			}

			disposed_ = true;
		}
	}
}
