/*
 * Defines a move-request signal and handlers that turn it into an MDI command moving the tool to a
 * stored position. The base handler builds the command text from a work-origin index and a
 * position, skipping some axes, and passes it to the MDI handler. The last-executed handler reads
 * its target from a provider and derives its enabled state from that provider and the MDI handler.
 * The menu holds the panel and the handlers and disposes all of them when it is disposed.
 */
using System;
using System.Text;
using System.Linq;
using System.Collections.Generic;
using System.Reactive;
using System.Reactive.Linq;
using System.Globalization;
using System.Reactive.Disposables;
using ReactiveUI;
using Newtonsoft.Json;
using Solsarel.Core;
using Solsarel.Core.Command;
using Solsarel.Core.Menus;
using Solsarel.Core.Numeric;
using Solsarel.Core.Reactive;
using Solsarel.Cnc.Machine.Pose;
using Solsarel.Cnc.Machine.Mdi;
using Solsarel.Cnc.Interp;
using Solsarel.Cnc.Configuration;

namespace Solsarel.Cnc.Machine.Automatic.Gui
{
	/// <summary>
	/// A simple class used to signal a move is requested.
	/// </summary>
	public class MachineMoveCommand
	{
		public MachineMoveCommand()
		{
		}
	}

	/// <summary>
	/// The base class for machine move command handlers.
	/// </summary>
	public class MachineMoveCommandHandlerBase : ReactiveObject, ICommandHandler<MachineMoveCommand>, IDisposable
	{
		protected ISchedulerProvider SchedulerProvider { get; }
		protected ICommandHandler<MachineMdiCommand> MdiHandler { get; }
		protected IEnumerable<MachineAxisConfig> Axes { get; }

		public MachineMoveType MoveType { get; }

		/// <summary>
		/// The base leaves this null; subclasses override it to publish their enabled state.
		/// </summary>
		public virtual IObservable<bool> EnabledObs { get; }
		private bool enabled_ = false;
		public bool Enabled { get => enabled_; protected set => this.RaiseAndSetIfChanged(ref enabled_, value); }

		/// <summary>
		/// Holds subscriptions owned by the handler; it is disposed with the handler.
		/// </summary>
		protected CompositeDisposable Cleanup { get; } = new CompositeDisposable();
		private bool disposed_;

		public MachineMoveCommandHandlerBase( ISchedulerProvider schedulerProvider,
			MachineMoveType moveType, ICommandHandler<MachineMdiCommand> mdiHandler, IEnumerable<MachineAxisConfig> axes)
		{
			SchedulerProvider = schedulerProvider ?? 
				throw new ArgumentNullException(nameof(schedulerProvider));
			MdiHandler = mdiHandler ??
				throw new ArgumentNullException(nameof(mdiHandler));
			MoveType = moveType;
			Axes = axes ?? 
				throw new ArgumentNullException(nameof(axes));
		}

		/// <summary>
		/// The base does nothing; subclasses decide where to move.
		/// </summary>
		public virtual void Execute(MachineMoveCommand command)
		{
		}

		protected void ExecuteMove( int originIndex, Position position)
		{
			// Construct the command.
			var cmdBuilder = new StringBuilder();
			// The origin index is offset by 53, so origin 1 yields "G11 P54".
			cmdBuilder.Append(string.Format(CultureInfo.InvariantCulture,"G11 P{0} ", originIndex + 53));
			// Position components are indexed by each axis's place in the configured list, so a
			// skipped axis still uses up its index. Axes X, Y, Z, A with position (1, 2, 3, 4)
			// give "G11 P54 X1.000000 Y2.000000 A4.000000".
			for( int i = 0; i < Axes.Count(); i++)
			{
				var axis = Axes.ElementAt(i);
				if( axis.Coordinate.Value.CompareLowerNoWhitespace("z"))
					continue;
				if( axis.AxisIsFaked)
					continue;
				// Invariant formatting keeps '.' as the decimal separator and six decimals,
				// whatever the UI culture.
				cmdBuilder.Append(FormattableString.Invariant($"{axis.Coordinate.Value.ToUpperInvariant()}{position[i]:F6} "));
			}

			// Trim drops the trailing space left by the last appended word.
			string cmd = cmdBuilder.ToString().Trim();

			// Issue the command.
			MdiHandler.Execute(new MachineMdiCommand(cmd.ToString(), 120000, false, true));
		}

