/*
 * Wraps consumable usage entries to be logged. A null sequence throws ArgumentNullException, and
 * an empty one is accepted and stored as given.
 */
using System.Collections.Generic;

namespace Solsarel.Tech.Plasma
{
    public class LogConsumableUsageCommand
    {
        public IEnumerable<PlasmaConsumableUsage> LogEntries { get; }
        public LogConsumableUsageCommand(IEnumerable<PlasmaConsumableUsage> logEntries)
        {
            LogEntries = logEntries ?? throw new System.ArgumentNullException(nameof(logEntries));
        }
    }
}
