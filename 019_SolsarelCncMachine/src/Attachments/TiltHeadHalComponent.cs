using Solsarel.Cnc.Machine.Io;
using Bellefen.Core;

namespace Solsarel.Cnc.Machine.Attachments
{
    /// <summary>
    /// HAL component "gui-tilt", declared by the machine's HAL configuration on tilt-head machines:
    /// float outputs carrying the tilt-head geometry that the tilt kinematics read (joint 2 offsets
    /// and twist, the tool position) and the default W cut position.
    /// </summary>
    public class TiltHeadHalComponent : HalComponent
    {
        public const string ComponentName = "gui-tilt";

        public IMachineOutput<double> Joint2SOffset { get; private set; }
        public IMachineOutput<double> Joint2AOffset { get; private set; }
        public IMachineOutput<double> Joint2Alpha { get; private set; }
        public IMachineOutput<double> ToolPositionX { get; private set; }
        public IMachineOutput<double> ToolPositionY { get; private set; }
        public IMachineOutput<double> ToolPositionZ { get; private set; }
        public IMachineOutput<double> WPlasmaCutPosition { get; private set; }

        public TiltHeadHalComponent() : base(ComponentName)
        {
            Joint2SOffset = AddFloatOutput("joint2-s-off");
            Joint2AOffset = AddFloatOutput("joint2-a-off");
            Joint2Alpha = AddFloatOutput("joint2-alpha");
            ToolPositionX = AddFloatOutput("toolx");
            ToolPositionY = AddFloatOutput("tooly");
            ToolPositionZ = AddFloatOutput("toolz");
            WPlasmaCutPosition = AddFloatOutput("w-cut-pos");
        }

        private IMachineOutput<double> AddFloatOutput(string name)
        {
            var pin = new HalPin(name, HalValueType.Float, HalPinDirection.Out);
            AddHalPin(pin);
            return new HalFloatOutput(pin);
        }
    }
}
