/*
 * Execute only queues entries, under a lock, in a pending list. Each tick of the supplied
 * observable calls WriteLog, which reads the whole file, appends the pending entries and rewrites
 * the file as indented JSON, so each write costs time in proportion to the full log. Dispose stops
 * the ticks but writes nothing, so entries still pending then are saved only if WriteLog is called
 * first.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Reactive.Linq;
using Newtonsoft.Json;
using Solsarel.Core.Command;

namespace Solsarel.Tech.Plasma
{
    /// <summary>
    /// Keeps the consumable usage entries it is handed and, on each tick, appends them to the usage
    /// log file (.jdclog) in the given directory.
    /// </summary>
    public class ConsumableGroupUsageLogger : ICommandHandler<LogConsumableUsageCommand>, IDisposable
    {
        public const string LOG_FILE_NAME = "ConsumableUsage";

        private readonly object lock_ = new object();
        private readonly List<PlasmaConsumableUsage> pending_ = new List<PlasmaConsumableUsage>();
        private readonly IDisposable cleanup_;

        public string LogFilePath { get; }

        public bool Enabled => true;

        public IObservable<bool> EnabledObs => Observable.Return(true);

        public ConsumableGroupUsageLogger(string logDirectory, IObservable<long> writeTickObs)
        {
            if (logDirectory == null) throw new ArgumentNullException(nameof(logDirectory));
            if (writeTickObs == null) throw new ArgumentNullException(nameof(writeTickObs));

            // The file name is fixed; only the directory varies between instances.
            LogFilePath = Path.Combine(logDirectory,
                LOG_FILE_NAME + PlasmaTechGlobalProperties.PlasmaConsumableUsageLogFileExtensionDescriptor.Extensions.First());
            cleanup_ = writeTickObs.Subscribe(_ => WriteLog());
        }

        /// <summary>
        /// Nothing touches the file here; the entries wait for the next tick or a direct WriteLog
        /// call.
        /// </summary>
        public void Execute(LogConsumableUsageCommand command)
        {
            if (command == null) return;
            lock (lock_)
            {
                pending_.AddRange(command.LogEntries);
            }
        }

        /// <summary>
        /// Appends the pending entries to the log file; nothing is written when none are pending.
        /// </summary>
        public void WriteLog()
        {
            // Uses the same lock as Execute, so entries added during a write wait and are not lost
            // by the Clear below.
            lock (lock_)
            {
                if (pending_.Count == 0) return;

                var data = File.Exists(LogFilePath)
                    ? JsonConvert.DeserializeObject<ConsumableUsageLogData>(File.ReadAllText(LogFilePath))
                    : new ConsumableUsageLogData();
                data.Entries.AddRange(pending_);
                // The directory is created only before writing; reading happens only when the file
                // already exists, so a missing directory simply means a fresh log.
                Directory.CreateDirectory(Path.GetDirectoryName(Path.GetFullPath(LogFilePath)));
                File.WriteAllText(LogFilePath, JsonConvert.SerializeObject(data, Formatting.Indented));
                // Cleared only after the file has been written, so an exception from reading or
                // writing leaves the entries pending.
                pending_.Clear();
            }
        }

        public void Dispose()
        {
            cleanup_.Dispose();
        }
    }
}
