using Solsarel.Core.Menus;
using Solsarel.Core.Reactive;
using System;
using System.Collections.Generic;
using System.Reactive.Disposables;
using System.Reactive.Linq;

namespace Solsarel.Cnc.Machine.Homing.Gui
{
	/// <summary>
	/// Homing menu for all axes, a menu entry will be added for each axis homing handler
	/// </summary>
	public class AxisHomingMenu : Menu, IDisposable
	{
		private bool disposed_;
		private readonly CompositeDisposable cleanup_;
		private readonly ISchedulerProvider schedulerProvider_;
		private readonly AxisHomingCommandHandler allAxisHandler_;

		public AxisHomingMenu(ISchedulerProvider schedulerProvider, IEnumerable<AxisHomingCommandHandler> homingAxesHandlers)
		{
			this.schedulerProvider_ = schedulerProvider
				?? throw new ArgumentNullException(nameof(schedulerProvider));

			if (homingAxesHandlers == null)
				throw new ArgumentNullException(nameof(homingAxesHandlers));

			// configure own menu details
			this.Title = "Home";
			this.IconKey = "HomeRemove";
			this.Tooltip = "Axes require homing";

			// populate menu group children
			var group = new MenuGroup("Homing");
			cleanup_ = new CompositeDisposable();
			foreach(var handler in homingAxesHandlers)
			{
				// Only the handler whose Coordinate is exactly "All" drives the menu state;
				// without one, allAxisHandler_ stays null and the subscriptions below throw
				// NullReferenceException.
				if (handler.Coordinate == "All")
					allAxisHandler_ = handler;
				
				// Each entry is disposed with the menu through cleanup_, so its homed subscription
				// ends when the menu is disposed.
				var entry = new AxisHomingMenuEntry(schedulerProvider, handler);
				group.AddMenuItem(entry);
				cleanup_.Add(entry);
			}
			this.AddMenuGroup(group);

			// react to homed check, to change the menu icon depending on homed state
			this.allAxisHandler_.HomedObs
				.ObserveOn(schedulerProvider_.Dispatcher)
				.Subscribe(this.OnHomedChanged)
				.DisposeWith(cleanup_);

			// react to axis availability
			this.allAxisHandler_.EnabledObs
				.ObserveOn(schedulerProvider_.Dispatcher)
				.Subscribe(en => this.Enabled = en)
				.DisposeWith(cleanup_);

		}

		private void OnHomedChanged(bool homed)
		{
			this.IconKey = homed ? "Home" : "HomeRemove";
			this.Tooltip = homed ? "All axes homed" : "Axes require homing";
		}

		#region IDisposable Support

		public void Dispose()
		{
			this.Dispose(true);
			GC.SuppressFinalize(this);
		}

		protected virtual void Dispose(bool disposing)
		{
			// Guards against a second Dispose call disposing cleanup_ twice.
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
