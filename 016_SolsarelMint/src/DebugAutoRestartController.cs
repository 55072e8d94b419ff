/*
 * Restarts an automatic program after it stops, but only while Enabled is set. The constructor
 * merges run-state and run-enabled notifications and handles them on the dispatcher. It sends a
 * run command once the controller is back at Idle after a stopped or stopping state and running is
 * allowed. The subscription is held in a composite disposable that Dispose releases.
 */
using System;
using Solsarel.Cnc.Machine;
using Solsarel.Cnc.Machine.Automatic;
using Solsarel.Core.Reactive;
using System.Reactive.Disposables;
using System.Reactive.Linq;
using Solsarel.Core.Guards;

namespace Solsarel.Mint;

internal class DebugAutoRestartController : IDisposable
{
	private readonly ISchedulerProvider schedulerProvider_;
	private readonly AutoController autoController_;

	private bool disposed_;
	private IDisposable? cleanup_;

	public bool Enabled { get; set; }

	public DebugAutoRestartController(
		ISchedulerProvider schedulerProvider, 
		AutoController autoController)
	{
		schedulerProvider_ = schedulerProvider.ThrowIfNull();
		autoController_ = autoController.ThrowIfNull();

		// Run-state changes are mapped to false only so they can merge with RunEnabledObs into one
		// trigger stream; the value is ignored and the current state is read from the controller
		// instead.
		var stateWatcher = autoController_.ProgramRunStateObs
			.Select(_ => false)
			.Merge(autoController_.RunEnabledObs)
			.ObserveOn(schedulerProvider_.Dispatcher)
			.Subscribe(a =>
			{
				if (Enabled == false)
					return;

				if (autoController_.ProgramRunState.PreviousState == AutoControlRunState.Stopped ||
					autoController.ProgramRunState.PreviousState == AutoControlRunState.Stopping ||
					autoController.ProgramRunState.PreviousState == AutoControlRunState.Stopped)
				{
					if (autoController_.ProgramRunState.CurrentState == AutoControlRunState.Idle)
					{
						if (autoController_.RunEnabled)
						{
							autoController_.SendRun(0);
						}
					}
				}
			});

		cleanup_ = new CompositeDisposable()
		{
			stateWatcher
		};
	}

	public void Dispose()
	{
		Dispose(true);
		GC.SuppressFinalize(this);
	}

	protected virtual void Dispose(bool disposing)
	{
		if (!disposed_)
		{
			if (disposing)
			{
				cleanup_!.Dispose();
			}

			disposed_ = true;
		}
	}
}
