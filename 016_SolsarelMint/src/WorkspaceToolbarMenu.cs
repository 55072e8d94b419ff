/*
 * Toolbar menu entry for choosing a workspace, holding the tab manager view model it is given,
 * with a fixed title and tooltip and a title width of 175. The paired view model exposes that same
 * manager for binding.
 */
using Solsarel.Core.Gui;
using Solsarel.Core.Gui.Tabs;
using Solsarel.Core.Menus;
using Solsarel.Core.Reactive;
using Solsarel.Core.Translation;
using ReactiveUI;
using System;

namespace Solsarel.Mint;

public class WorkspaceToolbarMenuEntry : 
	ReactiveObject,
	IMenuEntry
{
	public WorkspaceToolbarMenuEntry(
		TabManagerVm workspaceManager)
	{
		// The tab manager is required, and a null value throws at construction.
		WorkspaceManager = workspaceManager ?? throw new ArgumentNullException(nameof(workspaceManager));
	}

	public TabManagerVm WorkspaceManager { get; }

	public bool Enabled => true;
	public string Title => "Workspace";
	public string Tooltip => "Select workspace";
	public string TooltipDetails => "";
	public string IconKey => "";
	public double TitleMinWidth => 175;
}

public class WorkspaceToolbarMenuEntryVm :
	MenuEntryVmBase
{ 
	private readonly WorkspaceToolbarMenuEntry entry_;

	public WorkspaceToolbarMenuEntryVm(
		ISchedulerProvider schedulerProvider,
		ITranslationProvider translator,
		WorkspaceToolbarMenuEntry entry) : base(schedulerProvider, translator, entry)
	{
		entry_ = entry ?? throw new ArgumentNullException(nameof(entry));
	}

	/// <summary>
	/// Pass-through, so views bound to this view model reach the same tab manager instance as the
	/// entry.
	/// </summary>
	public TabManagerVm WorkspaceManager => entry_.WorkspaceManager;

}
