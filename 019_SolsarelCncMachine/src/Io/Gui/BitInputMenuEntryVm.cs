/*
 * Wraps a BitInputMenuEntry for the view and re-raises the entry's property-change notifications
 * on the view model while it is activated, so bindings to the view model follow the underlying
 * entry.
 */
using System;
using System.Reactive.Disposables;
using System.Reactive.Linq;

using Solsarel.Core.Gui;
using Solsarel.Core.Reactive;
using Solsarel.Core.Translation;

using ReactiveUI;

namespace Solsarel.Cnc.Machine.Io.Gui
{
	public class BitInputMenuEntryVm : MenuEntryVmBase
	{
		/// <summary>
		/// Null when the base holds an entry of another type, in which case Input and
		/// HighlightWhenTrue throw on access.
		/// </summary>
		protected BitInputMenuEntry MenuInput => MenuEntry as BitInputMenuEntry;

		public IMachineInput<bool> Input => MenuInput.Input;

		public bool HighlightWhenTrue => MenuInput.HighlightWhenTrue;

		public BitInputMenuEntryVm(
			ISchedulerProvider schedulerProvider,
			ITranslationProvider translator,
			BitInputMenuEntry menuEntry) :
			base(schedulerProvider, translator, menuEntry)
		{
			// The forwarding subscription exists only between activation and deactivation, and the
			// disposables passed in tear it down.
			this.WhenActivated(disposables =>
			{
				Observable
					.FromEventPattern<
						System.ComponentModel.PropertyChangedEventHandler,
						System.ComponentModel.PropertyChangedEventArgs>(
							h => MenuEntry.PropertyChanged += h,
							h => MenuEntry.PropertyChanged -= h)
					.ObserveOn(SchedulerProvider.Dispatcher)
					.Subscribe(
						args =>
						{
							// Notifications with a null or empty property name are dropped instead
							// of being forwarded.
							if (!string.IsNullOrEmpty(args.EventArgs?.PropertyName))
							{
								this.RaisePropertyChanged(args.EventArgs?.PropertyName);
							}
						})
					.DisposeWith(disposables);
			});
		}
	}
}
