namespace Solsarel.Cnc.Interp
{
    using Solsarel.Core.Numeric;

    /// <summary>
    /// Gives the position where a probe moving along the tool axis touches the stock, for a stock
    /// shape known from the program's comments.
    /// </summary>
    public interface IProbeHintProvider
    {
        Position GetProbedPosition(Position toolPosition, Position tubeAxis, Position toolAxis);
    }
}
