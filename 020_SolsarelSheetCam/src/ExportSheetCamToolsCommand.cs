/*
 * Empty command message; handing it to its handler starts the SheetCam tool export.
 */
namespace Solsarel.SheetCam
{
	public class ExportSheetCamToolsCommand
	{
	}
}
