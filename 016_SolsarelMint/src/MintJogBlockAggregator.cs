/*
 * Combines three conditions into one software input that blocks jogging: an active emergency stop
 * that is not overridden, a remote file sync handler that is not enabled, or an automatic program
 * that is not at Idle. Any notification from the estop value, the run state or the sync enabled
 * flag triggers a full recomputation on the immediate scheduler.
 */
using Solsarel.Cnc.Machine.Automatic;
using Solsarel.Cnc.Machine.Io;
using Solsarel.Cnc.Machine.Files;
using Solsarel.Core.Reactive;
using System;
using System.Reactive.Linq;

namespace Solsarel.Mint;

internal class MintJogBlockAggregator
{
	private readonly ISchedulerProvider schedulerProvider_;
	private readonly AutoController autoController_;
	private readonly IMachineInputOverridable<bool> estopInput_;
	private readonly MachinekitRemoteFileRepositorySyncHandler syncHandler_;
	private SoftwareBitInput aggregatedJogBlock_;

	public IMachineInput<bool> AggregatedJogBlock => aggregatedJogBlock_;

	internal MintJogBlockAggregator(ISchedulerProvider schedulerProvider,
		AutoController autoController,
		IMachineInputOverridable<bool> estopInput,
		MachinekitRemoteFileRepositorySyncHandler syncHandler)
	{
		schedulerProvider_ = schedulerProvider ?? throw new ArgumentNullException(nameof(schedulerProvider));
		autoController_ = autoController ?? throw new ArgumentNullException(nameof(autoController));
		estopInput_ = estopInput ?? throw new ArgumentNullException(nameof(estopInput));
		syncHandler_ = syncHandler ?? throw new ArgumentNullException(nameof(syncHandler));

		// Starts as false, and the value is only recomputed when one of the merged streams emits.
		aggregatedJogBlock_ = new SoftwareBitInput(false);

		estopInput_.ValueObs
			.Merge(autoController_.ProgramRunStateObs.Select(_ => false))
			.Merge(syncHandler_.EnabledObs)
			.ObserveOn(schedulerProvider_.Immediate)
			.Subscribe(_ =>
			{
				UpdateJogBlock();
			});
	}

	private void UpdateJogBlock()
	{
		// For example, estop true with the override active, sync enabled and the program at Idle
		// gives false; the same inputs with the program in any other run state give true.
		var blockJog =
			(estopInput_.Value && !estopInput_.OverrideActive) || // ESTOP event
			!syncHandler_.Enabled || // Remote not sync
			autoController_.ProgramRunState.CurrentState != AutoControlRunState.Idle; // Running

		aggregatedJogBlock_.AssignedLogicValue = blockJog;
	}
}
