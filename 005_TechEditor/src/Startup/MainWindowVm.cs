/*
 * View model for the main window: it holds the workspace and menu view models and sets the window
 * title through the translator.
 */
using Solsarel.Core;
using Solsarel.Core.Files;
using Solsarel.Core.Gui;
using Solsarel.Core.Reactive;
using Solsarel.Core.Translation;
using Solsarel.Core.Workspace;
using Solsarel.Tech.Plasma;
using Solsarel.Tech.Plasma.Gui.Editing;
using System;

namespace TechEditor.Startup
{
	public class MainWindowVm : VmBase
	{
		public MenuGroupVm MainMenuVm { get; }
		public MultiPlasmaTechEditorWorkspaceVm WorkspaceVm { get; }

		public MainWindowVm(ISchedulerProvider schedulerProvider, ITranslationProvider translator, MultiPlasmaTechEditorWorkspaceVm workspaceVm, MenuGroupVm mainMenuVm)
			: base(schedulerProvider, translator)
		{
			// A null argument throws ArgumentNullException, so both properties are non-null after
			// construction.
			WorkspaceVm = workspaceVm ?? throw new ArgumentNullException(nameof(workspaceVm));
			MainMenuVm = mainMenuVm ?? throw new ArgumentNullException(nameof(mainMenuVm));

			// Title and Translator come from VmBase; the translator was supplied through the base
			// constructor call.
			Title = Translator.Translate("TechEditor");
		}
	}
}
