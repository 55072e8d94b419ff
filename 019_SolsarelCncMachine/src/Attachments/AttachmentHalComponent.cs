/*
 * Declares a HAL component named gui-att with six floating-point output pins. They carry the
 * selected attachment's feed rate, plunge feed rate, rapid height, operational height and on and
 * off dwells. Each pin is wrapped in an IMachineOutput<double>, so callers write values through
 * the wrapper instead of the pin.
 */
using Solsarel.Cnc.Machine.Io;
using Bellefen.Core;

namespace Solsarel.Cnc.Machine.Attachments
{
    public class AttachmentHalComponent : HalComponent
    {

        /// <summary>
        /// Each of these is set once in the constructor and never reassigned.
        /// </summary>
        public IMachineOutput<double> FeedRate { get; private set; }
        public IMachineOutput<double> PlungeFeedRate { get; private set; }
        public IMachineOutput<double> RapidHeight { get; private set; }
        public IMachineOutput<double> OpHeight { get; private set; }
        public IMachineOutput<double> OnDwell { get; private set; }
        public IMachineOutput<double> OffDwell { get; private set; }

        public AttachmentHalComponent() : base("gui-att", true)
        {

            // Each pin follows the same three steps: create the OUT pin, wrap it for the public
            // property, and register it with the component. A pin that was not registered would
            // not be part of the component.
            var feed = new HalPin("att-feed", HalValueType.FLOATING_POINT, HalPinDirection.OUT);
            FeedRate = new HalFloatOutput(feed);
            AddHalPin(feed);

            var plungeFeed = new HalPin("att-pfeed", HalValueType.FLOATING_POINT, HalPinDirection.OUT);
            PlungeFeedRate = new HalFloatOutput(plungeFeed);
            AddHalPin(plungeFeed);

            var rapidHeight = new HalPin("att-raph", HalValueType.FLOATING_POINT, HalPinDirection.OUT);
            RapidHeight = new HalFloatOutput(rapidHeight);
            AddHalPin(rapidHeight);

            var opHeight = new HalPin("att-oph", HalValueType.FLOATING_POINT, HalPinDirection.OUT);
            OpHeight = new HalFloatOutput(opHeight);
            AddHalPin(opHeight);

            var onDwell = new HalPin("att-on-dwell", HalValueType.FLOATING_POINT, HalPinDirection.OUT);
            OnDwell = new HalFloatOutput(onDwell);
            AddHalPin(onDwell);

            var offDwell = new HalPin("att-off-dwell", HalValueType.FLOATING_POINT, HalPinDirection.OUT);
            OffDwell = new HalFloatOutput(offDwell);
            AddHalPin(offDwell);
        }

    }
}
