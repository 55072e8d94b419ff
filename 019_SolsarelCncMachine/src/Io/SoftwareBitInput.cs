/*
 * A boolean input whose value is set in software through AssignedLogicValue rather than read from
 * hardware, optionally inverted. ValueObs is published and connected in the constructor, so every
 * subscriber receives the current value on subscribing and later changes are shared. Disposing
 * stops updates.
 */
using System;
using System.Reactive.Concurrency;
using System.Reactive.Disposables;
using System.Reactive.Linq;

using ReactiveUI;

namespace Solsarel.Cnc.Machine.Io
{
	public class SoftwareBitInput : ReactiveObject, IMachineInput<bool>, IDisposable
	{
		protected CompositeDisposable Cleanup { get; }

		private bool disposed_;

		private bool assignedLogicValue_;

		public bool AssignedLogicValue
		{
			get => assignedLogicValue_;
			set => this.RaiseAndSetIfChanged(ref assignedLogicValue_, value);
		}

		public IObservable<bool> ValueObs { get; }

		/// <summary>
		/// With Invert set, assigning true reads back as false.
		/// </summary>
		public bool Value => Invert ? !assignedLogicValue_ : assignedLogicValue_;

		public bool Invert { get; }

		public SoftwareBitInput(bool invert = false)
		{
			Invert = invert;

			// Publish with an initial value holds the latest result for late subscribers. Each
			// change re-reads the field and applies Invert.
			var valueObs = this
				.WhenAnyValue(x => x.AssignedLogicValue)
				.ObserveOn(Scheduler.Immediate)
				.Select(_ => Invert ? !assignedLogicValue_ : assignedLogicValue_)
				.StartWith(Invert ? !assignedLogicValue_ : assignedLogicValue_)
				.Publish(Invert ? !assignedLogicValue_ : assignedLogicValue_);
			ValueObs = valueObs;

			Cleanup = new CompositeDisposable();
			// Connecting here makes the stream live without any subscriber, and disposing Cleanup
			// ends it.
			Cleanup.Add(valueObs.Connect());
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
					Cleanup.Dispose();
				}

				disposed_ = true;
			}
		}
	}
}
