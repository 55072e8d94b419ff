/*
 * Builds the runtime page for one drill station: a fixed list of five read-only status rows, plus
 * up to two actuator rows for the lift and cover channels. An actuator row exists only when the
 * override controller can supply a binding for the channel named after the drill number. The same
 * controller serves both as that lookup and as the command handler of the actuator rows. Every
 * child row is added to cleanup_ as it is created, so disposing the page disposes all of them.
 * Rows are fixed at construction and never added or removed later.
 */
namespace Solsarel.Cnc.Machine.Attachments.Gui;

using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Linq;
using System.Reactive.Disposables;
using Solsarel.Cnc.Machine.Io;
using Solsarel.Core.Reactive;
using ReactiveUI;

/// <summary>
/// Runtime status page for one drill station.
/// </summary>
public class DrillStationControlVm : ReactiveObject, IDisposable
{
    private readonly CompositeDisposable cleanup_ = new CompositeDisposable();
    private bool disposed_;

    public DrillStationControlVm(
        ISchedulerProvider schedulerProvider,
        DrillStationBinding drill,
        IDeviceOutputOverrideController overrideController)
    {
        if (schedulerProvider is null)
            throw new ArgumentNullException(nameof(schedulerProvider));
        if (drill is null)
            throw new ArgumentNullException(nameof(drill));
        if (overrideController is null)
            throw new ArgumentNullException(nameof(overrideController));

        // The same DrillNumber also builds the channel names below. For example, drill 2 looks up
        // "drill2-lift" and "drill2-cover".
        Title = $"Drill {drill.DrillNumber}";
        // Array order is display order. Only the Overload and the two lift-request rows pass
        // highlightWhenTrue, so those rows highlight while active; the Drill and Purged rows never
        // highlight.
        StatusRows = new ReadOnlyCollection<DrillStatusRowVm>(new[]
        {
            new DrillStatusRowVm(
                schedulerProvider,
                "Drill",
                drill.Enable.ValueObs,
                () => drill.Enable.Value,
                "Enabled",
                "Disabled",
                highlightWhenTrue: false)
            .DisposeWith(cleanup_),

            new DrillStatusRowVm(
                schedulerProvider,
                "Purged",
                drill.Purged.ValueObs,
                () => drill.Purged.Value,
                "Purged",
                "Not purged",
                highlightWhenTrue: false)
            .DisposeWith(cleanup_),

            new DrillStatusRowVm(
                schedulerProvider,
                "Overload",
                drill.Overload.ValueObs,
                () => drill.Overload.Value,
                "Active",
                "Clear",
                highlightWhenTrue: true)
            .DisposeWith(cleanup_),

            new DrillStatusRowVm(
                schedulerProvider,
                "Manual Purge",
                drill.UserPurgeActive.ValueObs,
                () => drill.UserPurgeActive.Value,
                "Requesting lift",
                "Inactive",
                highlightWhenTrue: true)
            .DisposeWith(cleanup_),

            new DrillStatusRowVm(
                schedulerProvider,
                "Program Lift",
                drill.MotionLiftActive.ValueObs,
                () => drill.MotionLiftActive.Value,
                "Requesting lift",
                "Inactive",
                highlightWhenTrue: true)
            .DisposeWith(cleanup_)
        }.ToList());

        // May stay empty when neither channel has an override binding. HasActuators then reports
        // false.
        var actuators = new List<DrillActuatorRowVm>();

        // The lifter row shows "Down" while the output is true and "Up" while it is false.
        AddActuatorIfPresent(
            schedulerProvider,
            overrideController,
            actuators,
            $"drill{drill.DrillNumber}-lift",
            "Lifter",
            trueText: "Down",
            falseText: "Up");

        // With no texts or state source given, the cover row uses "On"/"Off" and reads the
        // binding's own output.
        AddActuatorIfPresent(
            schedulerProvider,
            overrideController,
            actuators,
            $"drill{drill.DrillNumber}-cover",
            "Cover");

        ActuatorRows = new ReadOnlyCollection<DrillActuatorRowVm>(actuators);
    }

    public string Title { get; }

    public IReadOnlyList<DrillStatusRowVm> StatusRows { get; }

    public IReadOnlyList<DrillActuatorRowVm> ActuatorRows { get; }

    public bool HasActuators => ActuatorRows.Count > 0;

    /// <summary>
    /// A failed lookup adds nothing and raises no error. When stateObs or getState is omitted, the
    /// row watches and reads binding.Output, so the shown state is the output itself. Callers that
    /// supply one should supply the matching other. overrideController is handed on as the row's
    /// command handler as well.
    /// </summary>
    private void AddActuatorIfPresent(
        ISchedulerProvider schedulerProvider,
        IDeviceOutputOverrideController overrideController,
        ICollection<DrillActuatorRowVm> actuators,
        string channelName,
        string title,
        IObservable<bool>? stateObs = null,
        Func<bool>? getState = null,
        string trueText = "On",
        string falseText = "Off")
    {
        if (!overrideController.TryGetOverride(channelName, out var binding))
            return;

        // The new row is registered with this page's cleanup_, not with the actuators list, so
        // removing it from the list would not dispose it.
        actuators.Add(new DrillActuatorRowVm(
            schedulerProvider,
            title,
            binding,
            overrideController,
            stateObs ?? binding.Output.ValueObs,
            getState ?? (() => binding.Output.Value),
            trueText,
            falseText)
        .DisposeWith(cleanup_));
    }

    public void Dispose()
    {
        Dispose(true);
        GC.SuppressFinalize(this);
    }

    protected virtual void Dispose(bool disposing)
    {
        // Only the first call disposes the rows; later calls return at once.
        if (disposed_) return;

        if (disposing)
            cleanup_.Dispose();

        disposed_ = true;
    }
}
