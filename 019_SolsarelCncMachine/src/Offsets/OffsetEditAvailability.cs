/*
 * Turns the interpreter and task status topics into a boolean stream that is true only while the
 * interpreter is Idle and task execution is Done, recomputed whenever either topic raises its
 * change event.
 */
using System;
using System.Reactive.Linq;
using Bellefen.Core;

namespace Solsarel.Cnc.Machine.Offsets
{
    /// <summary>
    /// Editing of origins/tool offsets is only allowed when the interpreter is
    /// idle and task execution is done.
    /// </summary>
    public static class OffsetEditAvailability
    {
        public static IObservable<bool> Observe(
            TaskStatusTopic task,
            InterpStatusTopic interp)
        {
            // Defer makes each subscriber attach its own event handlers and read the current
            // states when it subscribes, not when Observe is called.
            return Observable
                .Defer(() =>
                {
                    var stateChanges = Observable.Merge(
                        Observable.FromEventPattern(
                            h => interp.StateChanged += h,
                            h => interp.StateChanged -= h),
                        Observable.FromEventPattern(
                            h => task.ExecStateChanged += h,
                            h => task.ExecStateChanged -= h));

                    // StartWith sends the current answer at once, so subscribers need not wait for
                    // an event; DistinctUntilChanged drops repeats, so two events that both leave
                    // the result false yield one false.
                    return stateChanges
                        .Select(_ => CanEdit(interp.State, task.ExecState))
                        .StartWith(CanEdit(interp.State, task.ExecState))
                        .DistinctUntilChanged();
                });
        }

        internal static bool CanEdit(InterpState interp, TaskExecState task)
        {
            return interp == InterpState.Idle && task == TaskExecState.Done;
        }
    }
}
