/*
 * Immutable jog request that carries its sender, a direction, a velocity and an optional stop flag
 * that defaults to false; the constructor rejects a null sender.
 */
namespace Solsarel.Cnc.Machine.Jogging
{
    public class MachineAxisJogCommand
    {
        public object Sender { get; }
        public bool JogPositive { get; }
        public double Velocity { get; }
        public bool Stop { get; }

        public MachineAxisJogCommand(
            object sender,
            bool jogPositive,
            double velocity,
            bool stop = false)
        {
            Sender = sender ?? throw new System.ArgumentNullException(nameof(sender));
            JogPositive = jogPositive;
            Velocity = velocity;
            Stop = stop;
        }
    }
}
