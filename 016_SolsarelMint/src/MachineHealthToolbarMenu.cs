/*
 * Toolbar menu entry showing machine health. It builds a content view model and subscribes to the
 * health provider's snapshots on the dispatcher. For each snapshot it updates the content, the
 * State property and a short title and tooltip. It reports Fault until the first snapshot arrives,
 * and Dispose ends the health subscription.
 */
using System;
using System.Reactive.Disposables;
using System.Reactive.Linq;
using Solsarel.Cnc.Machine.Automatic;
using Solsarel.Core.Guards;
using Solsarel.Core.Gui;
using Solsarel.Core.Menus;
using Solsarel.Core.Reactive;
using Solsarel.Core.Translation;
using ReactiveUI;
using System.Windows;

namespace Solsarel.Mint;

public sealed class MachineHealthToolbarMenu
	: ReactiveObject,
	  IMenuEntry,
	  IDisposable
{
	private readonly CompositeDisposable subscriptions_ = new();
	private string title_ = "Fault";
	private string tooltip_ = "Machine health fault";
	private MachineHealthState state_ = MachineHealthState.Fault;

	/// <summary>
	/// Fixed members required by IMenuEntry: the entry is always enabled and has no icon or detail
	/// text.
	/// </summary>
	public bool Enabled => true;
	public string TooltipDetails => string.Empty;
	public string IconKey => string.Empty;
	public double TitleMinWidth => 0.0;

	public string Title 
	{ 
		get => title_;
		private set => this.RaiseAndSetIfChanged(ref title_, value);
	}

	public string Tooltip 
	{ 
		get => tooltip_;
		private set => this.RaiseAndSetIfChanged(ref tooltip_, value);
	}
	public MachineHealthState State 
	{ 
		get => state_;
		private set => this.RaiseAndSetIfChanged(ref state_, value);
	}
	public MachineHealthToolbarContentVm ContentVm { get; }



	public MachineHealthToolbarMenu(
		ISchedulerProvider schedulerProvider,
		ITranslationProvider translator,
		IMachineHealthProvider healthProvider,
		Action openStatus)
	{
		if (schedulerProvider is null)
			throw new ArgumentNullException(nameof(schedulerProvider));
		if (translator is null)
			throw new ArgumentNullException(nameof(translator));
		if (healthProvider is null)
			throw new ArgumentNullException(nameof(healthProvider));

		// openStatus is passed on unchecked, and the content view model replaces a null action
		// with a no-op.
		ContentVm = new MachineHealthToolbarContentVm(schedulerProvider, translator, openStatus);

		healthProvider.HealthObs
			.ObserveOn(schedulerProvider.Dispatcher)
			.Subscribe(UpdateHealth)
			.DisposeWith(subscriptions_);
	}

	private void UpdateHealth(MachineHealthSnapshot snapshot)
	{
		ContentVm.Update(snapshot);
		State = snapshot.OverallState;
		// A state other than Ready, Warn or Fault still updates State but leaves the previous
		// title and tooltip in place.
		switch (snapshot.OverallState)
		{
			case MachineHealthState.Ready:
				Title = "Ready";
				Tooltip = "Machine ready";
				break;
			case MachineHealthState.Warn:
				Title = "Warn";
				Tooltip = "Machine health needs attention";
				break;
			case MachineHealthState.Fault:
				Title = "Fault";
				Tooltip = "Machine health fault";
				break;
		}
	}

	public void Dispose()
	{
		subscriptions_.Dispose();
	}
}
