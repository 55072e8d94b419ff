/*
 * Keeps a keyed cache of probe settings and the block of NC parameters from address 4500 in step
 * with each other. At construction the given probes are converted to the machine's units and
 * stored. Parameters the NC side lacks are then filled from them, and the current parameter values
 * are read back over the cache. A subscription applies later parameter changes to cached probes.
 * Execute goes the other way: a probe setting command replaces the cached probe and writes its
 * whole parameter slot through the parameter handler.
 */
using DynamicData;
using DynamicData.Kernel;
using ReactiveUI;
using Solsarel.Cnc.Configuration;
using Solsarel.Core;
using Solsarel.Core.Command;
using Solsarel.Core.Numeric;
using Solsarel.Core.Units;
using Solsarel.Cnc.Interp;
using System;
using System.Collections.Generic;
using System.Linq;

namespace Solsarel.Cnc.Machine.Probing
{
    public class ProbeOffsetController : ReactiveObject, ICommandHandler<MachineProbeSettingCommand>, IDisposable
    {
        /// <summary>
        /// Tolerance scale passed to every IsEqual check here, so a parameter value that IsEqual
        /// finds equal to the cached one counts as unchanged and raises no update.
        /// </summary>
        private static readonly double SCALED_VARIANCE = Math.Pow(10, 6);

        /// <summary>
        /// Keyed by probe index; entries come only from the constructor or Execute, since parameter
        /// changes update existing probes and never add one.
        /// </summary>
        private readonly SourceCache<ProbeConfig, int> probeCache_ = new SourceCache<ProbeConfig, int>(x => x.Index.Value);
        private bool disposed_;
        private readonly UnitDetail machineLinearUnits_;
        private readonly UnitDetail machineAngularUnits_;
        private readonly ICommandHandler<NcParameterCommand> paramHandler_;
        private readonly IObservableCache<NcParameter, int> parameters_;
        private readonly IDisposable parameterSubscription_;
        /// <summary>
        /// Per-index machine definitions; when none are given an empty dictionary is used, so every
        /// slot gets the default definition values.
        /// </summary>
        private readonly IReadOnlyDictionary<int, ProbeMachineDef> probeDefs_;

        /// <summary>
        /// Mirrors the parameter handler, through which every parameter write of this controller
        /// goes.
        /// </summary>
        public bool Enabled
        {
            get { return paramHandler_.Enabled; }
        }

        public IObservable<bool> EnabledObs
        {
            get { return paramHandler_.EnabledObs; }
        }

        public IObservableCache<ProbeConfig, int> Probes
        {
            get { return probeCache_.AsObservableCache(); }
        }

        /// <summary>
        /// Probes are converted to machine units before InitializeParameters compares and writes
        /// them, and the subscription is created last, after the cache already reflects the current
        /// parameters.
        /// </summary>
        public ProbeOffsetController(UnitDetail machineLinearUnits,
                                     UnitDetail machineAngularUnits,
                                     ICommandHandler<NcParameterCommand> paramHandler,
                                     IObservableCache<NcParameter, int> parameters,
                                     IEnumerable<ProbeConfig> probes = null,
                                     IReadOnlyDictionary<int, ProbeMachineDef> probeDefs = null)
        {
            machineLinearUnits_ = machineLinearUnits ?? throw new ArgumentNullException("machineLinearUnits");
            machineAngularUnits_ = machineAngularUnits ?? throw new ArgumentNullException("machineAngularUnits");
            paramHandler_ = paramHandler ?? throw new ArgumentNullException("paramHandler");
            parameters_ = parameters ?? throw new ArgumentNullException("parameters");
            probeDefs_ = probeDefs ?? new Dictionary<int, ProbeMachineDef>();

            // With no probe list the cache starts empty, so nothing is written and parameter
            // changes update nothing until Execute adds a probe.
            if (probes != null)
            {
                foreach (var probe in probes)
                {
                    probeCache_.AddOrUpdate(probe.GetInNewUnits(machineLinearUnits_, machineAngularUnits_));
                }
            }

            InitializeParameters();

            // Only addresses inside the probe block reach the handler, and each batch is applied
            // in one Edit, so Probes subscribers see one change set per batch.
            parameterSubscription_ = parameters_
                .Connect(x => ProbeParameterAddressMap.Contains(x.Address))
                .Subscribe(changes =>
                {
                    probeCache_.Edit(innerlist =>
                    {
                        var changeQueue = new List<ProbeConfig>();
                        foreach (var change in changes)
                        {
                            // Removals are ignored, so a removed parameter leaves the probe's last
                            // values in place.
                            if (change.Reason == ChangeReason.Add ||
                                change.Reason == ChangeReason.Update ||
                                change.Reason == ChangeReason.Refresh)
                            {
                                QueueUpdateProbeFromParameter(change.Current, innerlist, changeQueue);
                            }
                        }

                        // Queued configs are written after the loop, so several parameters for one
                        // probe in a batch become a single update.
                        foreach (var item in changeQueue)
                        {
                            innerlist.AddOrUpdate(item);
                        }
                    });
                });
        }

