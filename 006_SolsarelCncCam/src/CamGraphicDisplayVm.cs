/*
 * Declares a view model with no members of its own; its constructor only passes the scheduler
 * provider and translation provider on to the VmBase constructor.
 */
using DynamicData.Alias;
using Solsarel.Cnc.Machine.Automatic;
using Solsarel.Core.Reactive;
using Solsarel.Core.Translation;
using Solsarel.Core.Gui;
using ReactiveUI;
using System.Reactive.Disposables;
using System.Reactive.Linq;

namespace Solsarel.Cnc.Cam {
	public class CamGraphicDisplayVm : VmBase {
		public CamGraphicDisplayVm( ISchedulerProvider schedulerProvider, ITranslationProvider translator ) : base( schedulerProvider, translator ) { }
	}
}
