/*
 * Keeps an observable cache of work offsets mirrored from numbered NC parameters and writes
 * changes back through parameter and MDI commands. The constructor seeds the cache from parameter
 * blocks of 20 addresses starting at 5221, then watches that address range and patches only the
 * axes whose values differ. Execute either takes a supplied offset or computes one as machine
 * position minus a reference tool offset, masks it to the requested axes and updates the cache. It
 * then sends the parameters and, when MDI is enabled, a G10 L2 line. The active-offset and enabled
 * streams are connected in the constructor and released by Dispose.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Reactive;
using System.Reactive.Concurrency;
using System.Reactive.Disposables;
using System.Reactive.Linq;
using System.Reactive.Subjects;
using System.Runtime.CompilerServices;
using System.Text;
using DynamicData;
using Solsarel.Cnc.Interp;
using Solsarel.Cnc.Machine.Attachments;
using Solsarel.Cnc.Machine.Mdi;
using Solsarel.Cnc.Machine.Offsets.Tooling;
using Solsarel.Cnc.Machine.Pose;
using Solsarel.Core;
using Solsarel.Core.Command;
using Solsarel.Core.Numeric;
using Solsarel.Core.Units;
using ReactiveUI;
using Serilog;

namespace Solsarel.Cnc.Machine.Offsets.Work
{
    public class WorkOffsetController : ReactiveObject, IWorkOffsetController
    {
        /// <summary>
        /// Parameter address of offset index 1, axis 0; offset n, axis i lives at 5221 + (n - 1) *
        /// 20 + i, so axis 4 of offset 2 is at 5245.
        /// </summary>
        private const int OFFSET_PARAM_BASE = 5221;
        /// <summary>
        /// Address spacing between consecutive offsets; within a block, the address minus the block
        /// start is the Position index of the axis.
        /// </summary>
        private const int OFFSET_PARAM_SPAN = 20;
        private static readonly ILogger log_ = Log.ForContext<WorkOffsetController>();

        private readonly int primaryHeadToolNumber_;
        private readonly IObservableCache<NcParameter, int> parameters_;
        private readonly ICommandHandler<NcParameterCommand> parameterCmd_;
        private readonly ICommandHandler<MachineMdiCommand> mdi_;
        private readonly IPositionProvider positionProvider_;
        private readonly IIndexedOffsetProvider<ToolOffset> toolOffsetProvider_;
        /// <summary>
        /// Keyed by WorkOffset.Index, so AddOrUpdate with an index already present replaces that
        /// entry.
        /// </summary>
        private readonly SourceCache<WorkOffset, int> woCache_ = new SourceCache<WorkOffset, int>(x => x.Index);
        private readonly IDisposable cleanup_;
        private bool disposed_;
        /// <summary>
        /// Set for the duration of Execute; a call arriving while it is set is ignored, not queued.
        /// </summary>
        private bool busy_;

        public IObservableCache<WorkOffset, int> Offsets => woCache_.AsObservableCache();
        public System.IObservable<WorkOffset> ActiveOffsetObs { get; }
        public System.IObservable<AxisPresenceFlags> ActiveAxesObs => positionProvider_.ActiveAxesObs;
        public AxisPresenceFlags ActiveAxes => positionProvider_.ActiveAxes;
        public System.IObservable<bool> EnabledObs { get; }
        public bool Enabled { get; private set; }

        public WorkOffsetController(
            IObservableCache<NcParameter, int> parameters,
            ICommandHandler<NcParameterCommand> parameterCmd,
            ICommandHandler<MachineMdiCommand> mdi,
            IPositionProvider positionProvider,
            IIndexedOffsetProvider<ToolOffset> toolOffsetProvider,
            int primaryHeadToolNumber,
            System.IObservable<bool> editAllowed = null)
        {
            parameters_ = parameters ?? throw new ArgumentNullException(nameof(parameters));
            parameterCmd_ = parameterCmd ?? throw new ArgumentNullException(nameof(parameterCmd));
            mdi_ = mdi ?? throw new ArgumentNullException(nameof(mdi));
            positionProvider_ = positionProvider ?? throw new ArgumentNullException(nameof(positionProvider));
            toolOffsetProvider_ = toolOffsetProvider ?? throw new ArgumentNullException(nameof(toolOffsetProvider));
            primaryHeadToolNumber_ = primaryHeadToolNumber;

            // With no editAllowed stream, editing is allowed from the start.
            System.IObservable<bool> enabled = editAllowed ?? Observable.Return(true);
            // Replay with a buffer of 1 gives late subscribers the last value; the Do that updates
            // Enabled runs only after Connect at the end of the constructor, so Enabled reads
            // false until then.
            var enabledSub =
                Observable.Replay(
                    enabled.Do(x => Enabled = x), 1);
            EnabledObs = enabledSub;

            woCache_.Edit(innerlist =>
            {
                // Starts at 1, so the name at position 0 gets no offset and the cache holds Length
                // - 1 offsets with indices 1 to Length - 1.
                for (int index = 1; index < MachineStrings.WorkCoordinates.Length; index++)
                {
                    Position p = new Position();
                    int baseaddr = OFFSET_PARAM_BASE + (index - 1) * OFFSET_PARAM_SPAN;
                    for (int i = 0; i < MachineStrings.AxisNames.Length; i++)
                    {
                        // An axis with no parameter at its address keeps the value from new
                        // Position().
                        var par = parameters
                            .Items.FirstOrDefault(x => x.Address == baseaddr + i);
                        if (par != null)
                        {
                            p[i] = par.Value;
                        }
                    }

                    // Seeded values are taken as machine units, the same units Execute later
                    // writes back to the parameters.
                    var o = new WorkOffset(index, new UnitizedPosition(positionProvider_.MachineLinearUnit, positionProvider_.MachineAngularUnit, p));
                    innerlist.AddOrUpdate(o);
                }
            });

            // The filter covers Length blocks of 20 addresses, one block more than the seeded
            // offsets; a parameter that maps to an index with no cached offset is dropped by the
            // lookup in QueueUpdateOffsetFromParameter.
            var paramSub =
                parameters.Connect(x => x.Address >= OFFSET_PARAM_BASE && x.Address <= OFFSET_PARAM_BASE + OFFSET_PARAM_SPAN * MachineStrings.WorkCoordinates.Length - 1)
                    .Subscribe(
                        changes =>
                        {
                            woCache_.Edit(innerlist =>
                            {
                                // Holds one replacement per offset index, so several axis changes
                                // to the same offset in one change set end up in a single entry.
                                var changeQueue = new List<WorkOffset>();
                                // See if any changes affect the locations
                                // may be more than one change because games
                                foreach (var c in changes)
                                {
                                    // Removals are ignored, so a removed parameter leaves the
                                    // cached axis value as it was.
                                    if (c.Reason is ChangeReason.Add or ChangeReason.Update or ChangeReason.Refresh)
                                    {
                                        QueueUpdateOffsetFromParameter(c.Current, innerlist, changeQueue);
                                    }
                                }

                                // Update the work offsets
                                foreach (WorkOffset o in changeQueue)
                                {
                                    // Applied inside the same Edit, so subscribers receive the
                                    // whole batch as one change set.
                                    innerlist.AddOrUpdate(o);
                                }
                            });
                        });

            // Maps each active offset reported by the position provider to the cached WorkOffset
            // with the same index; null stays null, and an index with no cached entry also yields
            // null.
            IConnectableObservable<WorkOffset> wos = positionProvider_
                .ActiveWorkOffsetObs
                .Select(x =>
                {
                    if (x == null)
                    {
                        return null;
                    }

                    return this.Offsets
                        .Items.FirstOrDefault(y => y.Index == x.Index);
                })
                .ObserveOn(Scheduler.Immediate)
                .Publish(GetActiveOffset());
            // Publish with an initial value hands the latest offset to each new subscriber,
            // starting with the offset active at construction; the Connect below starts the
            // mapping.
            ActiveOffsetObs = wos;
            var comp = new CompositeDisposable();
            comp.Add(paramSub);
            comp.Add(wos.Connect());
            comp.Add(enabledSub.Connect());
            cleanup_ = comp;
        }

        private const double SCALED_VARIANCE = 1000000.0;
        /// <summary>
        /// Turns one parameter into a pending replacement for its offset. Example: address 5245
        /// gives offsetIndex (24 / 20) + 1 = 2 and payload index 24 % 20 = 4. Nothing is queued for
        /// a null parameter, for an index with no cached offset, or for a value IsEqual already
        /// reports as matching. An entry already queued for that index is used as the base, so
        /// earlier axis edits from the same batch are kept.
        /// </summary>
        private static void QueueUpdateOffsetFromParameter(NcParameter par, ISourceUpdater<WorkOffset, int> cache, List<WorkOffset> changeQueue)
        {
            if (par == null)
            {
                return;
            }

            int offsetIndex = ((par.Address - OFFSET_PARAM_BASE) / OFFSET_PARAM_SPAN) + 1;
            int offsetPayloadIdx = (par.Address - OFFSET_PARAM_BASE) % OFFSET_PARAM_SPAN;
            var offsets = cache.Lookup(offsetIndex);
            if (!offsets.HasValue)
            {
                return;
            }

            WorkOffset o = offsets.Value;
            // See if we need to change anything
            if (o.Offset.Position[offsetPayloadIdx].IsEqual(par.Value, SCALED_VARIANCE))
            {
                return;
            }

            // Create new offset and replace it
            WorkOffset n = changeQueue.FirstOrDefault(x => x.Index == offsetIndex);
            if (n == null)
            {
                n = o;
                changeQueue.Add(o);
            }

            var newPos = n.Offset.Position;
            newPos[offsetPayloadIdx] = par.Value;
            // Units are carried over from the cached offset; the parameter value is stored without
            // conversion.
            var replacement = new WorkOffset(o.Index, new UnitizedPosition(o.Offset.LinearUnits, o.Offset.AngularUnits, newPos));
            changeQueue.Replace(n, replacement);
        }

        public void Execute(MachineWorkOffsetCommand command)
        {
            // Calls are also dropped while Enabled is false, although the debug message logs only
            // the command and busy state.
            if (command == null || busy_ || !Enabled)
            {
                log_.Debug("Work offset command ignored HasCommand={HasCommand} Busy={Busy}", command != null, busy_);
                return;
            }

            busy_ = true;
            try
            {
                log_.Information("Work offset command executing OffsetIndex={OffsetIndex} AxesToSet={AxesToSet} ReferenceTool={ReferenceTool} HasNewOffset={HasNewOffset}", command.OffsetIndex, command.AxesToSet, command.ReferenceTool, command.NewOffset != null);
                bool changed = false;
                var currentOffsetLookup = woCache_.Lookup(command.OffsetIndex);
                WorkOffset current = null;
                if (currentOffsetLookup.HasValue)
                {
                    current = currentOffsetLookup.Value;
                }

                UnitizedPosition newPos = null;
                // Supplied-value path. When no offset with that index is cached, newPos stays null
                // and changed stays false, so the command is skipped.
                if (command.NewOffset != null)
                {
                    // Setting with a new value
                    if (current != null)
                    {
                        // Converts the cached offset into the command's units so the equality
                        // check compares like with like; an equal value leaves changed false and
                        // nothing is sent.
                        WorkOffset convertedCandidate = current
                            .GetInNewUnits(
                                command.NewOffset.LinearUnits,
                                command.NewOffset.AngularUnits);
                        if (!convertedCandidate.Offset.ValueEquals(command.NewOffset))
                        {
                            // Need to do a set
                            changed = true;

                            // The supplied position is rescaled into machine units before masking,
                            // so the new cache entry is in machine units; axes outside AxesToSet
                            // keep the current values.
                            newPos = GetAxisMaskedOffset(
                                GetPositionOrDefault(current?.Offset),
                                new UnitizedPosition(
                                    positionProvider_.MachineLinearUnit,
                                    positionProvider_.MachineAngularUnit,
                                    command.NewOffset.Position.GetScaled(
                                        positionProvider_.MachineLinearUnit.GetConversionFrom(command.NewOffset.LinearUnits),
                                        positionProvider_.MachineAngularUnit.GetConversionFrom(command.NewOffset.AngularUnits))),
                                command.AxesToSet);
                        }
                        else
                        {
                            newPos = current.Offset;
                        }
                    }
                }
                else
                {
                    // Calculate it
                    // Get reference
                    ToolOffset activeToolOffset = toolOffsetProvider_
                        .GetActiveOffset()?.GetInNewUnits(
                            positionProvider_.MachineLinearUnit,
                            positionProvider_.MachineAngularUnit);
                    ToolOffset refToolLoc;
                    // -1 means no reference tool: a zero tool offset is used, so the offset equals
                    // the machine position.
                    if (command.ReferenceTool == -1)
                    {
                        refToolLoc = new ToolOffset(1, new UnitizedPosition(positionProvider_.MachineLinearUnit, positionProvider_.MachineAngularUnit, new Position()), -1, null, null);
                    }
                    else if (
                        command.ReferenceTool == 41 && activeToolOffset.Index < 41)

                    {
                        // Reference 41 with an active tool whose index is below 41 uses the active
                        // tool offset instead of an indexed lookup.
                        refToolLoc = activeToolOffset;
                    }
                    else
                    {
                        // Any other reference value is looked up as a tool index and converted
                        // into machine units.
                        refToolLoc = toolOffsetProvider_
                        .GetIndexedOffset(command.ReferenceTool)
                        .GetInNewUnits(positionProvider_.MachineLinearUnit, positionProvider_.MachineAngularUnit);
                    }

                    UnitizedPosition calculated = new UnitizedPosition(
                        positionProvider_.MachineLinearUnit,
                        positionProvider_.MachineAngularUnit,
                        positionProvider_.AbsolutePosition.MachinePosition - refToolLoc.Offset.Position);

                    // Set it equal to the position
                    newPos = GetAxisMaskedOffset(
                        GetPositionOrDefault(current?.Offset),
                        calculated,
                        command.AxesToSet);
                    // This path always counts as a change, even when the result matches the cached
                    // offset.
                    changed = true;
                }

                if (!changed)
                {
                    log_.Debug("Work offset command skipped; no change OffsetIndex={OffsetIndex}", command.OffsetIndex);
                    return;
                }

                // The cache is updated before the parameters are written; if the parameter cache
                // later reports the same values, the subscription finds them equal and queues
                // nothing.
                woCache_.AddOrUpdate(new WorkOffset(command.OffsetIndex, newPos));
                log_.Debug("Work offset cache updated OffsetIndex={OffsetIndex}", command.OffsetIndex);

                // Set the parameters. There is probably a way to set these
                // with some MDI commans but this will work
                StringBuilder mdiLine = new StringBuilder();
                mdiLine.Append($"G10 L2 P{command.OffsetIndex}");
                // Only axes that are both requested and active go into the parameters and the G10
                // line; the cache entry above already holds every masked axis.
                AxisPresenceFlags parset = command.AxesToSet & ActiveAxes;
                List<NcParameter> parsToSet = new List<NcParameter>();
                // Same address layout as the seeding loop, e.g. offset 3 starts at 5221 + 2 * 20 =
                // 5261.
                int baseAddr = OFFSET_PARAM_BASE + (command.OffsetIndex - 1) * OFFSET_PARAM_SPAN;
                // G10 values are sent in the interpreter's linear units, while the parameters keep
                // machine units.
                double convFactNum = positionProvider_
                    .MachineLinearUnit
                    .GetConversionTo(
                        positionProvider_.InterpLinearUnit);
                for (int i = 0; i < MachineStrings.AxisNames.Length; i++)
                {
                    // Bit i of the flags corresponds to Position index i and AxisNames[i].
                    if ((1 << i & (int)parset) != 0)
                    {
                        // Indices 3 to 5 are not scaled by the linear conversion; every other axis
                        // is.
                        double conversion = i > 2 && i < 6 ? 1f : convFactNum;
                        double val = conversion * newPos.Position[i];
                        // Invariant formatting with six decimals, so a value of 12.5 is written as
                        // 12.500000 regardless of culture.
                        mdiLine.Append(
                            FormattableString.Invariant(
                                $" {MachineStrings.AxisNames[i]}{val:F6}"));
                        // The parameter keeps the unconverted machine-unit value.
                        parsToSet.Add(new NcParameter(baseAddr + i, newPos.Position[i]));
                    }
                }

                // Sent even when no axis was selected; in that case the list is empty and the G10
                // line carries only the P word.
                parameterCmd_.Execute(new NcParameterCommand(parsToSet));

                log_.Information("Work offset parameters updated OffsetIndex={OffsetIndex} ParameterCount={ParameterCount}", command.OffsetIndex, parsToSet.Count);

                // When MDI is not enabled, only the parameter command is sent.
                if (mdi_.Enabled)
                {
                    log_.Information("Work offset MDI sync command sent OffsetIndex={OffsetIndex} Command={Command}", command.OffsetIndex, mdiLine.ToString());
                    mdi_.Execute(new MachineMdiCommand(mdiLine.ToString(), 120000, forceSync: true));
                }
            }
            finally
            {
                log_.Debug("Work offset command finished OffsetIndex={OffsetIndex}", command?.OffsetIndex);
                // Cleared on every exit, including early returns and exceptions, so later commands
                // are accepted again.
                busy_ = false;
            }
        }

        /// <summary>
        /// Supplies a new Position() in machine units when there is no current offset to mask
        /// against.
        /// </summary>
        private UnitizedPosition GetPositionOrDefault(UnitizedPosition pos)
        {
            if (pos == null)
            {
                return new UnitizedPosition(
                    positionProvider_.MachineLinearUnit,
                    positionProvider_.MachineAngularUnit,
                    new Position());
            }

            return pos;
        }

        /// <summary>
        /// Builds the result axis by axis: masked axes come from newPos and the rest from
        /// existingPos. Units are taken from newPos only and existing values are not converted, so
        /// callers pass both in machine units.
        /// </summary>
        private static UnitizedPosition GetAxisMaskedOffset(
            UnitizedPosition existingPos,
            UnitizedPosition newPos,
            AxisPresenceFlags axes) => new UnitizedPosition(
            newPos.LinearUnits,
            newPos.AngularUnits,
            new Position(
                IsValidAxis(axes, AxisPresenceFlags.X) ? newPos.Position.X : existingPos.Position.X,
                IsValidAxis(axes, AxisPresenceFlags.Y) ? newPos.Position.Y : existingPos.Position.Y,
                IsValidAxis(axes, AxisPresenceFlags.Z) ? newPos.Position.Z : existingPos.Position.Z,
                IsValidAxis(axes, AxisPresenceFlags.A) ? newPos.Position.A : existingPos.Position.A,
                IsValidAxis(axes, AxisPresenceFlags.B) ? newPos.Position.B : existingPos.Position.B,
                IsValidAxis(axes, AxisPresenceFlags.C) ? newPos.Position.C : existingPos.Position.C,
                IsValidAxis(axes, AxisPresenceFlags.U) ? newPos.Position.U : existingPos.Position.U,
                IsValidAxis(axes, AxisPresenceFlags.V) ? newPos.Position.V : existingPos.Position.V,
                IsValidAxis(axes, AxisPresenceFlags.W) ? newPos.Position.W : existingPos.Position.W
            ));

        private static bool IsValidAxis(AxisPresenceFlags axesToSet, AxisPresenceFlags axisToCheck) => (axesToSet & axisToCheck) != 0;

        /// <summary>
        /// Returns null instead of throwing when the index is not cached.
        /// </summary>
        public WorkOffset GetIndexedOffset(int index)
        {
            var opt = woCache_.Lookup(index);
            if (!opt.HasValue)
            {
                return null;
            }

            return opt.Value;
        }

        /// <summary>
        /// Looks up the cache by the index of the provider's current active offset.
        /// </summary>
        public WorkOffset GetActiveOffset() => GetIndexedOffset(positionProvider_.ActiveWorkOffset.Index);

        public void Dispose()
        {
            Dispose(true);
            GC.SuppressFinalize(this);
        }

        /// <summary>
        /// Disposes the subscriptions before the cache they write into; calls after the first do
        /// nothing.
        /// </summary>
        protected virtual void Dispose(bool disposing)
        {
            if (!disposed_)
            {
                if (disposing)
                {
                    cleanup_.Dispose();
                    woCache_.Dispose();
                }

                disposed_ = true;
            }
        }
    }
}