        /// <summary>
        /// Queues an updated config for one parameter, or does nothing when the slot offset is 11
        /// to 19, the probe is not cached or the value already matches. Example: address 4527 gives
        /// probe 2 and offset 7, so a changed value replaces that probe's high feed.
        /// </summary>
        private static void QueueUpdateProbeFromParameter(
            NcParameter par,
            ISourceUpdater<ProbeConfig, int> cache,
            List<ProbeConfig> changeQueue)
        {
            if (par == null)
            {
                return;
            }

            int probeIndex = ProbeParameterAddressMap.GetProbeIndex(par.Address);
            int probeParameterIndex = ProbeParameterAddressMap.GetProbeParameterIndex(par.Address);
            // Offsets 16 to 19 hold machine definition values and are never read back into a
            // config.
            if (probeParameterIndex >= 16)
            {
                return;
            }

            Optional<ProbeConfig> probe = cache.Lookup(probeIndex);
            if (!probe.HasValue)
            {
                return;
            }

            ProbeConfig config = probe.Value;
            // If this probe is already queued in the batch, build on the queued config so earlier
            // changes in the batch are kept; the no-change checks below still compare against the
            // cached config.
            int queuedIndex = changeQueue.FindIndex(x => x.Index.Value == probeIndex);
            ProbeConfig source = queuedIndex >= 0 ? changeQueue[queuedIndex] : config;

            Position offset = new Position(source.Offset.Value.Position);
            Position overtravel = new Position(source.Overtravel.Value.Position);
            double diameter = source.Diameter.Value;
            double highFeed = source.HighFeed.Value;
            double lowFeed = source.LowFeed.Value;
            double retryDwell = source.RetryDwellTimeSeconds.Value;

            // Offsets 0 to 2 go to indexer positions 0 to 2 of the offset, which
            // AppendProbeTuningParameters writes from X, Y and Z.
            if (probeParameterIndex < 3)
            {
                if (config.Offset.Value.Position[probeParameterIndex].IsEqual(par.Value, SCALED_VARIANCE))
                {
                    return;
                }

                offset[probeParameterIndex] = par.Value;
            }
            else if (probeParameterIndex < 6)
            {
                if (config.Overtravel.Value.Position[probeParameterIndex - 3].IsEqual(par.Value, SCALED_VARIANCE))
                {
                    return;
                }

                overtravel[probeParameterIndex - 3] = par.Value;
            }
            else if (probeParameterIndex == 6)
            {
                if (config.Diameter.Value.IsEqual(par.Value, SCALED_VARIANCE))
                {
                    return;
                }

                diameter = par.Value;
            }
            else if (probeParameterIndex == 7)
            {
                if (config.HighFeed.Value.IsEqual(par.Value, SCALED_VARIANCE))
                {
                    return;
                }

                highFeed = par.Value;
            }
            else if (probeParameterIndex == 8)
            {
                if (config.LowFeed.Value.IsEqual(par.Value, SCALED_VARIANCE))
                {
                    return;
                }

                lowFeed = par.Value;
            }
            else if (probeParameterIndex == 9)
            {
                if (config.Offset.Value.Position.U.IsEqual(par.Value, SCALED_VARIANCE))
                {
                    return;
                }

                offset.U = par.Value;
            }
            else if (probeParameterIndex == 10)
            {
                if (config.Offset.Value.Position.V.IsEqual(par.Value, SCALED_VARIANCE))
                {
                    return;
                }

                offset.V = par.Value;
            }
            else if (probeParameterIndex == 15)
            {
                if (config.RetryDwellTimeSeconds.Value.IsEqual(par.Value, SCALED_VARIANCE))
                {
                    return;
                }

                retryDwell = par.Value;
            }
            else
            {
                // Offsets 11 to 14 belong to no probe setting.
                return;
            }

            // Keeps the cached index, description and units; parameter values are stored as they
            // are, in those units.
            ProbeConfig update = new ProbeConfig(config.Index.Value,
                config.Description.Value,
                new UnitizedPosition(config.Offset.Value.LinearUnits, config.Offset.Value.AngularUnits, offset),
                highFeed,
                lowFeed,
                retryDwell,
                diameter,
                new UnitizedPosition(config.Overtravel.Value.LinearUnits, config.Overtravel.Value.AngularUnits, overtravel));
            // Replace swaps out the earlier queued entry, so the queue holds at most one config
            // per probe.
            if (queuedIndex < 0)
            {
                changeQueue.Add(update);
            }
            else
            {
                changeQueue.Replace(source, update);
            }
        }

