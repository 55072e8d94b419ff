/*
 * Exposes one flag saying whether any jog is active, both as a property with change notification
 * and as an observable that drops repeated values.
 */
using ReactiveUI;
using System;
using System.Reactive.Linq;

namespace Solsarel.Cnc.Machine.Jogging
{
    public class JogActivityStatus : ReactiveObject
    {
        public bool AnyJogActive
        {
            get => anyJogActive_;
            // Only code in the same assembly can set this.
            internal set => this.RaiseAndSetIfChanged(ref anyJogActive_, value);
        }
        private bool anyJogActive_ = false;

        public IObservable<bool> AnyJogActiveObs { get; }

        public JogActivityStatus()
        {
            AnyJogActiveObs = this.WhenAnyValue(x => x.AnyJogActive).DistinctUntilChanged();
        }
    }
}
