/*
 * A menu entry showing the "Gear" icon; executing it sends a GetPlasmaTechSelectionCommand, built
 * with both arguments null, to the injected handler.
 */
using Solsarel.Core.Command;
using Solsarel.Core.Menus;
using Solsarel.Tech.Plasma.Gui.Selection;

namespace Solsarel.Tech.Plasma.Gui
{
	public class MultiPlasmaTechAssignmentMenuEntry : MenuCommandBase<GetPlasmaTechSelectionCommand>
	{
		public override void Execute()
		{
			CommandHandler.Execute(new GetPlasmaTechSelectionCommand(null, null));
		}

		public MultiPlasmaTechAssignmentMenuEntry(ICommandHandler<GetPlasmaTechSelectionCommand> commandHandler)
			: base(commandHandler)
		{
			IconKey = "Gear";
		}
	}
}