        /// <summary>
        /// A null command or config is ignored. Unlike initialization, which only fills gaps, every
        /// tuning and definition parameter of the slot is written; values that come back through
        /// the subscription match the cache and are skipped.
        /// </summary>
        public void Execute(MachineProbeSettingCommand command)
        {
            if (command == null || command.ProbeConfig == null)
            {
                return;
            }

            ProbeConfig input = command.ProbeConfig.GetInNewUnits(machineLinearUnits_, machineAngularUnits_);
            probeCache_.AddOrUpdate(input);

            List<NcParameter> paramChanges = new List<NcParameter>();
            AppendProbeParameters(input, paramChanges);
            paramHandler_.Execute(new NcParameterCommand(paramChanges));
        }

        /// <summary>
        /// Fills only missing or zero parameters, then lets existing parameter values override the
        /// cached probes, so values already on the NC side win over the constructor's probe list.
        /// </summary>
        private void InitializeParameters()
        {
            List<NcParameter> paramChanges = new List<NcParameter>();
            foreach (ProbeConfig probe in probeCache_.Items)
            {
                AppendMissingProbeParameters(probe, paramChanges);
            }

            if (paramChanges.Count > 0)
            {
                paramHandler_.Execute(new NcParameterCommand(paramChanges));
            }

            ApplyCurrentProbeParameters();
        }

        private void ApplyCurrentProbeParameters()
        {
            probeCache_.Edit(innerlist =>
            {
                var changeQueue = new List<ProbeConfig>();
                foreach (NcParameter par in parameters_.Items.Where(p => ProbeParameterAddressMap.Contains(p.Address)))
                {
                    QueueUpdateProbeFromParameter(par, innerlist, changeQueue);
                }

                foreach (ProbeConfig item in changeQueue)
                {
                    innerlist.AddOrUpdate(item);
                }
            });
        }

        /// <summary>
        /// Tuning values only fill zero parameters here, but definition values are always written.
        /// </summary>
        private void AppendMissingProbeParameters(ProbeConfig p, List<NcParameter> paramChanges)
        {
            AppendProbeTuningParameters(p, paramChanges, true);
            AppendProbeMachineDefinitionParameters(p, paramChanges);
        }

        private void AppendProbeParameters(ProbeConfig p, List<NcParameter> paramChanges)
        {
            AppendProbeTuningParameters(p, paramChanges, false);
            AppendProbeMachineDefinitionParameters(p, paramChanges);
        }

        /// <summary>
        /// Probe 1 starts at 4500 and probe 3 at 4540. Diameter and both feeds are scaled by the
        /// factor from the offset's linear units to the machine's; retry dwell is written
        /// unconverted.
        /// </summary>
        private void AppendProbeTuningParameters(ProbeConfig p, List<NcParameter> paramChanges, bool onlyWhenCurrentValueIsZero)
        {
            int baseAddress = 4500 + (p.Index.Value - 1) * 20;
            double distanceConversion = p.Offset.Value.LinearUnits.GetConversionTo(machineLinearUnits_);
            UnitizedPosition offset = p.Offset.Value.GetInNewUnits(machineLinearUnits_, machineAngularUnits_);
            UnitizedPosition overtravel = p.Overtravel.Value.GetInNewUnits(machineLinearUnits_, machineAngularUnits_);
            double diameter = p.Diameter.Value * distanceConversion;
            double highFeed = p.HighFeed.Value * distanceConversion;
            double lowFeed = p.LowFeed.Value * distanceConversion;

            AddProbeParameter(paramChanges, baseAddress + 0, offset.Position.X, onlyWhenCurrentValueIsZero);
            AddProbeParameter(paramChanges, baseAddress + 1, offset.Position.Y, onlyWhenCurrentValueIsZero);
            AddProbeParameter(paramChanges, baseAddress + 2, offset.Position.Z, onlyWhenCurrentValueIsZero);
            AddProbeParameter(paramChanges, baseAddress + 3, overtravel.Position.X, onlyWhenCurrentValueIsZero);
            AddProbeParameter(paramChanges, baseAddress + 4, overtravel.Position.Y, onlyWhenCurrentValueIsZero);
            AddProbeParameter(paramChanges, baseAddress + 5, overtravel.Position.Z, onlyWhenCurrentValueIsZero);
            AddProbeParameter(paramChanges, baseAddress + 6, diameter, onlyWhenCurrentValueIsZero);
            AddProbeParameter(paramChanges, baseAddress + 7, highFeed, onlyWhenCurrentValueIsZero);
            AddProbeParameter(paramChanges, baseAddress + 8, lowFeed, onlyWhenCurrentValueIsZero);
            AddProbeParameter(paramChanges, baseAddress + 9, offset.Position.U, onlyWhenCurrentValueIsZero);
            AddProbeParameter(paramChanges, baseAddress + 10, offset.Position.V, onlyWhenCurrentValueIsZero);
            AddProbeParameter(paramChanges, baseAddress + 15, p.RetryDwellTimeSeconds.Value, onlyWhenCurrentValueIsZero);
        }

