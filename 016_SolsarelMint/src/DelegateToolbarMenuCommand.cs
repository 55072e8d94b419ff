/*
 * Toolbar menu command that wraps an Action with reactive title, tooltip and icon properties and
 * an enabled flag fed by an observable. The constructor subscribes to the enabled stream on the
 * dispatcher, caches each value and raises PropertyChanged for Enabled. Execute runs the action
 * only while that cached flag is true. Extra subscriptions handed over through AddCleanup are
 * disposed together with the enabled subscription.
 */
using Solsarel.Cnc.Machine.Io;
using Solsarel.Cnc.Machine.Files;
using Solsarel.Core.Guards;
using Solsarel.Core.Menus;
using Solsarel.Core.Reactive;
using System.Reactive.Disposables;
using ReactiveUI;
using System;
using System.Reactive.Linq;
using Solsarel.Cnc.Machine.Automatic;

namespace Solsarel.Mint;

public class DelegateToolbarMenuCommand : 
	ReactiveObject, 
	IMenuCommand,
	IDisposable
{
	private readonly Action execute_;

	private bool disposed_;

	private bool enabled_;
	private string title_;
	private string tooltip_;
	private string tooltipDetails_;
	private string iconKey_;

	private readonly CompositeDisposable cleanup_ = new CompositeDisposable();

	public bool Enabled => enabled_;
	public IObservable<bool> EnabledObs { get; }

	public string Title
	{
		get => title_;
		set => this.RaiseAndSetIfChanged(ref title_, value);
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

	public double TitleMinWidth { get; set; }

	public string IconKey
	{
		get => iconKey_;
		set => this.RaiseAndSetIfChanged(ref iconKey_, value);
	}

	public DelegateToolbarMenuCommand(
		ISchedulerProvider schedulerProvider,
		string title,
		string iconKey,
		Action execute,
		IObservable<bool> enabledObs,
		string tooltip = null,
		string tooltipDetails = null)
	{
		schedulerProvider.ThrowIfNull();
		execute_ = execute.ThrowIfNull();

		Title = title;
		// A missing tooltip falls back to the title, and missing details fall back to an empty
		// string.
		Tooltip = tooltip ?? title;
		TooltipDetails = tooltipDetails ?? String.Empty;
		IconKey = iconKey;

		// A null stream is treated as always enabled through Observable.Return(true); until the
		// first value is observed on the dispatcher, Enabled reads false.
		EnabledObs = (enabledObs ?? Observable.Return(true))
			.ObserveOn(schedulerProvider.Dispatcher)
			.Do(enabled =>
			{
				enabled_ = enabled;
				this.RaisePropertyChanged(nameof(Enabled));
			});
		EnabledObs.Subscribe().DisposeWith(cleanup_);

	}

	public void AddCleanup(IDisposable disposable)
	{
		if (disposable is not null)
			disposable.DisposeWith(cleanup_);
	}

	public void Execute()
	{
		if (Enabled == false)
			return;

		execute_();
	}

	public void Dispose()
	{
		Dispose(true);
		GC.SuppressFinalize(this);
	}

	protected virtual void Dispose(bool disposing)
	{
		if (disposed_)
			return;

		if (disposing)
			cleanup_.Dispose();

		disposed_ = true;
	}

}
