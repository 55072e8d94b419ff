using System.Collections.Generic;
using System.Linq;

namespace Solsarel.Cnc.Machine.Automatic
{
    /// <summary>
    /// The controller paths of the program an automatic run starts: its main file and the
    /// subroutine files it calls.
    /// </summary>
    public sealed class TpShadowRunContext
    {
        public TpShadowRunContext(string controllerNcPath, IEnumerable<string> controllerSubroutinePaths)
        {
            ControllerNcPath = controllerNcPath;
            ControllerSubroutinePaths = controllerSubroutinePaths?.Where(p => !string.IsNullOrWhiteSpace(p)).ToList()
                ?? new List<string>();
        }

        public string ControllerNcPath { get; }

        public IReadOnlyList<string> ControllerSubroutinePaths { get; }
    }
}
