/*
 * Parameterless message that asks RemoteFlashHandler to run its flash preparation.
 */
using ControlUpdateTool.Control;
using Solsarel.Core.Command;

namespace ControlUpdateTool.Flash
{
    public class PrepareFlashCommand
    {
        public PrepareFlashCommand()
        {
        }
    }
}
