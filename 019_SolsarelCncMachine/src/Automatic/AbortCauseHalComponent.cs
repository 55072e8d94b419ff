/*
 * Declares the HAL component "gui-cause", which carries the abort-cause latch handshake. It has
 * two outputs the GUI writes (arm, ack) and six inputs it reads (armed, active, pending, seq,
 * acked, attention), each wrapped in a typed machine input or output.
 */
using Solsarel.Cnc.Machine.Io;
using Bellefen.Core;

namespace Solsarel.Cnc.Machine.Automatic
{
  public sealed class AbortCauseHalComponent : HalComponent
  {
    public IMachineOutput<bool> Arm { get; }
    public IMachineOutput<uint> Ack { get; }
    public IMachineInput<bool> Armed { get; }
    public IMachineInput<uint> Active { get; }
    public IMachineInput<uint> Pending { get; }
    public IMachineInput<uint> Seq { get; }
    public IMachineInput<uint> Acked { get; }
    public IMachineInput<bool> Attention { get; }

    public AbortCauseHalComponent() : base("gui-cause", true, null)
    {
      Arm = new HalBitOutput(AddPin("arm", HalValueType.Bit, HalPinDirection.GuiToHalui));
      Ack = new HalUInt32Output(AddPin("ack", HalValueType.U32, HalPinDirection.GuiToHalui));
      Armed = new HalBitInput(AddPin("armed", HalValueType.Bit, HalPinDirection.HaluiToGui), false);
      Active = new HalUInt32Input(AddPin("active", HalValueType.U32, HalPinDirection.HaluiToGui));
      Pending = new HalUInt32Input(AddPin("pending", HalValueType.U32, HalPinDirection.HaluiToGui));
      Seq = new HalUInt32Input(AddPin("seq", HalValueType.U32, HalPinDirection.HaluiToGui));
      Acked = new HalUInt32Input(AddPin("acked", HalValueType.U32, HalPinDirection.HaluiToGui));
      Attention = new HalBitInput(AddPin("attention", HalValueType.Bit, HalPinDirection.HaluiToGui), false);
    }

    /// <summary>
    /// Each pin is registered with the base component before it is wrapped, so every exposed
    /// property is backed by a pin this component owns.
    /// </summary>
    private HalPin AddPin(string name, HalValueType type, HalPinDirection direction)
    {
      var pin = new HalPin(name, type, direction);
      AddHalPin(pin);
      return pin;
    }
  }
}
