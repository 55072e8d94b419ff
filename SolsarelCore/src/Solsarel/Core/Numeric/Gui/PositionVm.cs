/*
 * Builds one titled text-box view model per axis, each given the same scheduler provider and
 * translator as the position view model itself. All boxes are created once in the constructor and
 * exposed as read-only properties.
 */
using Solsarel.Core.Gui;
using Solsarel.Core.Reactive;
using Solsarel.Core.Translation;

namespace Solsarel.Core.Numeric.Gui
{
    /// <summary>
    /// The axis text boxes of a position: X, Y, Z, W in linear units and A, B, C in angular
    /// units.
    /// </summary>
    public class PositionVm : VmBase
    {
        public PositionVm(ISchedulerProvider schedulerProvider, ITranslationProvider translator)
            : base(schedulerProvider, translator)
        {
            // Seven boxes are made, in the order X Y Z A B C W; a Position's U and V axes have no
            // box here.
            XVm = new TitledDoubleTextBoxVm("X", schedulerProvider, translator);
            YVm = new TitledDoubleTextBoxVm("Y", schedulerProvider, translator);
            ZVm = new TitledDoubleTextBoxVm("Z", schedulerProvider, translator);
            AVm = new TitledDoubleTextBoxVm("A", schedulerProvider, translator);
            BVm = new TitledDoubleTextBoxVm("B", schedulerProvider, translator);
            CVm = new TitledDoubleTextBoxVm("C", schedulerProvider, translator);
            WVm = new TitledDoubleTextBoxVm("W", schedulerProvider, translator);
        }

        public TitledDoubleTextBoxVm XVm { get; }

        public TitledDoubleTextBoxVm YVm { get; }

        public TitledDoubleTextBoxVm ZVm { get; }

        public TitledDoubleTextBoxVm AVm { get; }

        public TitledDoubleTextBoxVm BVm { get; }

        public TitledDoubleTextBoxVm CVm { get; }

        public TitledDoubleTextBoxVm WVm { get; }
    }
}
