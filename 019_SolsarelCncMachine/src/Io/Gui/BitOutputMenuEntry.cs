/*
 * Mirrors a boolean machine output onto this menu entry. Each value is marshalled to the
 * dispatcher, which sets the icon and tooltip, and the subscription is disposed with Cleanup.
 */
using System;
using System.Reactive.Disposables;
using System.Reactive.Linq;

using Solsarel.Core.Reactive;

namespace Solsarel.Cnc.Machine.Io.Gui
{
	public class BitOutputMenuEntry : BitIoMenuEntryBase
	{
		public IMachineOutput<bool> Output { get; }

		public BitOutputMenuEntry(
			ISchedulerProvider schedulerProvider,
			IMachineOutput<bool> output) :
			base(schedulerProvider)
		{
			Output = output ?? throw new ArgumentNullException(nameof(output));

			Output.ValueObs
				.ObserveOn(SchedulerProvider.Dispatcher)
				.Subscribe(
					val =>
					{
						IconKey = val ? TrueIconKey : FalseIconKey;

						// Title is read when each value arrives, so a Title that changes later
						// appears only after the next output value.
						Tooltip = $"{Title} is {val}";
					})
				.DisposeWith(Cleanup);
		}
	}
}
