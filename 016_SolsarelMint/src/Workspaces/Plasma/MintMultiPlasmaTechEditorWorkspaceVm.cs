/*
 * Plasma tech editor workspace that gives the shared multi-tech editor a translated title and a
 * fixed set of main-menu entries. The entries are injected once and kept. AppendMenuEntries and
 * RemoveMenuEntries pass that same collection to the scope's main menu, so the two calls are meant
 * to be made as a pair for each scope.
 */
using System.Collections.Generic;
using Solsarel.Core.Command;
using Solsarel.Core.Files;
using Solsarel.Core.Gui;
using Solsarel.Core.Gui.Controls;
using Solsarel.Core.Menus;
using Solsarel.Core.Reactive;
using Solsarel.Core.Translation;
using Solsarel.Core.Workspace;
using Solsarel.Cnc.Workspaces;

using Solsarel.Tech.Plasma;
using Solsarel.Tech.Plasma.Gui.Editing;
using System.Reactive;

namespace Solsarel.Mint.Workspaces.Plasma
{
	public class MintMultiPlasmaTechEditorWorkspaceVm : MultiPlasmaTechEditorWorkspaceVm, IHasMenuEntries
	{
		/// <summary>
		/// May be null, in which case both menu methods do nothing.
		/// </summary>
		private readonly IEnumerable<IMenuEntry> techEditorMenuEntries_;

		public MintMultiPlasmaTechEditorWorkspaceVm(PlasmaTechEditingVmCommonServices commonServices,
			IWorkspace<PlasmaTechRepository> workspace,
			ICommandHandler<CloseFileCommand<PlasmaTechRepository>> closeHandler,
			IEnumerable<IMenuEntry> techEditorMenuEntries 
		)
			: base(commonServices, workspace, closeHandler)
		{
			Title = Translator.Translate("Plasma Tech Editor");
			techEditorMenuEntries_ = techEditorMenuEntries;

		}

		public void AppendMenuEntries(WorkspaceMenuScope menuScope)
		{
			if (techEditorMenuEntries_ != null)
			{
				menuScope.MainMenu.AppendMenuEntries(techEditorMenuEntries_);
			}
		}

		public void RemoveMenuEntries(WorkspaceMenuScope menuScope)
		{
			if (techEditorMenuEntries_ != null)
			{
				menuScope.MainMenu.RemoveMenuEntries(techEditorMenuEntries_);
			}
		}
	}
}
