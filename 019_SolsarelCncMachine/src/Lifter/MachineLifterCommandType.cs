using System.Diagnostics.CodeAnalysis;
using System.Reactive.Linq;
using Solsarel.Cnc.Configuration;
using Solsarel.Cnc.Machine.Io;
using Solsarel.Cnc.Machine.Pose;
using Solsarel.Core;
using Solsarel.Core.Command;
using Solsarel.Core.Units;
using Newtonsoft.Json;
using Serilog;

namespace Solsarel.Cnc.Machine.Lifter
{
    /// <summary>
    /// ClearOverride, ForceOverride and SetConfigValue are the kinds of lifter command.
    /// </summary>
    public enum MachineLifterCommandType { ClearOverride, ForceOverride, SetConfigValue }
}
