/*
 * Abstract base for jog button layouts that attach and detach MouseAxisJogVm proxies.
 */
using ReactiveUI;

namespace Solsarel.Cnc.Machine.Jogging.Gui
{
    public abstract class JogButtonLayoutVm : ReactiveObject
    {
        public abstract void AssignProxy(MouseAxisJogVm proxy);
        public abstract void RemoveProxy(MouseAxisJogVm proxy);
    }
}
