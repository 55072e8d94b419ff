/*
 * Defines a HAL component exposing one input bit pin as a time-limited laser enable, plus a
 * handler that changes that time limit.
 */
using Bellefen.Core;
using Solsarel.Core.Command;
using Solsarel.Cnc.Machine.Io;
using System;
using System.Reactive.Linq;

namespace Solsarel.Cnc.Machine.Indication
{
    public class LaserIndicatorHalComponent : HalComponent, ICommandHandler<SetLaserTimeoutCommand>
    {
        
        public ITimeLimitedMachineOutput<bool> LaserEnable { get; private set; }

        public bool Enabled => true;

        /// <summary>
        /// Always enabled: emits true once, then completes.
        /// </summary>
        public IObservable<bool> EnabledObs => Observable.Return(true);

        public LaserIndicatorHalComponent()
            : base("gui-laser")
        {
            var enable = new HalPin("enable", HalValueType.Bit, HalPinDirection.Input);
            // The pin is both wrapped and registered with AddHalPin; 60 is only the starting
            // limit, which Execute can replace.
            LaserEnable = new HalTimeLimitedBitOutput(enable, 60);

            AddHalPin(enable);
        }

        public void Execute(SetLaserTimeoutCommand command)
        {
            // A null command is ignored and keeps the current limit.
            if (command == null)
            {
                return;
            }

            LaserEnable.TimeoutSeconds = command.Timeout;
        }
    }

    public class SetLaserTimeoutCommand
    {
        public double Timeout { get; }

        public SetLaserTimeoutCommand(double timeout)
        {
            Timeout = timeout;
        }
    }
}
