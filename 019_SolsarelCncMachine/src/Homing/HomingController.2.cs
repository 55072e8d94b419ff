namespace Solsarel.Cnc.Machine.Homing
{
    /// <summary>
    /// None marks that no homing command is pending.
    /// </summary>
    public enum HomingCommandType
    {
        None,
        ChangeMode,
        Unhome,
        Home
    }

    public enum AutoHomingState
    {
        Idle,
        Unhoming,
        Homing
    }

    public enum HomingState
    {
        Unhomed,
        Homing,
        Homed
    }
}
