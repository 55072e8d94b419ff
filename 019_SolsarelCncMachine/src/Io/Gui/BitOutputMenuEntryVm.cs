/*
 * Wraps a BitOutputMenuEntry for the view. It exposes a command that toggles the output and, while
 * activated, re-raises the entry's property-change notifications on the view model.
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
	public class BitOutputMenuEntryVm : MenuEntryVmBase
	{
		/// <summary>
		/// Null if the base holds an entry of another type, so Output and Execute would then fail.
		/// </summary>
		protected BitOutputMenuEntry MenuOutput => MenuEntry as BitOutputMenuEntry;

		public IMachineOutput<bool> Output => MenuOutput.Output;

		public bool HighlightWhenTrue => MenuOutput.HighlightWhenTrue;

		public ReactiveCommand<System.Reactive.Unit, System.Reactive.Unit> Execute { get; }

		public BitOutputMenuEntryVm(
			ISchedulerProvider schedulerProvider,
			ITranslationProvider translator,
			BitOutputMenuEntry menuEntry) :
			base(schedulerProvider, translator, menuEntry)
		{
			// Toggles the output by reading its current Value and writing the negation, so false
			// becomes true. The command can run only while Output.EnabledObs last reported true,
			// observed on the dispatcher.
			Execute = ReactiveCommand.Create(() => MenuOutput.Output.SetValue(!MenuOutput.Output.Value),
											 Output.EnabledObs.ObserveOn(SchedulerProvider.Dispatcher));

			// Forwarding lives only while the view model is activated, and notifications with a
			// null or empty property name are skipped.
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
