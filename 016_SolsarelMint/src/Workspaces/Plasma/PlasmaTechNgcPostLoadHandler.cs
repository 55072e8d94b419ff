/*
 * After an NC program finishes loading, it searches the program's post metadata for the first
 * plasma entry reference and asks the repository manager to select it. That way the active plasma
 * tech follows the loaded program.
 */
using System;
using System.Linq;
using System.Reactive;
using System.Reactive.Linq;
using Solsarel.Cnc.Interp.Gui;
using Solsarel.Core.Command;
using Solsarel.Core.Gui;
using Solsarel.Core.Menus;
using Solsarel.Core.Reactive;
using Solsarel.Tech.Plasma;

namespace Solsarel.Mint.Workspaces.Plasma
{
	public class PlasmaTechNgcPostLoadHandler : ICommandHandler<DoPostNgcLoadedCommand>
	{
		private readonly MultiplePlasmaTechRepositoryManager consumableController_;
		/// <summary>
		/// Always enabled; the observable emits true once and completes.
		/// </summary>
		public IObservable<bool> EnabledObs => Observable.Return(true);
		public bool Enabled => true;
		public PlasmaTechNgcPostLoadHandler(MultiplePlasmaTechRepositoryManager consumableController)
		{
			consumableController_ = consumableController ?? throw new ArgumentNullException(nameof(consumableController));
		}

		/// <summary>
		/// A null command or null LoadedProgram makes the pattern test fail, so nothing is
		/// selected. When there are several references, only the first one is used.
		/// </summary>
		public void Execute(DoPostNgcLoadedCommand command)
		{
			// Select the reference of current metadata.
			if(command?.LoadedProgram?.PostMetaData.MetaData.FirstOrDefault(x => x is PlasmaEntryReference) is PlasmaEntryReference reference)
			{
				consumableController_.AssignPlasmaSelection(reference);
			}
		}
	}
}
