using System;
using System.Collections.Generic;
using System.Linq;
using Solsarel.Cnc.Interp;

namespace Solsarel.Cnc.Machine.Automatic
{
    /// <summary>
    /// Asks its pre-run handlers in order; the first that refuses stops the run and the rest are
    /// not asked.
    /// </summary>
    public class CompositePreRunHandler : IPreRunHandler
    {
        private readonly List<IPreRunHandler> handlers_;

        public CompositePreRunHandler(params IPreRunHandler[] handlers)
        {
            handlers_ = (handlers ?? Array.Empty<IPreRunHandler>()).Where(h => h != null).ToList();
        }

        public void AddHandler(IPreRunHandler handler)
        {
            if (handler == null) throw new ArgumentNullException(nameof(handler));
            handlers_.Add(handler);
        }

        public bool CheckBeforeRun(NcProgram program)
        {
            return handlers_.All(h => h.CheckBeforeRun(program));
        }
    }
}
