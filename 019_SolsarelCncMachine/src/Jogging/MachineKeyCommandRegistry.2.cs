using System.Collections.Generic;

namespace Solsarel.Cnc.Machine.Jogging
{
    /// <summary>
    /// A risk class for each key command, so stricter checks can go with motion, IO and critical
    /// commands.
    /// </summary>
    public enum MachineKeyCommandRisk
    {
        Normal,
        Motion,
        Io,
        ProgramControl,
        Critical
    }

    public enum KeyboardCommandFeedbackKind
    {
        Executed,
        Blocked,
        Failed
    }

    public interface IMachineKeyCommandRegistry
    {
        IEnumerable<MachineKeyCommandDescriptor> Commands { get; }

        MachineKeyCommandDescriptor GetCommand(string id);
    }
}
