/*
 * Immutable request naming an output channel and an override command type, rejecting null, empty
 * or whitespace channel names with ArgumentException.
 */
using System;

namespace Solsarel.Cnc.Machine.Io
{
    public class MachineDeviceOutputOverrideCommand
    {
        public MachineDeviceOutputOverrideCommand(
            string channelName,
            MachineDeviceOutputOverrideCommandType commandType)
        {
            ChannelName =
                !string.IsNullOrWhiteSpace(channelName) ? channelName :
                    throw new ArgumentException("Channel name is required.", nameof(channelName));
            CommandType = commandType;
        }

        public string ChannelName { get; }
        public MachineDeviceOutputOverrideCommandType CommandType { get; }
    }
}
