/*
 * Builds the per-axis jog controllers once at construction and then drives them from reactive
 * streams. One stream carries the chosen increment. Another combines jog block, task state, task
 * mode, homed axes and command readiness to set each axis's enable state. All subscriptions go
 * into one CompositeDisposable, and Dispose tears them down before disposing the axes. Axes are
 * never added or removed after construction, so every subscription iterates the same set.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Reactive.Disposables;
using System.Reactive.Linq;
using Bellefen.Core;
using Bellefen.Service;
using DynamicData;
using ReactiveUI;
using Solsarel.Cnc.Configuration;
using Solsarel.Cnc.Machine.Homing;
using Solsarel.Cnc.Machine.Io;
using Solsarel.Core.Reactive;
using AxisPresenceFlags = Solsarel.Cnc.Machine.Pose.AxisPresenceFlags;

namespace Solsarel.Cnc.Machine.Jogging
{
    /// <summary>
    /// Holds one AxisJogController per configured (not faked) axis and keeps them enabled while
    /// the machine is on and jogging is not blocked, passes them the task mode and the homed axes,
    /// and sets their increment from MachineJogIncrement (negative is continuous jogging). The
    /// shared jog activity status follows whether any axis is jogging.
    /// </summary>
    public class JogController : ReactiveObject, IDisposable
    {
        private readonly SourceList<AxisJogController> axes_ = new SourceList<AxisJogController>();
        private readonly CompositeDisposable cleanup_ = new CompositeDisposable();
        private readonly ICommandService command_;
        /// <summary>
        /// Starts at -1, so a new controller jogs continuously until an increment is chosen.
        /// </summary>
        private double machineJogIncrement_ = -1.0;
        private bool disposed_;

        public IObservableList<AxisJogController> Axes { get; }

        /// <summary>
        /// The distance of one incremental jog; -1 selects continuous jogging.
        /// </summary>
        public double MachineJogIncrement
        {
            get => machineJogIncrement_;
            set => this.RaiseAndSetIfChanged(ref machineJogIncrement_, value);
        }

        public JogController(
            ISchedulerProvider schedulerProvider,
            IEnumerable<MachineAxisConfig> axes,
            StatusService status,
            IHomingStatusProvider homingStatus,
            IMachineInput<bool> jogBlock,
            ICommandService command,
            JogActivityStatus jogActivity = null)
        {
            if (schedulerProvider == null) throw new ArgumentNullException(nameof(schedulerProvider));
            if (axes == null) throw new ArgumentNullException(nameof(axes));
            // Only the task status topic of the status service is used; a null service throws for
            // the status parameter.
            var task = status?.TaskStatusTopic ?? throw new ArgumentNullException(nameof(status));
            if (homingStatus == null) throw new ArgumentNullException(nameof(homingStatus));
            if (jogBlock == null) throw new ArgumentNullException(nameof(jogBlock));
            if (command == null) throw new ArgumentNullException(nameof(command));

            // Faked axes get no controller, so they neither jog nor appear in Axes.
            foreach (var axis in axes.Where(a => !a.AxisIsFaked))
            {
                axes_.Add(new AxisJogController(schedulerProvider, axis, command));
            }
            Axes = axes_.AsObservableList();

            // WhenAnyValue emits the current value on subscription, so every axis receives -1 at
            // once, and each later change is pushed to all of them.
            this.WhenAnyValue(x => x.MachineJogIncrement)
                .ObserveOn(schedulerProvider.Immediate)
                .Subscribe(increment =>
                {
                    foreach (var axis in axes_.Items)
                    {
                        axis.JogIncrementMagnitude = increment;
                    }
                })
                .DisposeWith(cleanup_);

            // StartWith supplies the current task state and mode at once. CombineLatest below
            // emits nothing until every source has produced a value.
            var taskOn = Observable.FromEventPattern(h => task.TaskStateChanged += h, h => task.TaskStateChanged -= h)
                .Select(_ => task.TaskState == TaskState.On)
                .StartWith(task.TaskState == TaskState.On);
            var taskMode = Observable.FromEventPattern(h => task.TaskModeChanged += h, h => task.TaskModeChanged -= h)
                .Select(_ => task.TaskMode)
                .StartWith(task.TaskMode);
            command_ = command;
            var commandReady = this.WhenAnyValue(x => x.command_.Ready);

            // The homed mask starts as None so the combination need not wait for the first homing
            // report; until that report arrives, axes see no axis homed. Axes are enabled only
            // when jogging is not blocked and the task is on, and the mode and homed mask are
            // passed on. The ready value is not part of the result, so a change in readiness only
            // makes every axis receive the current state again.
            Observable.CombineLatest(
                    jogBlock.ValueObs.StartWith(jogBlock.Value),
                    taskOn,
                    taskMode,
                    homingStatus.HomedAxesMask.StartWith(AxisPresenceFlags.None),
                    commandReady,
                    (blocked, on, mode, homed, ready) => (enable: !blocked && on, mode, homed))
                .ObserveOn(schedulerProvider.Immediate)
                .Subscribe(x =>
                {
                    foreach (var axis in axes_.Items)
                    {
                        axis.UpdateEnable(x.enable, x.mode, x.homed, "JogController");
                    }
                })
                .DisposeWith(cleanup_);

            if (jogActivity != null)
            {
                // Any axis not Idle marks jogging as active; DistinctUntilChanged stops the shared
                // status from being set again to the same value.
                axes_.Items
                    .Select(a => a.JogStateObs)
                    .CombineLatest(states => states.Any(s => s != AxisJogState.Idle))
                    .DistinctUntilChanged()
                    .ObserveOn(schedulerProvider.Immediate)
                    .Subscribe(active => jogActivity.AnyJogActive = active)
                    .DisposeWith(cleanup_);
            }
        }

        /// <summary>
        /// Stops every axis that is jogging.
        /// </summary>
        public void AbortAllJogging()
        {
            foreach (var axis in axes_.Items)
            {
                axis.AbortJog();
            }
        }

        public void Dispose()
        {
            if (disposed_)
            {
                return;
            }

            // Set before cleanup so that a repeated Dispose returns at once.
            disposed_ = true;
            cleanup_.Dispose();
            foreach (var axis in axes_.Items)
            {
                axis.Dispose();
            }
            axes_.Dispose();
        }
    }
}
