namespace Solsarel.Cnc.Interp
{
    using System;
    using System.Collections.Generic;
    using System.Linq;
    using System.Reactive.Linq;
    using DynamicData;
    using Solsarel.Core.Command;

    /// <summary>
    /// Keeps the application's copy of the interpreter parameters; parameter commands add or
    /// replace them, numbered ones by address and named ones by name.
    /// </summary>
    public class NcParameterManager : INcParameterProvider, ICommandHandler<NcParameterCommand>
    {
        private readonly SourceCache<NcParameter, int> numbered_ = new SourceCache<NcParameter, int>(x => x.Address);
        private readonly SourceCache<NcParameter, string> named_ = new SourceCache<NcParameter, string>(x => x.Name);

        public NcParameterManager()
        {
            this.NumberedParameters = this.numbered_.AsObservableCache();
            this.NamedParameters = this.named_.AsObservableCache();
        }

        public IObservableCache<NcParameter, int> NumberedParameters { get; }

        public IObservableCache<NcParameter, string> NamedParameters { get; }

        public bool Enabled => true;

        public IObservable<bool> EnabledObs => Observable.Return(true);

        /// <summary>
        /// A parameter with a name goes to the named cache, any other to the numbered one; values
        /// equal to the stored ones are not written again, so no change is announced for them.
        /// </summary>
        public void SetParameterRange(IEnumerable<NcParameter> parameters)
        {
            if (parameters == null)
            {
                throw new ArgumentNullException(nameof(parameters));
            }

            var list = parameters.Where(x => x != null).ToList();
            this.named_.Edit(cache =>
            {
                foreach (var p in list.Where(x => !string.IsNullOrWhiteSpace(x.Name)))
                {
                    var old = cache.Lookup(p.Name);
                    if (!old.HasValue || old.Value != p)
                    {
                        cache.AddOrUpdate(p);
                    }
                }
            });
            this.numbered_.Edit(cache =>
            {
                foreach (var p in list.Where(x => string.IsNullOrWhiteSpace(x.Name)))
                {
                    var old = cache.Lookup(p.Address);
                    if (!old.HasValue || old.Value != p)
                    {
                        cache.AddOrUpdate(p);
                    }
                }
            });
        }

        public void Execute(NcParameterCommand command)
        {
            if (command == null)
            {
                throw new ArgumentNullException(nameof(command));
            }

            this.SetParameterRange(command.ParameterChanges);
        }
    }
}
