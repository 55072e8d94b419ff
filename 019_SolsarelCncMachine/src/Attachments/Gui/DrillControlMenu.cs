/*
 * Exposes a single drill control panel as a menu entry titled "Drill" with the "Bolt" icon. The
 * constructor rejects null arguments, builds the panel from them and places it as the only entry
 * of one untitled group. The menu owns the panel and disposes it once; later Dispose calls do
 * nothing.
 */
using System;
using Solsarel.Core.Menus;
using Solsarel.Core.Reactive;
using Solsarel.Cnc.Machine.Io;

namespace Solsarel.Cnc.Machine.Attachments.Gui
{
	public class DrillControlMenu : Menu, IDisposable
	{
		private readonly DrillControlPanelVm panelVm_;
		private bool disposed_;

		public DrillControlMenu(
			ISchedulerProvider schedulerProvider,
			DrillHalComponent drillComponent,
			IDeviceOutputOverrideController overrideController)
		{
			if (schedulerProvider == null)
			{
				throw new ArgumentNullException(nameof(schedulerProvider));
			}

			if (drillComponent == null)
			{
				throw new ArgumentNullException(nameof(drillComponent));
			}

			if (overrideController == null)
			{
				throw new ArgumentNullException(nameof(overrideController));
			}

			Title = "Drill";
			IconKey = "Bolt";
			Tooltip = "Drill status and override controls";
			Enabled = true;

			// The panel is created and owned here, so it must be released through this menu's
			// Dispose.
			panelVm_ = new DrillControlPanelVm(schedulerProvider, drillComponent, overrideController);

			var group = new MenuGroup("Drill")
			{
				Enabled = true,
				Title = string.Empty
			};
			group.AddMenuItem(new MenuContentEntry(panelVm_));
			AddMenuGroup(group);
		}

		public void Dispose()
		{
			Dispose(true);
			GC.SuppressFinalize(this);
		}

		protected virtual void Dispose(bool disposing)
		{
			if (disposed_)
			{
				return;
			}

			if (disposing)
			{
				panelVm_.Dispose();
			}

			disposed_ = true;
		}
	}
}
