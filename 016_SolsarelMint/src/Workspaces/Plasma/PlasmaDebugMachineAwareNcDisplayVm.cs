/*
 * View model for an NC display that shows the graphic view together with a plasma debug panel
 * instead of NC code. It hands its core services to the machine-aware base and fills the remaining
 * base parameters with null. It also hides the code listing and exposes the debug view model for
 * the view to host.
 */
using System.Reactive;
using System.Reactive.Disposables;
using System.Reactive.Linq;
using Solsarel.Cnc.Interp;
using Solsarel.Cnc.Interp.Gui;
using Solsarel.Cnc.Machine.Automatic;
using Solsarel.Cnc.Machine.Automatic.Gui;
using Solsarel.Cnc.Machine.Io;
using Solsarel.Cnc.Machine.Pose;
using Solsarel.Cnc.Plasma.Gui;
using Solsarel.Core.Gui.Controls;
using Solsarel.Core.Reactive;
using Solsarel.Core.Translation;

namespace Solsarel.Mint.Workspaces.Plasma
{
	public class PlasmaDebugMachineAwareNcDisplayVm : MachineAwareNcDisplayVm
	{
		public PlasmaThcDebugVm PlasmaDebugVm { get; }

		public PlasmaDebugMachineAwareNcDisplayVm(ISchedulerProvider schedulerProvider,
												  ITranslationProvider translator,
												  IPositionProvider positionProvider,
												  ICycleTimeProvider cycleTimeProvider,
												  INcProgramWorkspace ncWorkspace,
												  NcUserInteractionService ncUserInteractionService,
												  PlasmaThcDebugVm plasmaDebugVm,
												  bool rotaryInverted
		) : base(schedulerProvider,
				  translator,
				  positionProvider,
				  cycleTimeProvider,
				  ncWorkspace,
				  ncUserInteractionService,
				  rotaryInverted,
				  null,null,null,null,null,null,null)
		{
			NcCodeVisible = false;

			PlasmaDebugVm = plasmaDebugVm;
		}


		/// <summary>
		/// This empty override replaces the base implementation, and base.Activated is never
		/// called, so no activation subscriptions are set up.
		/// </summary>
		protected override void Activated(CompositeDisposable disposables)
		{
		}
	}
}
