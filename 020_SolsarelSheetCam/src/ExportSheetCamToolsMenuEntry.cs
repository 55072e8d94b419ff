/*
 * Menu item that sends a new ExportSheetCamToolsCommand to the injected handler when chosen. Its
 * title, tooltip and icon key are fixed in the constructor.
 */
using Solsarel.Core.Command;
using Solsarel.Core.Menus;
using Solsarel.Core.Reactive;
using Solsarel.Tech.Plasma;

namespace Solsarel.SheetCam
{
	public class ExportSheetCamToolsMenuEntry: MenuCommandBase<ExportSheetCamToolsCommand>
	{
		public override void Execute()
		{
			CommandHandler.Execute(new ExportSheetCamToolsCommand());
		}

		public ExportSheetCamToolsMenuEntry(ICommandHandler<ExportSheetCamToolsCommand> commandHandler): base(commandHandler)
		{
			Title = "Export SheetCam Tool Files";
			IconKey = "TableArrowRight";
			Tooltip = "Export SheetCam Tool Files";
		}
	}
}
