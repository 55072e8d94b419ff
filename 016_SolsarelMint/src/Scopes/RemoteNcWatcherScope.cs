/*
 * Starts a file watcher over the mapped local directory and turns any change, creation, deletion
 * or rename beneath it into a push sync. The four event streams are merged into one stream,
 * throttled so a burst ends in a single signal, filtered by the sync handler's current enablement,
 * and then executed. Events flow only after StartAsync has run, and Dispose tears down the
 * subscription before the watcher.
 */
using System;
using System.IO;
using System.Reactive.Linq;
using System.Threading.Tasks;
using Solsarel.Core.Command;
using Solsarel.Core.Files;

namespace Solsarel.Mint.Scopes
{
    /// <summary>
    /// Watches the local NC directory of a two-way mapping, so NC files edited outside the program
    /// while it runs are pushed to the controller: changes settle for a second, then one sync runs.
    /// </summary>
    public class RemoteNcWatcherScope : IDisposable
    {
        /// <summary>
        /// Each new event restarts this window, so a push happens only after one second with no
        /// further events; ten saves 200 ms apart give one push about a second after the last.
        /// </summary>
        private static readonly TimeSpan SettleTime = TimeSpan.FromSeconds(1);
        private readonly RemoteDirectoryMap map_;
        private readonly ICommandHandler<SyncRemoteCommand> syncHandler_;
        private FileSystemWatcher watcher_;
        private IDisposable subscription_;

        public RemoteNcWatcherScope(RemoteDirectoryMap map, ICommandHandler<SyncRemoteCommand> syncHandler)
        {
            map_ = map ?? throw new ArgumentNullException(nameof(map));
            syncHandler_ = syncHandler ?? throw new ArgumentNullException(nameof(syncHandler));
        }

        public Task StartAsync()
        {
            return Task.Run(() =>
            {
                // Creating the directory first lets the watcher be built on a fresh mapping, and
                // the call does nothing when the directory already exists.
                Directory.CreateDirectory(map_.ConfigMap.LocalDirectory);
                watcher_ = new FileSystemWatcher(map_.ConfigMap.LocalDirectory) { IncludeSubdirectories = true };
                // Each event's arguments are mapped to 0 so the four differently typed streams can
                // merge, since only the fact that something changed is used.
                subscription_ = Observable.Merge(
                        Observable.FromEventPattern<FileSystemEventHandler, FileSystemEventArgs>(h => watcher_.Changed += h, h => watcher_.Changed -= h).Select(_ => 0),
                        Observable.FromEventPattern<FileSystemEventHandler, FileSystemEventArgs>(h => watcher_.Created += h, h => watcher_.Created -= h).Select(_ => 0),
                        Observable.FromEventPattern<FileSystemEventHandler, FileSystemEventArgs>(h => watcher_.Deleted += h, h => watcher_.Deleted -= h).Select(_ => 0),
                        Observable.FromEventPattern<RenamedEventHandler, RenamedEventArgs>(h => watcher_.Renamed += h, h => watcher_.Renamed -= h).Select(_ => 0))
                    .Throttle(SettleTime)
                    .Where(_ => syncHandler_.Enabled)
                    .Subscribe(_ => syncHandler_.Execute(new SyncRemoteCommand(SyncRemoteDirection.Push)));
                // Events are raised only after the subscription has attached its handlers, so the
                // watcher never fires into an empty pipeline.
                watcher_.EnableRaisingEvents = true;
            });
        }

        public void Dispose()
        {
            // The subscription goes first, which detaches its handlers before the watcher is
            // released; both fields stay null if StartAsync never ran, hence the null checks.
            subscription_?.Dispose();
            watcher_?.Dispose();
        }
    }
}
