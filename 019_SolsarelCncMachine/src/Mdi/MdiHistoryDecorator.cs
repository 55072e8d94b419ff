using System;
using System.Collections.Generic;
using System.Linq;
using DynamicData;
using ReactiveUI;
using Solsarel.Core;
using Solsarel.Core.Command;

namespace Solsarel.Cnc.Machine.Mdi
{
    /// <summary>
    /// Passes MDI commands on to the MDI handler and keeps the history of the ones sent that are
    /// not hidden from it, as the notification log keeps notifications: a command already in the
    /// history is not added again, and the oldest entry goes once MaximumLogLength is reached.
    /// </summary>
    public class MdiHistoryDecorator : ReactiveObject, ICommandHandler<MachineMdiCommand>, ILoggingService<MachineMdiCommand>, IDisposable
    {
        private readonly ICommandHandler<MachineMdiCommand> mdiHandler_;
        private readonly SourceList<MachineMdiCommand> history_ = new SourceList<MachineMdiCommand>();
        private int maximumLogLength_ = 1000;

        public MdiHistoryDecorator(ICommandHandler<MachineMdiCommand> mdiHandler)
        {
            mdiHandler_ = mdiHandler ?? throw new ArgumentNullException(nameof(mdiHandler));
        }

        public bool Enabled => mdiHandler_.Enabled;

        public IObservable<bool> EnabledObs => mdiHandler_.EnabledObs;

        public int MaximumLogLength
        {
            get => maximumLogLength_;
            set => this.RaiseAndSetIfChanged(ref maximumLogLength_, value);
        }

        public IObservableList<MachineMdiCommand> History => history_.AsObservableList();

        public void Execute(MachineMdiCommand command)
        {
            if (command != null && !command.HideFromHistory && mdiHandler_.Enabled
                && !string.IsNullOrWhiteSpace(command.MdiCommandLine) && !history_.Items.Contains(command))
            {
                history_.Edit(innerlist =>
                {
                    if (innerlist.Count >= MaximumLogLength)
                    {
                        innerlist.RemoveAt(0);
                    }

                    innerlist.Add(command);
                });
            }

            mdiHandler_.Execute(command);
        }

        public void AppendRangeToHistory(IEnumerable<MachineMdiCommand> entries)
        {
            history_.Edit(innerlist => innerlist.Add(entries));
        }

        public void ClearHistory()
        {
            history_.Clear();
        }

        public void Dispose()
        {
            history_.Dispose();
        }
    }
}
