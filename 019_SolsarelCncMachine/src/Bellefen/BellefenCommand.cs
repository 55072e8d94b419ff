namespace Solsarel.Cnc.Machine.Bellefen
{
    /// <summary>
    /// Base of a command queued by a controller class (jog, homing, MDI): it keeps the ticket id
    /// that the command service returned, so status callbacks can be matched to the command. A
    /// negative id means the command has not been sent yet.
    /// </summary>
    public abstract class BellefenCommand
    {
        public int TicketId { get; set; } = -1;
    }
}
