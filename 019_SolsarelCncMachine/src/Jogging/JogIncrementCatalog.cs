using System.Collections.Generic;

namespace Solsarel.Cnc.Machine.Jogging
{
    /// <summary>
    /// The jog distances offered for incremental jogging, smallest first; the keyboard's jog
    /// distance slots 1 to 5 select them in this order.
    /// </summary>
    public static class JogIncrementCatalog
    {
        public static IReadOnlyList<double> DefaultIncrements { get; } = new[] { 0.001, 0.01, 0.1, 0.5, 1.0 };
    }
}