        private void AddProbeParameter(List<NcParameter> paramChanges, int address, double value, bool onlyWhenCurrentValueIsZero)
        {
            // In fill-gaps mode a zero value is never written and a nonzero parameter is never
            // overwritten; otherwise every value is added.
            if (onlyWhenCurrentValueIsZero &&
                (value.IsEqual(0, SCALED_VARIANCE) || !ParameterIsZero(address)))
            {
                return;
            }

            paramChanges.Add(new NcParameter(address, value));
        }

        /// <summary>
        /// A parameter absent from the cache counts as zero.
        /// </summary>
        private bool ParameterIsZero(int address)
        {
            var value = parameters_.Lookup(address);
            return !value.HasValue || value.Value.Value.IsEqual(0, SCALED_VARIANCE);
        }

        /// <summary>
        /// Offsets 16 to 19 take enable M code, disable M code, attachment number and tool number.
        /// Negative M codes become 0, and a probe without a definition gets 0, 0, -1 and -1.
        /// </summary>
        private void AppendProbeMachineDefinitionParameters(ProbeConfig p, List<NcParameter> paramChanges)
        {
            int baseAddress = 4500 + (p.Index.Value - 1) * 20;
            int enableMCode = 0;
            int disableMCode = 0;
            int attachmentNumber = -1;
            int toolNumber = -1;

            ProbeMachineDef def;
            if (probeDefs_.TryGetValue(p.Index.Value, out def))
            {
                enableMCode = def.EnableMCode < 0 ? 0 : def.EnableMCode;
                disableMCode = def.DisableMCode < 0 ? 0 : def.DisableMCode;
                attachmentNumber = def.AttachmentNumber;
                toolNumber = def.ToolNumber;
            }

            paramChanges.Add(new NcParameter(baseAddress + 16, enableMCode));
            paramChanges.Add(new NcParameter(baseAddress + 17, disableMCode));
            paramChanges.Add(new NcParameter(baseAddress + 18, attachmentNumber));
            paramChanges.Add(new NcParameter(baseAddress + 19, toolNumber));
        }

        /// <summary>
        /// Returns the first match in the dictionary's enumeration order; None never matches, and
        /// on failure the outputs are -1 and the default definition.
        /// </summary>
        public bool TryGetProbeByRole(ProbeRole role, out int probeIndex, out ProbeMachineDef def)
        {
            probeIndex = -1;
            def = default(ProbeMachineDef);
            if (role == ProbeRole.None)
            {
                return false;
            }

            foreach (var probe in probeDefs_)
            {
                if (probe.Value.Role == role)
                {
                    probeIndex = probe.Key;
                    def = probe.Value;
                    return true;
                }
            }

            return false;
        }

        public void Dispose()
        {
            Dispose(true);
            GC.SuppressFinalize(this);
        }

        /// <summary>
        /// The subscription is disposed before the cache so no batch can edit a disposed cache;
        /// later calls do nothing.
        /// </summary>
        protected virtual void Dispose(bool disposing)
        {
            if (!disposed_)
            {
                if (disposing)
                {
                    parameterSubscription_?.Dispose();
                    probeCache_.Dispose();
                }

                disposed_ = true;
            }
        }
    }
}
