namespace Solsarel.Tech.Plasma.Gui.Editing
{
    /// <summary>
    /// Accumulates per-consumable cut time and pierce count.
    /// </summary>
    public class ConsumableLogAccumulator
    {
        /// <summary>
        /// Gets or sets the total cut time in milliseconds attributed to this consumable group.
        /// </summary>
        public long CutTimeMs { get; set; }

        /// <summary>
        /// Gets or sets the number of pierce events attributed to this consumable group.
        /// </summary>
        public int PierceCount { get; set; }
    }
}
