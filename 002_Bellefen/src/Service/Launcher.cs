using System.Collections.Generic;
using System.Threading;
using Bellefen.Core;

namespace Bellefen.Service
{
    /// <summary>
    /// A machine configuration the controller can launch, with the state and output of its
    /// process as the launcher channel last reported them.
    /// </summary>
    public class Launcher : NotifierBase
    {
        private readonly object outputLock_ = new object();
        private readonly SortedDictionary<int, string> output_ = new SortedDictionary<int, string>();
        private bool running_;
        private bool terminating_;
        private int returnCode_;
        private int updateSequence_;

        public Launcher(int index, string name, string description, string manufacturer, string model,
            string type, string variant, int priority, LauncherFile image, bool shell, string workdir, string command)
        {
            Index = index;
            Name = name;
            Description = description;
            Manufacturer = manufacturer;
            Model = model;
            Type = type;
            Variant = variant;
            Priority = priority;
            Image = image;
            Shell = shell;
            Workdir = workdir;
            Command = command;
        }

        public int Index { get; }
        public string Name { get; }
        public string Description { get; }
        public string Manufacturer { get; }
        public string Model { get; }
        public string Type { get; }
        public string Variant { get; }
        public int Priority { get; }
        public LauncherFile Image { get; }
        public bool Shell { get; }
        public string Workdir { get; }
        public string Command { get; }

        public bool Running { get => running_; set => RaiseAndSetIfChanged(ref running_, value); }
        public bool Terminating { get => terminating_; set => RaiseAndSetIfChanged(ref terminating_, value); }
        public int ReturnCode { get => returnCode_; set => RaiseAndSetIfChanged(ref returnCode_, value); }

        /// <summary>
        /// Counts the updates received for this launcher, so a reader can tell a newer report
        /// from the one it saw before.
        /// </summary>
        public int UpdateSequence => Volatile.Read(ref updateSequence_);

        /// <summary>
        /// The process output so far, lines in index order joined by newlines.
        /// </summary>
        public string OutputText
        {
            get
            {
                lock (outputLock_)
                {
                    return string.Join("\n", output_.Values);
                }
            }
        }

        /// <summary>
        /// A full update (replace) sets the whole output; an incremental one adds its lines, a
        /// line with a known index replacing the earlier one.
        /// </summary>
        public void ApplyOutput(IEnumerable<LauncherOutputLine> lines, bool replace)
        {
            lock (outputLock_)
            {
                if (replace)
                    output_.Clear();
                foreach (var line in lines)
                    output_[line.Index] = line.Line;
            }
            RaisePropertyChanged(nameof(OutputText));
        }

        public void MarkUpdated()
        {
            Interlocked.Increment(ref updateSequence_);
            RaisePropertyChanged(nameof(UpdateSequence));
        }
    }
}
