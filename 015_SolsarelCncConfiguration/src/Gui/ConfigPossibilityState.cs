namespace Solsarel.Cnc.Configuration.Gui
{
    /// <summary>
    /// Derived state with no persisted form — the shared model instance
    /// the possibility-space report VM is configured with. Carries nothing.
    /// </summary>
    public class ConfigPossibilityState
    {
        /// <summary>
        /// The single shared instance carries no data, so every possibility VM points at the same
        /// model.
        /// </summary>
        public static readonly ConfigPossibilityState Instance =
            new ConfigPossibilityState();
    }
}
