/*
 * Carries machine orientation, unit formats, valid axes and the current tool into each
 * post-processor hook. ConfigureAxesFromMachineConfig derives the two machine vectors from axis
 * letters in the machine configuration.
 */
using Solsarel.Cnc.Configuration;
using Solsarel.Core;
using Solsarel.Core.Units;

namespace Solsarel.Cnc.Cam.PostProcessor;

public class PostContext
{
    public PostConstants.AxisMask ValidAxisMask { get; set; }

    /// <summary>
    /// A few post processors require this info in their script.
    /// </summary>
    public bool MachineRotaryIsInverted { get; set; }

    public Vector3 MachineUpVector { get; set; }
    public Vector3 MachineRotaryAxis { get; set; }

    public Matrix3 MachineTransformation { get; set; }

    public UnitDetail LinearUnit { get; set; }
    public ValueFormat LinearFormat { get; set; }

    public UnitDetail AngularUnit { get; set; }
    public ValueFormat AngularFormat { get; set; }

    public Vector3 PartRotaryAxis { get; set; }
    public Vector3 PartUp { get; set; }

    public ToolType CurrentTool { get; set; }

    /// <summary>
    /// Letters are matched with CompareLowerNoWhitespace. An up axis other than Z or Y falls back
    /// to X, and a rotary letter other than A or B falls back to Z.
    /// </summary>
    public void ConfigureAxesFromMachineConfig(MachineAxisConfig rotaryAxis, MachineAxisConfig machineUpAxis)
    {
        if (machineUpAxis.Coordinate.Value.CompareLowerNoWhitespace("Z"))
        {
            MachineUpVector = Vector3.UnitZ;
        }
        else if (machineUpAxis.Coordinate.Value.CompareLowerNoWhitespace("Y"))
        {
            MachineUpVector = Vector3.UnitY;
        }
        else
        {
            MachineUpVector = Vector3.UnitX;
        }

        // A, B and C rotate about X, Y and Z, so A maps to UnitX and B maps to UnitY.
        if (rotaryAxis.Coordinate.Value.CompareLowerNoWhitespace("A"))
        {
            MachineRotaryAxis = Vector3.UnitX;
        }
        else if (rotaryAxis.Coordinate.Value.CompareLowerNoWhitespace("B"))
        {
            MachineRotaryAxis = Vector3.UnitY;
        }
        else
        {
            MachineRotaryAxis = Vector3.UnitZ;
        }
    }
}
