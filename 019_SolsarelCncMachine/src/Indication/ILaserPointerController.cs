using System.ComponentModel;
using Solsarel.Cnc.Machine.Io;
using Solsarel.Core.Units;

namespace Solsarel.Cnc.Machine.Indication
{
    /// <summary>
    /// Offsets are in LinearUnit and are set in X and Y only.
    /// </summary>
    public interface ILaserPointerController : INotifyPropertyChanged
    {

        int ToolIndex { get; }


        int AttachmentNumber { get; }


        UnitDetail LinearUnit { get; }

        double XOffset { get; }

        double YOffset { get; }

        IMachineOutput<bool> LaserEnableOutputPin { get; }

        void SetOffset(double x, double y);

        /// <summary>
        /// Takes the pointer offset from the position in the current work coordinates.
        /// </summary>
        void MeasureOffsetInCurrentWork();

        bool IsActiveAttachment { get; }
    }
}
