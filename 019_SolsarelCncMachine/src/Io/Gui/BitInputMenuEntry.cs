/*
 * Mirrors a boolean machine input onto this menu entry. Each value is marshalled to the
 * dispatcher, where it picks the icon and rewrites the tooltip, and the subscription lives until
 * Cleanup is disposed.
 */
using System;
using System.Reactive.Disposables;
using System.Reactive.Linq;

using Solsarel.Core.Reactive;

namespace Solsarel.Cnc.Machine.Io.Gui
{
	public class BitInputMenuEntry : BitIoMenuEntryBase
	{
		public IMachineInput<bool> Input { get; }

		public BitInputMenuEntry(
			ISchedulerProvider schedulerProvider,
			IMachineInput<bool> input) :
			base(schedulerProvider)
		{
			Input = input ?? throw new ArgumentNullException(nameof(input));

			Input.ValueObs
				.ObserveOn(SchedulerProvider.Dispatcher)
				.Subscribe(
					val =>
					{
						IconKey = val ? TrueIconKey : FalseIconKey;

						// The tooltip reads Title when each value arrives, so a Title set later
						// shows only after the next value.
						Tooltip = $"{Title} is {val}";
					})
				.DisposeWith(Cleanup);
		}
	}
}
