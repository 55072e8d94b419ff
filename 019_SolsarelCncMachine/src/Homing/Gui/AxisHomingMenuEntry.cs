/*
 * Builds a menu entry that homes one axis. Execute sends a MachineHomingCommand for the handler's
 * axis index, with home set and a 120000 ms timeout, through the command handler passed to the
 * base constructor. While the entry is alive, its checked state follows the handler's homed
 * stream. That subscription is held until Dispose releases it.
 */
using CommandHandler = Solsarel.Core.Command.ICommandHandler<Solsarel.Cnc.Machine.Homing.MachineHomingCommand>;
using Solsarel.Core.Menus;
using Solsarel.Core.Reactive;
using System;
using System.Reactive.Disposables;
using System.Reactive.Linq;

namespace Solsarel.Cnc.Machine.Homing.Gui
{
	/// <summary>
	/// Individual axis homing menu entry
	/// </summary>
	public class AxisHomingMenuEntry : MenuCheckableCommandBase<MachineHomingCommand>, IDisposable
	{
		private bool disposed_;
		private readonly IDisposable cleanup_;
		private readonly ISchedulerProvider schedulerProvider_;
		private readonly AxisHomingCommandHandler axisHandler_;

		/// <summary>
		/// Initialized a new instance
		/// </summary>
		/// <param name="schedulerProvider">Scheduling facilities</param>
		/// <param name="commandHandler">Axis homing command handler</param>
		public AxisHomingMenuEntry(ISchedulerProvider schedulerProvider, AxisHomingCommandHandler commandHandler)
			: base(commandHandler) // command handler sends actual homing commands
		{
			if (schedulerProvider == null)
				throw new ArgumentNullException(nameof(schedulerProvider));

			this.schedulerProvider_ = schedulerProvider;

			if (commandHandler == null)
				throw new ArgumentNullException(nameof(commandHandler));

			this.axisHandler_ = commandHandler;

			this.IconKey = "Home";
            // The coordinate is appended to the title, so a handler with coordinate X gives "Home
            // X".
            this.Title = $"Home {this.axisHandler_.Coordinate}";

            // cleanup
            var cleanup = this.axisHandler_.HomedObs
                .ObserveOn(this.schedulerProvider_.Immediate)
                .Subscribe(x => this.Checked = x);

            // Only the subscription is held here, so Dispose does not touch the handler.
            var cd = new CompositeDisposable();
            cd.Add(cleanup);
            this.cleanup_ = cd;
		}

		/// <summary>
		/// Executes cached axis homing command
		/// </summary>
		public override void Execute()
		{
            // The timeout is 120 * 1000 = 120000 ms, or two minutes, which overrides the command's
            // 2000 ms default.
            this.CommandHandler.Execute(new MachineHomingCommand(this.axisHandler_.AxisIndex, true, 120 * 1000));
        }

		#region IDisposable Support

		public void Dispose()
		{
			this.Dispose(true);
			GC.SuppressFinalize(this);
		}

		protected virtual void Dispose(bool disposing)
		{
			// The flag makes repeat Dispose calls do nothing, so the subscription is released at
			// most once.
			if (!this.disposed_)
			{
				if (disposing)
				{
					this.cleanup_.Dispose();
				}

				disposed_ = true;
			}
		}

		#endregion
	}
}
