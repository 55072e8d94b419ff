/*
 * Immutable command object carrying one edge-modifier value, set at construction.
 */
namespace Solsarel.Cnc.Plasma
{
    public class PlasmaThcEdgeModifierCommand
    {
        public double Modifier { get; }

        public PlasmaThcEdgeModifierCommand(double modifier)
        {
            Modifier = modifier;
        }
    }
}
