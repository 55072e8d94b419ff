/*
 * Gates spindle on/off requests on the machine being ready and turns the allowed ones into EMC
 * spindle commands. Two published streams are kept: one tracks the command service's Ready flag
 * and the other whether the task state is On. A third stream ANDs them and writes each distinct
 * result into Enabled, which Execute checks. All three streams are connected in the constructor
 * and disconnected by Dispose. After Dispose, Enabled stops updating.
 */
using System;
using System.Linq.Expressions;
using System.Reactive.Linq;
using System.Reactive.Disposables;
using ReactiveUI;
using Bellefen.Service;
using Bellefen.Core;
using Solsarel.Core.Command;
using Solsarel.Core.Reactive;

namespace Solsarel.Cnc.Machine.Spindle {
 
	/// <summary>
	/// Spindle control functionality that depends on the current
	/// EMC connection configuration.
	/// </summary>
	public class SpindleOverrideController:ReactiveObject, ICommandHandler<MachineSpindleOverrideCommand>, IDisposable {

		IDisposable cleanup_;
		bool disposed_ = false;

		ISchedulerProvider schedulerProvider_;
		ICommandService command_;
		TaskStatusTopic taskStatus_;

		bool enabled_ = false;
		public bool Enabled {
			get { return enabled_; }
		    private set { this.RaiseAndSetIfChanged(ref enabled_, value); }
		}

		public IObservable<bool> EnabledObs { get; }

		public SpindleOverrideController(ISchedulerProvider schedulerProvider,
			ICommandService command,
			StatusService status) {
			schedulerProvider_ = schedulerProvider ?? throw new ArgumentNullException(nameof(schedulerProvider));
			command_ = command ?? throw new ArgumentNullException(nameof(command));
			taskStatus_ = status?.TaskStatusTopic ?? throw new ArgumentNullException(nameof(status));

			// Publish with an initial value replays the latest value to each new subscriber. The
			// current Ready value is therefore available immediately.
			var obsCommand = this.WhenAnyValue(x => x.command_.Ready)
				.ObserveOn(schedulerProvider_.Immediate)
				.DistinctUntilChanged()
				.StartWith(command_.Ready)
				.Publish(command_.Ready);

			// Each TaskStateChanged event is mapped to whether the task is On.
			// DistinctUntilChanged drops events that leave this unchanged.
			var obsTask = Observable
				.FromEventPattern(
						(h) => taskStatus_.TaskStateChanged += h,
						(h) => taskStatus_.TaskStateChanged -= h)
					.ObserveOn(schedulerProvider_.Immediate)
					.Select((_) => { return taskStatus_.TaskState == TaskState.On; })
					.StartWith(taskStatus_.TaskState == TaskState.On)
					.DistinctUntilChanged()
				    .Publish(taskStatus_.TaskState == TaskState.On);

			// The result is true only when both inputs are true. The Do runs before Publish, so
			// Enabled is set once per distinct value no matter how many observers subscribe.
			var obsActive = obsCommand.CombineLatest(obsTask, (cmd, tskState) => cmd & tskState)
				.ObserveOn(schedulerProvider_.Immediate)
				.DistinctUntilChanged()
				.StartWith(command_.Ready && taskStatus_.TaskState == TaskState.On)
				.Do((x) => {
					Enabled = x;
				})
				.Publish(Enabled);
			
			EnabledObs = obsActive;

			var d = new CompositeDisposable();
			d.Add(obsCommand.Connect());
			d.Add(obsTask.Connect());
			d.Add(obsActive.Connect());
			cleanup_ = d;
		}


		/// <summary>
		/// Executes the specified command.
		/// 
		/// This method sends the message to the EMC engine.
		/// </summary>
		/// <param name="command">Command.</param>
		public void Execute(MachineSpindleOverrideCommand command) {
			// Requests are silently dropped when null or while the controller is disabled.
			if (command == null || !enabled_) {
				return;
			}

			command_.SendEmcSpindleOn(command.SpindleOn, command.Speed, (CommandStatusEventArgs evt) => { }, 1000);

		}

		public void Dispose() {
			Dispose(true);
			GC.SuppressFinalize(this);
		}

		/// <summary>
		/// The disposed_ flag makes repeated Dispose calls harmless, and only the first call tears
		/// down the subscriptions.
		/// </summary>
		protected virtual void Dispose(bool disposing) {
			if (!disposed_) {
				if (disposing) {
					cleanup_.Dispose();
				}
				disposed_ = true;
			}
		}

	}
}