		public void Dispose()
		{
			Dispose(true);
			GC.SuppressFinalize(this);
		}

		/// <summary>
		/// The disposed_ guard makes repeated Dispose calls do nothing.
		/// </summary>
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

	/// <summary>
	/// A class that handles moving to the last G code executed.
	/// </summary>
	public class MachineMoveLastExecutedCommandHandler : MachineMoveCommandHandlerBase
	{
		private readonly ILastExecutedProvider lastExecutedProvider_;

		public override IObservable<bool> EnabledObs { get; }

		public override void Execute(MachineMoveCommand command)
		{
			// Issue the command.
			if(lastExecutedProvider_.LastExecuted == null)
				return;
			// Only LastExecuted is checked for null; the origin and position are read from it as
			// they are.
			int origin = lastExecutedProvider_.LastExecuted.InterpOriginIndex;
			Position pos = lastExecutedProvider_.LastExecuted.InterpPosition;
			ExecuteMove(origin, pos);
		}

		public MachineMoveLastExecutedCommandHandler( ISchedulerProvider schedulerProvider,
			ICommandHandler<MachineMdiCommand> mdiHandler, IEnumerable<MachineAxisConfig> axes, ILastExecutedProvider lastExecutedProvider)
			: base( schedulerProvider, MachineMoveType.ToLastExecuted, mdiHandler, axes)
		{
			lastExecutedProvider_ = lastExecutedProvider ??
				throw new ArgumentNullException(nameof(lastExecutedProvider));

			// Enabled only while a last-executed entry with a position exists and the MDI handler
			// is enabled.
			var enabledProvider = lastExecutedProvider_.LastExecutedObs
					.CombineLatest(MdiHandler.EnabledObs, (last, mdi) => {
								return last != null && last.InterpPosition != null && mdi;
							})
					.ObserveOn(SchedulerProvider.Dispatcher)
					.Do(en => Enabled = en)
					.Publish(Enabled);

			// Publish(Enabled) gives new subscribers the latest value, starting from false, and
			// the Do step keeps the Enabled property in step.
			EnabledObs = enabledProvider;

			// Connect starts the shared subscription; storing it in Cleanup ends it when the
			// handler is disposed.
			Cleanup.Add( enabledProvider.Connect());
		}
	}

	/// <summary>
	/// A parent menu for machine move items.
	/// </summary>
	public class MachineMoveMenu : Solsarel.Core.Menus.Menu, IDisposable
	{
		private bool disposed_;
		private readonly CompositeDisposable cleanup_;

		public MachineMoveMenu( MachineMovePanelVm panelVm,
			IEnumerable<MachineMoveCommandHandlerBase> moveMachineHandlers )
		{
			Tooltip = "Move active tool to location";
			Title = "Move";
			IconKey = "Target";
			Enabled = true;
			var group = new MenuGroup("MachineMove");
			cleanup_ = new CompositeDisposable();

			// This check runs after the menu group has been created.
			if( moveMachineHandlers == null) 
				throw new ArgumentNullException(nameof(moveMachineHandlers));

			group.AddMenuItem(new MenuContentEntry(panelVm 
				?? throw new ArgumentNullException(nameof(panelVm))));
			// The menu takes over disposal of the panel and of every handler passed in, so callers
			// must not dispose them separately.
			cleanup_.Add(panelVm);

			foreach(var mgr in moveMachineHandlers)
				cleanup_.Add(mgr);

			AddMenuGroup( group);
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
					cleanup_.Dispose();
				}
				disposed_ = true;
			}
		}
	}
}
