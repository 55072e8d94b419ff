/*
 * Sends a one-time pair of MDI commands the first time the machine is both fully homed and able to
 * accept MDI. The constructor subscribes to the combined homing and MDI-enabled streams on the
 * dispatcher scheduler. When both are true, it runs the default interpreter code, then a fixed
 * second command, and then disposes itself, which ends the subscription. Disposing earlier means
 * neither command is sent.
 */
using System;
using System.Reactive.Linq;
using System.Reactive.Disposables;
using ReactiveUI;
using Solsarel.Cnc.Machine.Mdi;
using Solsarel.Core.Command;
using Solsarel.Core.Reactive;
using Solsarel.Cnc.Machine.Homing;

namespace Solsarel.Cnc.Machine.Attachments
{
    public class PrimaryAttachmentHandler : ReactiveObject, IDisposable
    {
        private bool disposed_;

        /// <summary>
        /// Cleared on the first ready value so the pair of commands is sent at most once,
        /// independent of the disposal that follows.
        /// </summary>
        private bool shouldChange_ = true;

        private readonly CompositeDisposable cleanup_;

        private readonly ISchedulerProvider schedulerProvider_;

        private readonly IHomingStatusProvider homingStatusProvider_;

        private readonly ICommandHandler<MachineMdiCommand> mdiHandler_;

        private readonly string defaultInterpCode_;
            
        public PrimaryAttachmentHandler(ISchedulerProvider schedulerProvider, IHomingStatusProvider homingStatusProvider, ICommandHandler<MachineMdiCommand> mdiHandler, string defaultInterpCode)
        {
            schedulerProvider_ = schedulerProvider ?? throw new ArgumentNullException(nameof(schedulerProvider));
            homingStatusProvider_ = homingStatusProvider ?? throw new ArgumentNullException(nameof(homingStatusProvider));
            mdiHandler_ = mdiHandler ?? throw new ArgumentNullException(nameof(mdiHandler));
            defaultInterpCode_ = defaultInterpCode ?? throw new ArgumentNullException(nameof(defaultInterpCode));

            cleanup_ = new CompositeDisposable();
            // CombineLatest emits only after both streams have produced a value, so nothing
            // happens until homing state and MDI state are both known.
            homingStatusProvider_.AllAxesHomedObs
                .CombineLatest(mdiHandler_.EnabledObs, (homed, mdi) => homed && mdi)
                .ObserveOn(schedulerProvider_.Dispatcher)
                .Subscribe(ready =>
                {
                    if (ready)
                    {
                        if (shouldChange_)
                        {
                            shouldChange_ = false;
                            mdiHandler_.Execute(new MachineMdiCommand(defaultInterpCode_, 2 * 60 * 1000, true, true));
                            mdiHandler_.Execute(new MachineMdiCommand("M106 P0", 2 * 60 * 1000, true, true));
                            // Disposing from inside the callback ends this subscription, so later
                            // readiness changes are ignored.
                            Dispose();
                        }
                    }
                }).DisposeWith(cleanup_);
        }

        public void Dispose()
        {
            Dispose(true);
            GC.SuppressFinalize(this);
        }

        protected virtual void Dispose(bool disposing)
        {
            if (!disposed_)
            {
                if (disposing)
                {
                    cleanup_.Dispose();
                }
                disposed_ = true;
            }
        }
    }
}
