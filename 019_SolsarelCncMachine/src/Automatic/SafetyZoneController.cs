/*
 * Holds a scheduler provider and a position provider that the constructor requires. The class
 * exposes no public members beyond what ReactiveObject provides.
 */
using System;
using System.Collections.Generic;
using Solsarel.Cnc.Machine.Io;
using Solsarel.Cnc.Machine.Pose;
using Solsarel.Core.Reactive;
using ReactiveUI;

namespace Solsarel.Cnc.Machine.Automatic
{
    public class SafetyZoneController : ReactiveObject
    {
        private readonly ISchedulerProvider schedulerProvider_;
        private readonly IPositionProvider positionProvider_;
        private readonly List<IMachineInput<bool>> safetyZoneInputs_;

        public SafetyZoneController(ISchedulerProvider schedulerProvider, IPositionProvider positionProvider)
        {
            // Both dependencies must be non-null; a null throws ArgumentNullException before any
            // field is kept.
            schedulerProvider_ = schedulerProvider ?? throw new ArgumentNullException(nameof(schedulerProvider));
            positionProvider_ = positionProvider ?? throw new ArgumentNullException(nameof(positionProvider));
        }
    }
}
