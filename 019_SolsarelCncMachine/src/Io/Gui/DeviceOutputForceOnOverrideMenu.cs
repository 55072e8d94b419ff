/*
 * Builds a menu with one force-on override entry per binding, grouped under the title and sorted
 * by display name. For each entry it keeps the enabled state live and refreshes checked state and
 * tooltip whenever the override flag or output value changes. The menu's own Enabled follows the
 * command handler. Every subscription goes into cleanup_, which Dispose releases once.
 */
using System;
using System.Linq;
using System.Reactive.Linq;
using System.Reactive.Disposables;

using Solsarel.Core.Command;
using Solsarel.Core.Menus;
using Solsarel.Core.Reactive;

namespace Solsarel.Cnc.Machine.Io.Gui
{
	public class DeviceOutputForceOnOverrideMenu : Menu, IDisposable
	{
		private bool disposed_;
		private readonly CompositeDisposable cleanup_ = new CompositeDisposable();

		public DeviceOutputForceOnOverrideMenu(
			ISchedulerProvider schedulerProvider,
			string title,
			string iconKey,
			System.Collections.Generic.IEnumerable<DeviceOutputOverrideBinding> bindings,
			ICommandHandler<MachineDeviceOutputOverrideCommand> commandHandler)
		{
			if (schedulerProvider == null) { throw new ArgumentNullException(nameof(schedulerProvider)); }
			if (bindings == null) { throw new ArgumentNullException(nameof(bindings)); }
			if (commandHandler == null) { throw new ArgumentNullException(nameof(commandHandler)); }

			Title = title;
			IconKey = iconKey;
			Tooltip = title + " override controls";

			var menuGroup = new MenuGroup(title);
			// Sorting makes entry order independent of the order the bindings were enumerated in.
			foreach (var binding in bindings.OrderBy(x => x.DisplayName))
			{
				var entry = new DeviceOutputForceOnOverrideMenuEntry(schedulerProvider, binding, commandHandler);
				// An empty subscription is enough to run the entry's Do side effect, which keeps
				// entry.Enabled current. Without it, Enabled stays false.
				entry.EnabledObs.Subscribe().DisposeWith(cleanup_);

				// Emitted values are ignored because UpdateState reads both values itself.
				// StartWith(false) forces one refresh on the dispatcher right after subscribing.
				Observable.Merge(binding.OverrideActive.ValueObs, binding.Output.ValueObs)
					.StartWith(false)
					.ObserveOn(schedulerProvider.Dispatcher)
					.Subscribe(_ => entry.UpdateState())
					.DisposeWith(cleanup_);

				menuGroup.AddMenuItem(entry);
			}

			AddMenuGroup(menuGroup);

			commandHandler.EnabledObs
				.ObserveOn(schedulerProvider.Dispatcher)
				.Subscribe(enabled => Enabled = enabled)
				.DisposeWith(cleanup_);
		}

		public void Dispose()
		{
			Dispose(true);
			GC.SuppressFinalize(this);
		}

		/// <summary>
		/// Returns early on repeat calls, so cleanup_ is disposed at most once.
		/// </summary>
		protected virtual void Dispose(bool disposing)
		{
			if (disposed_)
			{
				return;
			}

			if (disposing)
			{
				cleanup_.Dispose();
			}

			disposed_ = true;
		}
	}
}
