/*
 * Builds the "Manual" menu, whose only content is a ManualMachineControlPanelVm created from the
 * supplied controllers, handlers and spindle config. The constructor sets the menu's display
 * fields, creates the panel, and wraps it in a single group containing one content entry. The menu
 * owns the panel and disposes it through the standard dispose pattern. The keyboard controller is
 * optional and is passed on as null when omitted.
 */
using System;
using Solsarel.Cnc.Configuration;
using Solsarel.Cnc.Machine.Attachments;
using Solsarel.Cnc.Machine.Mdi;
using Solsarel.Cnc.Machine.Offsets.Work;
using Solsarel.Cnc.Machine.Spindle;
using Solsarel.Core.Command;
using Solsarel.Core.Menus;
using Solsarel.Core.Reactive;
using Solsarel.Core.Translation;
using DynamicData;

namespace Solsarel.Cnc.Machine.Jogging.Gui
{
	public class ManualMachineControlMenu : Menu, IDisposable
	{
		/// <summary>
		/// Created and owned by this menu; released only in Dispose(bool).
		/// </summary>
		private readonly ManualMachineControlPanelVm panelVm_;
		private bool disposed_;

		public ManualMachineControlMenu( ISchedulerProvider schedulerProvider,
		                                 ITranslationProvider translator,
		                                 IObservableList<AxisJogController> axes,
		                                 JogController jogController,
		                                 IWorkOffsetController workOffsetController,
		                                 AttachmentController attachmentController,
		                                 ICommandHandler<MachineMdiCommand> mdiCommand,
		                                 ICommandHandler<MachineSpindleOverrideCommand> spindleHandler,
		                                 MachineSpindleConfig spindleConfig,
		                                 KeyboardController keyboardController = null )
		{
			Title = "Manual";
			Tooltip = "Manual jog, zero, and spindle controls";
			IconKey = "CursorMove";
			Enabled = true;
			panelVm_ = new ManualMachineControlPanelVm( schedulerProvider,
			                                           translator,
			                                           axes,
			                                           jogController,
			                                           workOffsetController,
			                                           attachmentController,
			                                           mdiCommand,
			                                           spindleHandler,
			                                           spindleConfig,
			                                           keyboardController );

			// One group named "Manual" with an empty title, holding a single entry that hosts the
			// panel view model.
			MenuGroup group = new MenuGroup( "Manual" ) { Enabled = true, Title = string.Empty };
			group.AddMenuItem( new MenuContentEntry( panelVm_ ) );
			AddMenuGroup( group );
		}

		public void Dispose()
		{
			Dispose( true );
			// No finalizer exists here, so this only stops a derived finalizer from running after
			// explicit disposal.
			GC.SuppressFinalize( this );
		}

		protected virtual void Dispose( bool disposing )
		{
			// The flag makes repeated calls no-ops. The panel is disposed only when called with
			// true, but the flag is set either way.
			if ( disposed_ ) return;
			if ( disposing ) panelVm_.Dispose();
			disposed_ = true;
		}
	}
}
