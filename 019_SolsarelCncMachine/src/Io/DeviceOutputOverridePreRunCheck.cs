/*
 * Produces one overridable warning for each output channel whose manual override is on. Each
 * warning carries an action that sends a release command for that channel. The work probe
 * exemption applies only when the program's wizard metadata asks for the probe down, a probe
 * controller was given, and it has a work probe; otherwise no channel is exempt. Issues are
 * yielded lazily, so the channel states are read when the caller enumerates, not when Check is
 * called.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Solsarel.Cnc.Configuration;
using Solsarel.Cnc.Interp;
using Solsarel.Cnc.Machine.Automatic;
using Solsarel.Cnc.Machine.Probing;

namespace Solsarel.Cnc.Machine.Io
{
    /// <summary>
    /// Warns before a run about every device output still held by a manual override, offering to
    /// release it. The work probe's actuation channel is left alone when the program itself asks
    /// for the work probe to be down.
    /// </summary>
    public class DeviceOutputOverridePreRunCheck : IPreRunCheck
    {
        private readonly IDeviceOutputOverrideController overrideController_;
        private readonly ProbeOffsetController probeController_;

        public DeviceOutputOverridePreRunCheck(IDeviceOutputOverrideController overrideController, ProbeOffsetController probeController)
        {
            overrideController_ = overrideController ?? throw new ArgumentNullException(nameof(overrideController));
            // The probe controller may be null; then the work probe channel is never exempted.
            probeController_ = probeController;
        }

        public IEnumerable<PreRunIssue> Check(NcProgram program)
        {
            string allowedChannel = null;
            // Comparing with true turns a null program or missing post metadata into false.
            bool probeDownRequested = program?.PostMetaData?.MetaData.OfType<WizardProgramMetaData>().Any(x => x.RequiresWorkProbeDown) == true;
            if (probeDownRequested && probeController_ != null
                && probeController_.TryGetProbeByRole(ProbeRole.WorkProbe, out _, out var workProbe))
            {
                allowedChannel = workProbe.ActivationChannelName;
            }

            foreach (var channel in overrideController_.OverrideChannels)
            {
                // An override state that is null or false is skipped, and channel names match
                // ignoring case. With no allowed channel, string.Equals also matches a channel
                // whose name is null, so such a channel is skipped as well.
                if (channel.OverrideActive?.Value != true
                    || string.Equals(channel.ChannelName, allowedChannel, StringComparison.OrdinalIgnoreCase))
                {
                    continue;
                }

                // Copied into a local so that each release action keeps the name of its own
                // channel after the loop moves on.
                var channelName = channel.ChannelName;
                yield return new PreRunIssue(
                    Description: "Output override active: " + channel.DisplayName,
                    Advice: "Release the override unless the output should stay forced during the run.",
                    IsWarning: true,
                    IsOverridable: true,
                    OverrideAction: () => overrideController_.Execute(
                        new MachineDeviceOutputOverrideCommand(channelName, MachineDeviceOutputOverrideCommandType.Release)));
            }
        }
    }
}
