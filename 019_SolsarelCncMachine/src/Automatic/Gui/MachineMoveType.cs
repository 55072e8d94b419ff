namespace Solsarel.Cnc.Machine.Automatic.Gui
{
    /// <summary>
    /// The target for a machine move: a point the user picked or the last executed point.
    /// </summary>
    public enum MachineMoveType
    {
        ToUserPoint,
        ToLastExecuted
    }
}
