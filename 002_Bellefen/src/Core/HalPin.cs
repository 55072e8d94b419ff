using System;
using Bellefen.Service;
using Pb = Bellefen.ProtocolBuffers;

namespace Bellefen.Core
{
    /// <summary>
    /// One pin of a HAL remote component. An output pin is driven from here: setting its value
    /// raises ValueChanged, which the HAL service sends on. An input (or IO) pin takes the values
    /// the controller reports. The handle is uint.MaxValue until the controller has named one.
    /// </summary>
    public class HalPin
    {
        private bool bit_;
        private double float_;
        private int s32_;
        private uint u32_;

        public HalPin(string name, HalValueType type, HalPinDirection direction = HalPinDirection.In)
        {
            Name = name ?? throw new ArgumentNullException(nameof(name));
            Type = type;
            Direction = direction;
        }

        public event EventHandler ValueChanged;

        public string Name { get; }
        public HalValueType Type { get; }
        public HalPinDirection Direction { get; }
        public uint Handle { get; internal set; } = uint.MaxValue;

        /// <summary>
        /// Name of the component the pin was added to; null before.
        /// </summary>
        public string ComponentName { get; internal set; }

        /// <summary>
        /// The HAL name, "component.pin".
        /// </summary>
        public string HalName => ComponentName == null ? Name : ComponentName + "." + Name;

        public string FullyQualifiedName => HalName;

        public bool Bit { get => bit_; set => Set(ref bit_, value); }
        public double Float { get => float_; set => Set(ref float_, value); }
        public int S32 { get => s32_; set => Set(ref s32_, value); }
        public uint U32 { get => u32_; set => Set(ref u32_, value); }

        private void Set<T>(ref T field, T value)
        {
            if (Equals(field, value))
                return;
            field = value;
            ValueChanged?.Invoke(this, EventArgs.Empty);
        }

        /// <summary>
        /// Takes the handle the controller reports and, for input and IO pins, the value; the
        /// value of an output pin stays the one set here.
        /// </summary>
        internal void UpdateFromPb(Pb.Pin pb)
        {
            if (pb.ShouldSerializeHandle())
                Handle = pb.Handle;
            if (Direction == HalPinDirection.Out)
                return;
            if (pb.ShouldSerializeHalbit()) Bit = pb.Halbit;
            if (pb.ShouldSerializeHalfloat()) Float = pb.Halfloat;
            if (pb.ShouldSerializeHals32()) S32 = pb.Hals32;
            if (pb.ShouldSerializeHalu32()) U32 = pb.Halu32;
        }

        /// <summary>
        /// Whether the controller's value is the one set here; a message without a value of the
        /// pin's type does not confirm it.
        /// </summary>
        internal bool ValidatePinValue(Pb.Pin pb)
        {
            switch (Type)
            {
                case HalValueType.Bit: return pb.ShouldSerializeHalbit() && pb.Halbit == Bit;
                case HalValueType.S32: return pb.ShouldSerializeHals32() && pb.Hals32 == S32;
                case HalValueType.U32: return pb.ShouldSerializeHalu32() && pb.Halu32 == U32;
                default: return pb.ShouldSerializeHalfloat() && pb.Halfloat == Float;
            }
        }

        /// <summary>
        /// The set-pin message for the current value, addressed by handle.
        /// </summary>
        internal Pb.Pin GetPbOutputPinUpdate()
        {
            var pb = new Pb.Pin { Handle = Handle, Type = Type.MapToPbEnum() };
            SetPbValue(pb);
            return pb;
        }

        /// <summary>
        /// The pin as declared in a bind: HAL name, type, direction and current value.
        /// </summary>
        internal Pb.Pin GetPbBindPin()
        {
            var pb = new Pb.Pin { Name = HalName, Type = Type.MapToPbEnum(), Dir = Direction.MapToPbEnum() };
            SetPbValue(pb);
            return pb;
        }

        private void SetPbValue(Pb.Pin pb)
        {
            switch (Type)
            {
                case HalValueType.Bit: pb.Halbit = Bit; break;
                case HalValueType.S32: pb.Hals32 = S32; break;
                case HalValueType.U32: pb.Halu32 = U32; break;
                default: pb.Halfloat = Float; break;
            }
        }
    }
}
