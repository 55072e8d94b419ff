/*
 * Carries an optional default tech selection state and default consumable selection. Either may be
 * null, which is the constructor default, and neither can change after construction.
 */
namespace Solsarel.Tech.Plasma
{
    public class GetPlasmaTechSelectionCommand
    {
        public PlasmaTechSelectionState DefaultState { get; }
        public PlasmaConsumableSelectionState DefaultConsumables { get; } 
        public GetPlasmaTechSelectionCommand(PlasmaTechSelectionState defaultState = null, PlasmaConsumableSelectionState defaultConsumables = null)
        {
            DefaultState = defaultState;
            DefaultConsumables = defaultConsumables;
        }
    }
}
