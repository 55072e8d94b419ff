namespace Solsarel.Cnc.Configuration.Gui
{
    /// <summary>
    /// Derived state with no persisted form — the shared model instance
    /// the validation report VM is configured with. Carries nothing.
    /// </summary>
    public class ConfigValidationState
    {
        /// <summary>
        /// The single shared instance carries no data, so no validation VM has any state to save.
        /// </summary>
        public static readonly ConfigValidationState Instance =
            new ConfigValidationState();
    }
}
