using System.ComponentModel;
using Solsarel.Core.Command;
using Solsarel.Core.Units;
using Solsarel.Cnc.Machine.Io;

namespace Solsarel.Cnc.Machine.Tooling
{
    /// <summary>
    /// Values use InterpLinearUnit, so feed rate follows the interpreter's linear unit.
    /// </summary>
    public interface IToolStatusController : INotifyPropertyChanged
    {
        UnitDetail InterpLinearUnit { get; }


        int ActiveToolNumber { get; }


        int NextToolNumber { get; }


        double FeedRate { get; }


        double SpindleSpeed { get; }
    }
}
