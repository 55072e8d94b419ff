/*
 * Holds one axis's fixed homing identity and two mutable values, CanHome and State. Both raise
 * property-change notifications only when the value actually changes, so observers see each
 * transition once. SyncState collapses a pair of homed and homing flags into State.
 */
using ReactiveUI;
using System;
using System.Reactive;
using System.Reactive.Subjects;
using System.Reactive.Linq;
using Solsarel.Core.Reactive;
using Solsarel.Cnc.Configuration;
using Solsarel.Core;
using System.Reactive.Disposables;

namespace Solsarel.Cnc.Machine.Homing
{
    public class AxisHomingStatus : ReactiveObject
    {
        bool canHome_;
        HomingState state_;

        public string Coordinate { get; }
        public int Index { get; }
        public int HomingSequence { get; }
        public bool IsFaked { get; }
        public bool CanHome { get => canHome_; set => this.RaiseAndSetIfChanged(ref canHome_, value); }
        public HomingState State { get => state_; set => this.RaiseAndSetIfChanged(ref state_, value); }

        public AxisHomingStatus(string coordinate, int index, int homingSequence, bool isFaked = false)
        {
            Coordinate = coordinate;
            Index = index;
            HomingSequence = homingSequence;
            IsFaked = isFaked;
        }

        /// <summary>
        /// Homing takes precedence: homed true with homing true still yields Homing, so Homed
        /// appears only after homing ends, and both false gives Unhomed.
        /// </summary>
        public void SyncState(bool homed, bool homing)
        {
            if (homing)
            {
                State = HomingState.Homing;
            }
            else if (homed)
            {
                State = HomingState.Homed;
            }
            else
            {
                State = HomingState.Unhomed;
            }
        }
    }
}
