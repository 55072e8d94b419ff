/*
 * View model wrapping a MachineHealthToolbarMenu that exposes its state, content view model and
 * enabled flag. While activated, it re-raises each named PropertyChanged from the entry under the
 * same name, so bindings on these pass-through properties refresh.
 */
using System;
using System.ComponentModel;
using System.Reactive.Disposables;
using System.Reactive.Linq;
using Solsarel.Core.Guards;
using Solsarel.Core.Gui;
using Solsarel.Core.Menus;
using Solsarel.Core.Reactive;
using Solsarel.Core.Translation;
using ReactiveUI;

namespace Solsarel.Mint;

public sealed class MachineHealthToolbarMenuVm : MenuEntryVmBase
{
	private readonly MachineHealthToolbarMenu entry_;

	public Cnc.Machine.Automatic.MachineHealthState State => entry_.State;

	public MachineHealthToolbarContentVm ContentVm => entry_.ContentVm;

	public bool Enabled => entry_.Enabled;

	public MachineHealthToolbarMenuVm(
		ISchedulerProvider schedulerProvider,
		ITranslationProvider translator,
		MachineHealthToolbarMenu entry) : base(schedulerProvider, translator, entry)
	{
		entry_ = entry ?? throw new ArgumentNullException(nameof(entry));

		this.WhenActivated(disposables =>
		{
			// The handler is attached on activation and detached when the activation disposables
			// are released on deactivation.
			Observable.FromEventPattern<PropertyChangedEventHandler, PropertyChangedEventArgs>(
					handler => entry_.PropertyChanged += handler,
					handler => entry_.PropertyChanged -= handler)
				.ObserveOn(SchedulerProvider.Dispatcher)
				.Subscribe(args =>
				{
					// A null or blank property name is not forwarded.
					if (!string.IsNullOrWhiteSpace(args.EventArgs.PropertyName))
					{
						this.RaisePropertyChanged(args.EventArgs.PropertyName);
					}
				})
				.DisposeWith(disposables);
		});
	}
}
