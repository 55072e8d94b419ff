/*
 * Provides a menu entry for probing that holds a single group containing the probe control panel.
 * The entry shows the global probe input's state in its own icon and tooltip. It watches that
 * input on the dispatcher and owns the panel view model, disposing both only once.
 */
using System;
using System.Reactive.Disposables;
using System.Reactive.Linq;
using System.Collections.Generic;
using System.Linq;
using Solsarel.Core.Menus;
using Solsarel.Core.Translation;
using Solsarel.Core.Reactive;
using Solsarel.Core.Units;
using Solsarel.Core.Command;
using Solsarel.Core;
using Solsarel.Cnc.Machine.Mdi;
using Solsarel.Cnc.Configuration;
using Solsarel.Cnc.Machine.Io;
using Solsarel.Cnc.Machine.Offsets.Work;

namespace Solsarel.Cnc.Machine.Probing.Gui
{
	public class ProbeControlMenu : Menu, IDisposable
	{
		private readonly ProbeControlPanelVm panelVm_;
		private readonly ProbeHalComponent probeComponent_;
		private readonly CompositeDisposable cleanup_ = new CompositeDisposable();
		private bool disposed_ = false;

		public ProbeControlMenu(
			ISchedulerProvider schedulerProvider,
			ProbeHalComponent probeComponent,
			ProbeOffsetController probeController,
			IDeviceOutputOverrideController overrideController,
			IWorkOffsetController workOffsetController,
			ICommandHandler<MachineMdiCommand> mdiCommand,
			IUnitDetailProvider unitProvider,
			ITranslationProvider translator,
			IEnumerable<MachineAxisConfig> axesConfigs) 
		{
			if (schedulerProvider == null)
				throw new ArgumentNullException(nameof(schedulerProvider));

			probeComponent_ = probeComponent ?? throw new ArgumentNullException(nameof(probeComponent));
			if (overrideController == null)
				throw new ArgumentNullException(nameof(overrideController));

			Title = "Probing";
			// This tooltip is replaced by UpdateStatus at the end of the constructor.
			Tooltip = "Probe status and override controls";
			Enabled = true;

			panelVm_ = new ProbeControlPanelVm(
				schedulerProvider,
				probeComponent_,
				probeController,
				overrideController,
				workOffsetController,
				mdiCommand,
				unitProvider,
				translator,
				HasRealWAxis(axesConfigs));
			
			var group = new MenuGroup("Probing") { Enabled = true, Title = string.Empty };
			
			group.AddMenuItem(new MenuContentEntry(panelVm_));
			AddMenuGroup(group);

			// StartWith emits the current value, so the first dispatcher pass also refreshes.
			// UpdateStatus re-reads Value rather than using the emitted item.
			probeComponent_.GlobalProbeInput.ValueObs
				.StartWith(probeComponent_.GlobalProbeInput.Value)
				.ObserveOn(schedulerProvider.Dispatcher)
				.Subscribe(_ => UpdateStatus())
				.DisposeWith(cleanup_);

			// Called directly so the icon and tooltip are correct before the first dispatcher
			// callback runs.
			UpdateStatus();
		}
		
		
		/// <summary>
		/// True when at least one configured axis claims the W coordinate and is a real
		/// (not faked) axis.
		/// </summary>
		private static bool HasRealWAxis(IEnumerable<MachineAxisConfig> axesConfigs)
		{
			// A null list counts as having no W axis.
			if (axesConfigs == null)
				return false;

			return axesConfigs.Any(axis => !axis.AxisIsFaked &&
				axis.Coordinate.Value.CompareLowerNoWhitespace("w"));
		}

		private void UpdateStatus()
		{
			bool active = probeComponent_.GlobalProbeInput.Value;
			// A filled circle means tripped and an outline means clear, the same icon keys the
			// status rows use.
			IconKey = active ? "CheckBoxBlankCircle" : "CheckBoxBlankCircleOutline";
			Tooltip = active ? "Global probe input is tripped" : "Global probe input is clear";
		}

		public void Dispose()
		{
			Dispose(true);
			GC.SuppressFinalize(this);
		}

		protected virtual void Dispose(bool disposing)
		{
			// Repeated calls do nothing. Disposing the panel also disposes every child view model
			// it registered.
			if (disposed_)
				return;

			if (disposing)
			{
				panelVm_.Dispose();
				cleanup_.Dispose();
			}

			disposed_ = true;
		}
	}
}
